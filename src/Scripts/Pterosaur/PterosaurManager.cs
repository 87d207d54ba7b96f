/*
 * Opens three popups from prefabs under "UI Root". PterosaurBox decides from the remaining nest
 * time whether it is ready. When ready, accepting opens PterosaurFindBox. When still charging,
 * accepting asks the player to confirm a diamond reset and sends it to the server.
 * PterosaurFindBox lists resources, tools or treasures four to a row, remembers the clicked item,
 * and sends a find request after a one-second search animation. ResourceInfoBox shows a recipe's
 * time, rewards and tool needs. Each box registers with Extern.AddPopupList when it opens and
 * unregisters in its delete method, whose name it passes to Extern.DisAppearBox.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

public class PterosaurBox : MonoBehaviour
{
	/// <summary>
	/// Source of m_NestTime, which drives the ready check, the diamond cost and the remaining-time
	/// text.
	/// </summary>
	Pterosaurs m_Pterosaurs;

	GameObject m_BoxObj;
	GameObject m_BoxBgObj;
	UIPanel m_BoxPanel;
    /// <summary>
    /// True when the remaining nest time is zero or less, and also set after a successful reset;
    /// the sprite, button, label and animation choices all branch on it.
    /// </summary>
    bool m_Ready;

	SmoothMoves.BoneAnimation m_CharBone;
	UISprite m_AcceptSpr;
	UISprite m_BalloonSpr;
	UIButton m_AcceptBtn;

	UILabel m_labelFinishTime;
	UILabel m_labelDia;
	UILabel m_labelBalloon;

	void Start () {}
	void Update () {}

	/// <summary>
	/// Must be called right after AddComponent. m_Ready is computed first because LocalizationImg,
	/// InitButton, InitLabel and InsertBone all read it, and those methods cache the widgets the
	/// Update methods later use.
	/// </summary>
	public void InitPterosaurBox(Pterosaurs pterosaurs)
	{
		Sound.Play (Sound.SND.SEARCHBD);

		m_Pterosaurs = pterosaurs;

		// For example, a remaining time of 0 or a negative number of seconds counts as ready; any
		// positive value means charging.
		if(Extern.GetRemainderTimeFromSecond(m_Pterosaurs.m_NestTime) <= 0)
		{
			m_Ready = true;
		}
		else
		{
			m_Ready = false;
		}

        GameObject uiRoot = GameObject.Find("UI Root");
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/PterosaurBox")) as GameObject;
        // Setting transform.parent keeps the world scale, so localScale is reset to 1 afterwards
        // to keep the prefab at its authored size under the UI root.
        m_BoxObj.transform.parent = uiRoot.transform;
		m_BoxObj.transform.localScale = new Vector3 (1f, 1f, 1f);

		// Found by name across the scene once the prefab is in the hierarchy; it is the object
		// whose appear and disappear animations frame this popup.
		m_BoxBgObj = GameObject.Find("PterosaurBoxBg");
		m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();
		Extern.AppearBox(m_BoxBgObj);
		
		LocalizationImg();
		InitButton ();
		InitLabel ();
		InsertBone ();

        // Paired with RemovePopupList in DeletePterosaurBox.
        Extern.AddPopupList(m_BoxObj);
	}

	/// <summary>
	/// Scans every sprite in the popup by name. It sets the title sprite to a language-suffixed
	/// name and caches the balloon and accept sprites. UpdateSprite then needs both of those
	/// sprites.
	/// </summary>
	void LocalizationImg()
	{
		UISprite[] children = m_BoxObj.GetComponentsInChildren<UISprite>();

		foreach(UISprite spr in children)
		{
			if(spr.name.Equals ("BoxTitle"))
			{
				spr.spriteName = "Pterosaur_0_" + Extern.GetLanguage ();
			}

			if(spr.name.Equals ("Balloon"))
			{
				m_BalloonSpr = spr;
			}

			if(spr.name.Equals ("AcceptBtn"))
			{
				m_AcceptSpr = spr;
			}
		}

		UpdateSprite ();
	}

	/// <summary>
	/// The balloon shows only when ready. The accept sprite is "Pterosaur_1" when ready and
	/// "Pterosaur_3" when charging.
	/// </summary>
	void UpdateSprite()
	{
		if(!m_Ready)
		{
			m_BalloonSpr.enabled = false;
		}
		else
		{
			m_BalloonSpr.enabled = true;
		}

		if(m_Ready)
		{
			m_AcceptSpr.spriteName = "Pterosaur_1";
		}
		else
		{
			m_AcceptSpr.spriteName = "Pterosaur_3";
		}

		// The sprite is looked up in its own atlas by the name just assigned, and the widget is
		// resized to that entry's size so the new art is not stretched to the old dimensions.
		UISpriteData sprite = m_AcceptSpr.atlas.GetSprite(m_AcceptSpr.spriteName);
		m_AcceptSpr.width = sprite.width;
		m_AcceptSpr.height = sprite.height;
	}

	/// <summary>
	/// Cancel closes the popup and accept goes to ClickAccept; the accept button is cached so
	/// UpdateButton can change its sprite.
	/// </summary>
	void InitButton()
	{
		UIButton[] children = m_BoxObj.GetComponentsInChildren<UIButton>();

		foreach(UIButton btn in children)
		{
			if(btn.name.Equals("CancelBtn"))
			{
				EventDelegate ev = new EventDelegate(new EventDelegate.Callback(ClickClose));
				EventDelegate.Add(btn.onClick, ev);
			}
			
			if(btn.name.Equals("AcceptBtn"))
			{
				m_AcceptBtn = btn;

				EventDelegate ev = new EventDelegate(new EventDelegate.Callback(ClickAccept));
				EventDelegate.Add(btn.onClick, ev);
			}
		}

		UpdateButton ();
	}

	/// <summary>
	/// normalSprite mirrors the sprite UpdateSprite chooses, so the button shows the same art again
	/// when it returns to its normal state after a press.
	/// </summary>
	void UpdateButton()
	{
		if(m_Ready)
		{
			m_AcceptBtn.normalSprite = "Pterosaur_1";
		}
		else
		{
			m_AcceptBtn.normalSprite = "Pterosaur_3";
		}
	}

	/// <summary>
	/// The explanation text is filled once here; the balloon, diamond and time labels are only
	/// cached and filled by UpdateLabel.
	/// </summary>
	void InitLabel()
	{
		UILabel[] children = m_BoxObj.GetComponentsInChildren<UILabel>();
		
		foreach(UILabel label in children)
		{
			if(label.name.Equals ("labelExplain"))
			{
				label.text = Extern.GetMsg ("PTEROSAUR_EXPLAIN");
			}

			if(label.name.Equals ("labelBalloon"))
			{
                m_labelBalloon = label;
			}

			if(label.name.Equals ("DiaCnt"))
			{
                m_labelDia = label;
			}

            if(label.name.Equals("FindTime"))
			{
                m_labelFinishTime = label;
			}
		}

        UpdateLabel();
	}

	/// <summary>
	/// When ready, only the balloon shows text. When charging, the balloon is blank and the diamond
	/// and time labels are filled, for example "x" followed by the cost from GetDiaFromTime.
	/// </summary>
	void UpdateLabel()
	{
		if(m_Ready)
		{
			m_labelBalloon.text = Extern.GetMsg("PTEROSAUR_FIND");
		}
		else
		{
			m_labelBalloon.text = string.Empty;
		}

		if(!m_Ready)
		{
			// SendCartNestResetPacket calls GetDiaFromTime again when it sends, rather than
			// reading this label.
			m_labelDia.text = "x" + Extern.GetDiaFromTime(m_Pterosaurs.m_NestTime);
		}
		else
		{
			m_labelDia.text = string.Empty;
		}
		
		if(!m_Ready)
		{
			m_labelFinishTime.text = Extern.GetRemainderTimeFromString(m_Pterosaurs.m_NestTime);
		}
		else
		{
			m_labelFinishTime.text = string.Empty;
		}
	}

	/// <summary>
	/// Places the character prefab under the object named "PterosaurBone" at 0.8 scale with a fixed
	/// offset, on the "SMOOTH" layer. It keeps the animation so ClickAccept, CancelReset and
	/// UpdateInfo can hide, show or replay it.
	/// </summary>
	void InsertBone()
	{
		GameObject bone = GameObject.Find("PterosaurBone");
		GameObject obj = Instantiate (Resources.Load ("Devil/Prefabs/Char/PterosaurChar")) as GameObject;
		obj.transform.parent = bone.transform;
		obj.transform.localScale = new Vector3 (0.8f, 0.8f, 1f);
		obj.transform.localPosition = new Vector3(-10f, -100f, 0f);
		obj.layer = LayerMask.NameToLayer("SMOOTH");

		m_CharBone = obj.GetComponent<SmoothMoves.BoneAnimation>();

		if(m_Ready)
		{
			m_CharBone.Play("ready");
		}
		else
		{
			m_CharBone.Play("charge");
		}
	}

    /// <summary>
    /// Reached through the method name passed in ClickClose; it unregisters the popup, then
    /// destroys both the popup and the object holding this component.
    /// </summary>
    void DeletePterosaurBox()
	{
        Extern.RemovePopupList(m_BoxObj);
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}

	void ClickClose()
	{
		// Unity's bool conversion is false for a null or destroyed object, so once the background
		// is gone further close clicks do nothing.
		if(m_BoxBgObj)
		{
			Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeletePterosaurBox");
		}
	}

	/// <summary>
	/// When ready, it closes this box and creates a PterosaurFindBox on a new object. When
	/// charging, it opens a confirmation whose OK sends the reset and whose cancel restores the
	/// character.
	/// </summary>
	void ClickAccept()
	{
		if(m_Ready)
		{
			ClickClose ();

			GameObject obj = new GameObject ("PterosaurFindBox");
			PterosaurFindBox script = obj.AddComponent (typeof(PterosaurFindBox)) as PterosaurFindBox;
			script.InitPterosaurFindBox ();
		}
		else
		{
			// The character stays hidden while the confirmation is up; CancelReset and
			// RecvCartNestResetPacket both turn it back on.
			m_CharBone.renderer.enabled = false;			
			Extern.ConfirmBox (Extern.GetMsg("RESET_DINO_FIND"), SendCartNestResetPacket, CancelReset);
		}
	}

	void CancelReset()
	{
		m_CharBone.renderer.enabled = true;
	}

	/// <summary>
	/// Called only after m_Ready has been set true, so "ready" is played without checking the flag
	/// again.
	/// </summary>
	void UpdateInfo()
	{
		UpdateButton ();
		UpdateLabel ();
		UpdateSprite ();

		m_CharBone.Play("ready");
	}
	
	/// <summary>
	/// Sends the session key and the diamond cost computed at this moment; the server's reply is
	/// handled in RecvCartNestResetPacket.
	/// </summary>
	void SendCartNestResetPacket()
	{
		int cost_dia = Extern.GetDiaFromTime(m_Pterosaurs.m_NestTime);
        
		Request req = new GameObject("Request").AddComponent("Request") as Request;
		
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt(cost_dia, "require_dia");
		
		req.JsonAsk(Network.CMD.CART_NEST_RESET, false);		
		req.RecvFun = RecvCartNestResetPacket;
	}
	
	void RecvCartNestResetPacket(Request req)
	{
		// The character is shown again before the result is checked, so it reappears on both
		// success and error.
		CancelReset ();
		
		var recvBuf = req.GetRecvBuf();
		int result = recvBuf["result"].AsInt;
		
		switch(result)
		{
		// Result 0 is success. The server time, the building's nest time and the chief's money are
		// updated from "output", then the box switches to ready without recomputing from
		// m_NestTime.
		case 0:
			{
				Extern.SetServerTime(recvBuf["output"]["datetime"].Value);
				WorldManager.GetPtr().m_PterosaurBuilding.SetNestTime(recvBuf["output"]["nest_time"].Value);
				
				WorldManager.GetPtr().m_Chief.SetUpdateMoney(recvBuf["output"]);

                m_Ready = true;
                UpdateInfo();
			}
			break;
		// Any other result goes to NetError, and the box stays in its charging state.
		default:
			{
				Network.GetPtr().NetError(result);
			}
			break;
		}
	}
}

/// <summary>
/// Lets the player pick one item from a tabbed grid, then asks the server to find it after a search
/// animation.
/// </summary>
public class PterosaurFindBox : MonoBehaviour
{
    GameObject m_BoxObj;
    GameObject m_BoxBgObj;
    UIPanel m_BoxPanel;

    /// <summary>
    /// Three tab buttons, indexed by the number after "TabBtn_" in their names.
    /// </summary>
    UIButton[] m_TabBtn;
	UITexture m_FindItemIcon;

	/// <summary>
	/// -1 means nothing has been picked yet, and FindItem ignores clicks until ClickItem sets a
	/// real id.
	/// </summary>
	int m_FindItemID;
	/// <summary>
	/// The tab index at the moment the item was clicked, sent as "item_type".
	/// </summary>
	int m_ItemType;
    /// <summary>
    /// The current tab; cast to int it indexes m_TabBtn, so it must be 0, 1 or 2.
    /// </summary>
    BOOTHSELL_TAB m_Tab;

    UIPanel m_ParentPanel;
    int m_Slot;

	void Start () 
	{}

	void Update () 
	{}

    /// <summary>
    /// Sets the defaults, opens the popup, wires the buttons and hides the preview icon until an
    /// item is clicked.
    /// </summary>
    public void InitPterosaurFindBox()
    {
		m_FindItemID = -1;

		m_TabBtn = new UIButton[3];
        m_Tab = BOOTHSELL_TAB.RESOURCE;
		
        GameObject uiRoot = GameObject.Find("UI Root");
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/PterosaurFindBox")) as GameObject;
        m_BoxObj.transform.parent = uiRoot.transform;
		m_BoxObj.transform.localScale = new Vector3 (1f, 1f, 1f);
		
		m_BoxBgObj = GameObject.Find("PterosaurFindBoxBg");
		m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();
		Extern.AppearBox(m_BoxBgObj);
		
		InitButton ();

		m_FindItemIcon = m_BoxObj.GetComponentInChildren<UITexture>();
		m_FindItemIcon.enabled = false;

        // Invoke calls ChangeTabSpr by name 0.1 seconds later, so the first grid is built after a
        // short delay rather than inside this call.
        Invoke("ChangeTabSpr", 0.1f);

		Extern.AddPopupList (m_BoxObj);
    }

	void Close()
	{
		if(m_BoxBgObj)
		{
			Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeletePterosaurFindBox");
		}
	}

	void DeletePterosaurFindBox()
	{
        Extern.RemovePopupList(m_BoxObj);
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}
	
	void InitButton()
	{
		UIButton[] children = m_BoxObj.GetComponentsInChildren<UIButton>();
		
		foreach(UIButton btn in children)
		{
			if(btn.name.Equals("CloseBtn"))
			{
				EventDelegate ev = new EventDelegate(new EventDelegate.Callback(Close));
				EventDelegate.Add(btn.onClick, ev);
				// Each branch ends with continue, so a button is matched by at most one rule.
				continue;
			}

			if(btn.name.Equals ("FindBtn"))
			{
				EventDelegate ev = new EventDelegate(new EventDelegate.Callback(FindItem));
				EventDelegate.Add(btn.onClick, ev);
				continue;
			}

			// 탭버튼
			if(btn.name.Contains("TabBtn_") == true)
			{
				// For example, "TabBtn_2" becomes 2 and fills m_TabBtn[2]; since the array holds
				// three entries, only suffixes 0 to 2 fit.
				int slot = Convert.ToInt32(btn.name.Replace("TabBtn_", string.Empty));
				m_TabBtn[slot] = btn;

				// Bound by method name with the button's GameObject as its argument, so
				// ClickPterosaurFindTab can read the tab number from the clicked button's name.
				EventDelegate ev = new EventDelegate(this, "ClickPterosaurFindTab");
				ev.parameters[0] = new EventDelegate.Parameter();
				ev.parameters[0].obj = btn.gameObject;
                ev.parameters[0].expectedType = typeof(GameObject);
                EventDelegate.Add(btn.onClick, ev);
			}
		}
	}

    /// <summary>
    /// Does nothing until an item is chosen. It then plays the search animation and sends the
    /// request one second later through Invoke.
    /// </summary>
    void FindItem()
    {
		if(m_FindItemID == -1) return;

        InsertBone();
        Invoke("SendCartNestFindPacket", 1.0f);
    }

	/// <summary>
	/// Needs an object named "PterosaurBone" in the scene; the character is placed at full scale at
	/// its origin and plays "search".
	/// </summary>
	void InsertBone()
	{
		GameObject bone = GameObject.Find("PterosaurBone");
		GameObject obj = Instantiate (Resources.Load ("Devil/Prefabs/Char/PterosaurChar")) as GameObject;
		obj.transform.parent = bone.transform;
		obj.transform.localScale = new Vector3 (1f, 1f, 1f);
		obj.transform.localPosition = new Vector3(0f, 0f, 0f);
		obj.layer = LayerMask.NameToLayer("SMOOTH");
		
		SmoothMoves.BoneAnimation dinoBone = obj.GetComponent<SmoothMoves.BoneAnimation>();
		dinoBone.Play("search");
	}
	
	/// <summary>
	/// Sends the type and id recorded by ClickItem together with the session key.
	/// </summary>
	void SendCartNestFindPacket()
	{
        Request req = new GameObject("Request").AddComponent("Request") as Request;
		
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt(m_ItemType, "item_type");
		req.JsonInsertInt(m_FindItemID, "item_id");

        req.JsonAsk(Network.CMD.CART_NEST_FIND, false);		
        req.RecvFun = RecvCartFindPacket;
	}

    void RecvCartFindPacket(Request req)
	{
		var recvBuf = req.GetRecvBuf();
		int result = recvBuf["result"].AsInt;
		
		switch(result)
		{
		case 0:
			{
				Extern.SetServerTime(recvBuf["output"]["datetime"].Value);
				WorldManager.GetPtr().m_PterosaurBuilding.SetNestTime(recvBuf["output"]["nest_time"].Value);
				
				// "cart" holds the found goods; a count of zero or less means nothing was found.
				JSONNode output = recvBuf["output"]["cart"];
				
				if (output.Count <= 0)
				{
					Extern.OkBox(Extern.GetMsg("NOT_FIND_ITEM"), null);
					GoogleAnalyticsManager.GetPtr().LogEvent ("천리안", "찾기실패", string.Empty, 1);
				}
				else
				{
					// On a find, the results go to a new UserCartBox and the daily quest and
					// find-goods achievement checks run once each.
					CreateCartBox(output);

					QuestManager.GetPtr().CheckDailyQuest(DAILY_QUEST_TYPE.PTEROSAURS);
                    AchieveManager.GetPtr().CheckAchievement(ACHIEVE_TYPE.FIND_GOODS, 1);
					GoogleAnalyticsManager.GetPtr().LogEvent ("천리안", "찾기성공", string.Empty, 1);
				}                
			}
			break;
		default:
			{
				Network.GetPtr().NetError(result);
			}
			break;
		}

        // Runs after every result, so the box closes on success, on an empty result and on a
        // network error alike.
        Close();
	}

    void CreateCartBox(JSONNode data)
    {
        GameObject obj = new GameObject("UserCartBox");
        UserCartBox script = (UserCartBox)obj.AddComponent("UserCartBox");
        script.InitUserCartBox(data);
    }

    /// <summary>
    /// Clicks are ignored while a tutorial manager exists. Clicking the current tab also returns
    /// early, so the grid is rebuilt only on a real change.
    /// </summary>
    void ClickPterosaurFindTab(GameObject obj)
    {
        if(WorldManager.GetPtr().m_TutorialManager) return;

        BOOTHSELL_TAB tab = (BOOTHSELL_TAB)Convert.ToInt32(obj.name.Replace("TabBtn_", string.Empty));
        if(m_Tab.Equals(tab)) return;

        m_Tab = tab;
        ChangeTabSpr();
    }

    /// <summary>
    /// The selected tab gets the sprite number shifted by 3. For example, with m_Tab 1 the buttons
    /// become "stall_14", "stall_18" and "stall_16".
    /// </summary>
    void ChangeTabSpr()
	{
        for(int i=0; i<3; i++)
        {
            if((int)m_Tab == i)
            {
                m_TabBtn[i].normalSprite = "stall_" + (14 + i + 3);
            }
            else
            {
                m_TabBtn[i].normalSprite = "stall_" + (14 + i);
            }
        }

        CreateScroll();
	}

    /// <summary>
    /// Old cells are detached before Destroy because Destroy only takes effect at the end of the
    /// frame; detaching keeps them out of the grid's child list before the new cells are laid out.
    /// </summary>
    private void CreateScroll()
    {
        UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
		
        List<Transform> glist = grid.GetChildList();
        for (int j = 0; j < glist.Count; j++)
        {
            glist[j].gameObject.transform.parent = null;
            Destroy(glist[j].gameObject);
        }

        switch (m_Tab)
        {
            case BOOTHSELL_TAB.RESOURCE:
                ResourceScroll();
                break;
            case BOOTHSELL_TAB.TOOL:
            {
                ToolScroll();
            }
            break;
            case BOOTHSELL_TAB.TREASURE:
            {
                TreasureScroll();
            }
            break;
        }
    }

    /// <summary>
    /// Lists the resources for the chief's level in cells of four. Rows are the count divided by 4,
    /// rounded up. For example, 10 ids give 3 rows, and in the last row slots 2 and 3 (j = 10 and
    /// 11) are hidden.
    /// </summary>
    void ResourceScroll()
    {
        UIScrollView scroll = m_BoxObj.GetComponentInChildren<UIScrollView>();
        UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
        UIPanel panel = m_BoxObj.GetComponentInChildren<UIPanel>();

        List<int> list = Extern.m_Parse.GetResource(WorldManager.GetPtr().m_Chief.m_Lv.INT);
        
        int grid_size = (int)Math.Ceiling((float)list.Count / 4.0f) ;
        
        int j = 0;
        for (int i = 0; i < grid_size; i++)
        {
            GameObject obj = Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/BoothSellCell")) as GameObject;
            obj.name = "cell_" + i;
            obj.transform.parent = grid.gameObject.transform;
            obj.transform.localScale = new Vector3(1f, 1f, 1f);

            UITexture[] icon = new UITexture[4];
            UITexture[] textures = obj.GetComponentsInChildren<UITexture>();
            foreach (UITexture iter in textures)
            {
                // Each cell's textures are named "Icon_0" to "Icon_3", and the suffix gives the
                // slot.
                int slot = Convert.ToInt32(iter.name.Replace("Icon_", string.Empty));
                icon[slot] = iter;
            }
            
            for(int k=0; k<4; k++)
            {
                j = i * 4 + k;
                
                if (j < list.Count)
                {
                    int id = list[j];

                    Extern.ChangeUITextures(icon[k], "Devil/Textures/ProductIcon/icon_" + id, 1f);
                    UILabel cnt = icon[k].GetComponentInChildren<UILabel>();
                    cnt.text = "x" + WorldManager.GetPtr().m_Chief.GetResourceItemCount((ResourceItems)id);

                    // The icon's button is renamed so ClickItem can recover this id from the
                    // clicked object's name.
                    ButtonCallBack(icon[k].GetComponent<UIButton>(), id);
                }
                else
                {
                    icon[k].enabled = false;
                }
            }
        }
        
        // The grid is laid out before the scroll view resets, so it resets to the new content's
        // bounds; dragging turns off when everything fits.
        grid.Reposition();
        scroll.ResetPosition();
        
        panel.Refresh();
        scroll.disableDragIfFits = true;
    }

	/// <summary>
	/// Works the same as ResourceScroll, but uses the tool list for the chief's level and owned
	/// tool counts.
	/// </summary>
	void ToolScroll()
    {
        UIScrollView scroll = m_BoxObj.GetComponentInChildren<UIScrollView>();
        UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
        UIPanel panel = m_BoxObj.GetComponentInChildren<UIPanel>();

        List<int> list = Extern.m_Parse.GetTool(WorldManager.GetPtr().m_Chief.m_Lv.INT);
        
        int grid_size = (int)Math.Ceiling((float)list.Count / 4.0f) ;
        
        int j = 0;
        for (int i = 0; i < grid_size; i++)
        {
            GameObject obj = Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/BoothSellCell")) as GameObject;
            obj.name = "cell_" + i;
            obj.transform.parent = grid.gameObject.transform;
            obj.transform.localScale = new Vector3(1f, 1f, 1f);

            UITexture[] icon = new UITexture[4];
            UITexture[] textures = obj.GetComponentsInChildren<UITexture>();
            foreach (UITexture iter in textures)
            {
                int slot = Convert.ToInt32(iter.name.Replace("Icon_", string.Empty));
                icon[slot] = iter;
            }
            
            for(int k=0; k<4; k++)
            {
                j = i * 4 + k;
                
                if (j < list.Count)
                {
                    int id = list[j];
                    Extern.ChangeUITextures(icon[k], "Devil/Textures/ProductIcon/icon_" + id, 1f);
                    
                    UILabel cnt = icon[k].GetComponentInChildren<UILabel>();
					cnt.text = "x" + WorldManager.GetPtr().m_Chief.GetToolItemCount((ToolItems)id);
                    
                    ButtonCallBack(icon[k].GetComponent<UIButton>(), id);
                }
                else
                {
                    icon[k].enabled = false;
                }
            }
        }
        
        grid.Reposition();
        scroll.ResetPosition();
        
        panel.Refresh();
        scroll.disableDragIfFits = true;
    }

	/// <summary>
	/// Works the same as ResourceScroll, but uses the treasure list for the chief's level and owned
	/// treasure counts.
	/// </summary>
	void TreasureScroll()
    {
        UIScrollView scroll = m_BoxObj.GetComponentInChildren<UIScrollView>();
        UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
        UIPanel panel = m_BoxObj.GetComponentInChildren<UIPanel>();

        List<int> list = Extern.m_Parse.GetTreasure(WorldManager.GetPtr().m_Chief.m_Lv.INT);
        
        int grid_size = (int)Math.Ceiling((float)list.Count / 4.0f) ;
        
        int j = 0;
        for (int i = 0; i < grid_size; i++)
        {
            GameObject obj = Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/BoothSellCell")) as GameObject;
            obj.name = "cell_" + i;
            obj.transform.parent = grid.gameObject.transform;
            obj.transform.localScale = new Vector3(1f, 1f, 1f);

            UITexture[] icon = new UITexture[4];
            UITexture[] textures = obj.GetComponentsInChildren<UITexture>();
            foreach (UITexture iter in textures)
            {
                int slot = Convert.ToInt32(iter.name.Replace("Icon_", string.Empty));
                icon[slot] = iter;
            }
            
            for(int k=0; k<4; k++)
            {
                j = i * 4 + k;
                
                if (j < list.Count)
                {
                    int id = list[j];
                    Extern.ChangeUITextures(icon[k], "Devil/Textures/ProductIcon/icon_" + id, 1f);
                    
                    UILabel cnt = icon[k].GetComponentInChildren<UILabel>();
					cnt.text = "x" + WorldManager.GetPtr().m_Chief.GetTreasureItemCount((TreasureItems)id);
                    
                    ButtonCallBack(icon[k].GetComponent<UIButton>(), id);
                }
                else
                {
                    icon[k].enabled = false;
                }
            }
        }
        
        grid.Reposition();
        scroll.ResetPosition();
        
        panel.Refresh();
        scroll.disableDragIfFits = true;
    }

    /// <summary>
    /// Renames the button to "item_" plus the id and binds ClickItem by name with the button's
    /// object as its argument.
    /// </summary>
    public void ButtonCallBack(UIButton btn, int item_id)
    {
        btn.name = "item_" + item_id;
		
        EventDelegate ev = new EventDelegate(this, "ClickItem");
        ev.parameters[0] = new EventDelegate.Parameter();
        ev.parameters[0].obj = btn.gameObject;
        ev.parameters[0].expectedType = typeof(GameObject);
        EventDelegate.Add( btn.onClick, ev );
    }
	
	/// <summary>
	/// For example, a button named "item_37" gives id 37. The current tab is stored as the item
	/// type, and the preview icon is shown with that item's texture.
	/// </summary>
	public void ClickItem(GameObject obj)
    {
		m_FindItemID = Convert.ToInt32(obj.name.Replace("item_", string.Empty));
		m_ItemType = (int)m_Tab;
		
		m_FindItemIcon.enabled = true;
        Extern.ChangeUITextures(m_FindItemIcon, "Devil/Textures/ProductIcon/icon_" + m_FindItemID, 1f);
    }
}

/// <summary>
/// Shows one production recipe: its working time, name, owned reward count, reward icons, treasure
/// icons and tool requirements.
/// </summary>
public class ResourceInfoBox : MonoBehaviour
{
    GameObject m_BoxObj;
    GameObject m_BoxBgObj;
	/// <summary>
	/// A dimming object found by name and destroyed on close, when the parent panel's alpha is also
	/// set back to 1.
	/// </summary>
	GameObject m_Alpha;
    
	UIPanel m_ParentPanel;
	UITexture[] m_RewardTexture;
	BuildingNames m_BuildingID;
    ResourceRecipe m_Recipe;

    void Start () {}
	void Update () {}

    /// <summary>
    /// product_id is cast to ProductionList to look up the recipe. The building id is passed to the
    /// buff bonus count for the reward label.
    /// </summary>
    public void InitResourceInfoBox(UIPanel panel, int product_id, BuildingNames id)
    {
        m_ParentPanel = panel;
        m_BuildingID = id;

		m_Recipe = Extern.m_Parse.GetProduction((ProductionList)product_id);
		
        GameObject uiRoot = GameObject.Find("UI Root");
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/BuildingPopup/ResourceInfoBox")) as GameObject;
        m_BoxObj.transform.parent = uiRoot.transform;
		m_BoxObj.transform.localScale = new Vector3 (1f, 1f, 1f);

        m_BoxBgObj = GameObject.Find("ResourceInfoBoxBg");
		m_Alpha = GameObject.Find("AlphaBg");
		
		Extern.AppearBox(m_BoxBgObj);

		LocalizationImg();

        UIButton button = m_BoxObj.GetComponentInChildren<UIButton>();
        EventDelegate ev = new EventDelegate(new EventDelegate.Callback(CloseResourceInfoBox));
        EventDelegate.Add(button.onClick, ev);

		SetInfo ();
		CreateScroll ();

        Extern.AddPopupList(m_BoxObj);
	}

    /// <summary>
    /// Only sprites under "InfoBg" get localized. The four caption sprites take language-suffixed
    /// names, and the continue statements skip the remaining name checks once one matches.
    /// </summary>
    void LocalizationImg()
    {
        GameObject obj = GameObject.Find("InfoBg");
        UISprite[] children = obj.GetComponentsInChildren<UISprite>();
        
        foreach(UISprite spr in children)
        {
            if(spr.name.Equals ("Info_Text_0"))
            {
                spr.spriteName = "material_" + Extern.GetLanguage ();
                continue;
            }

            if(spr.name.Equals ("Info_Text_1"))
            {
                spr.spriteName = "workinghours_" + Extern.GetLanguage ();
                continue;
            }

            if(spr.name.Equals ("Info_Text_2"))
            {
                spr.spriteName = "reward_" + Extern.GetLanguage ();
                continue;
            }
            
            if(spr.name.Equals ("Info_Text_3"))
            {
                spr.spriteName = "randomreward_" + Extern.GetLanguage ();
                continue;
            }
        }
	}

	/// <summary>
	/// The parent is restored and the dimming object removed at once, before the disappear
	/// animation runs.
	/// </summary>
	void CloseResourceInfoBox ()
	{
		m_ParentPanel.alpha = 1.0f;
		Destroy (m_Alpha);

		if(m_BoxBgObj)
		{
			Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteResourceInfoBox");
		}
	}

    /// <summary>
    /// Also clears any explain box through Extern before destroying the popup.
    /// </summary>
    void DeleteResourceInfoBox ()
    {
        Extern.RemovePopupList(m_BoxObj);

		Extern.DestroyExplainBox ();
        Destroy(m_BoxObj);
        Destroy(gameObject);
    }

	void SetInfo()
	{
		m_RewardTexture = new UITexture[2];

		UILabel[] children = m_BoxObj.GetComponentsInChildren<UILabel>();
		
		// The base time comes from GetMakeTime with the recipe id, the resource type and the
		// recipe's work time. It is adjusted by GetAdjustTime only when the "WorkingTime" label is
		// found.
		int base_time = WorldManager.GetPtr().GetMakeTime(m_Recipe.ID, ITEM_TYPE.RESOURCE, m_Recipe.WorkTime);
		
		foreach(UILabel label in children)
		{
			if(label.name.Equals ("WorkingTime"))
			{
				base_time = Extern.GetAdjustTime(base_time);
				label.text = Extern.GetStringTime(base_time);
            }
			
			if(label.name.Equals ("ResourceName"))
			{
				label.text = m_Recipe.Name;
			}
            
			if(label.name.Equals ("HaveCnt"))
			{
				// Each reward entry rewrites the label, so the text left is the owned count of the
				// last entry enumerated.
				foreach(var item in m_Recipe.Reward)
				{
					int HaveCnt =  WorldManager.GetPtr().m_Chief.GetResourceItemCount(item.Key);
					label.text = "x"+HaveCnt;
				}
			}
        }
        
		UITexture[] tex = m_BoxObj.GetComponentsInChildren<UITexture>();
        foreach (UITexture iter in tex)
        {
			if(iter.name.Equals("Drop_Reward_0"))
			{
				m_RewardTexture[0] = iter;
			}
			
			if(iter.name.Equals("Drop_Reward_1"))
			{
				m_RewardTexture[1] = iter;
			}

			if(iter.name.Equals("Drop_Item"))
			{
				// As with the count label, each reward entry resets this icon and its bonus text,
				// and the last entry enumerated is what stays.
				foreach(var item in m_Recipe.Reward)
				{
					Extern.ChangeUITextures(iter, "Devil/Textures/ProductIcon/icon_" + (int)item.Key, 0.7f);
					UILabel cnt = iter.GetComponentInChildren<UILabel>();
					
					cnt.text = BuffManager.GetPtr().BuffBonusCount(m_BuildingID, item.Value);
				}
			}

            if (iter.name.Equals("Icon"))
            {
                Extern.ChangeUITextures(iter, "Devil/Textures/ProductIcon/icon_" + m_Recipe.ID, 1.0f);
            }
        }

        // Treasure keys go to slots 0 and 1 in key order, so a recipe must have at most two
        // treasures to fit m_RewardTexture.
        List<TreasureItems> list = m_Recipe.Treasure.Keys.ToList<TreasureItems>();
        for(int i=0; i<list.Count; i++)
        {
            Extern.ChangeUITextures(m_RewardTexture[i], "Devil/Textures/ProductIcon/icon_" + (int)list[i], 0.7f);
        }
	}

	/// <summary>
	/// Adds one cell per required tool with an "owned/needed" caption, passing true or false for
	/// whether the requirement is met. Each cell's button is then wired to its tool id by
	/// ToolDropPlace.
	/// </summary>
	void CreateScroll()
	{
		UIScrollView scroll = m_BoxObj.GetComponentInChildren<UIScrollView>();
		UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
		UIPanel panel = m_BoxObj.GetComponentInChildren<UIPanel>();

        for (int i = 0; i < m_Recipe.m_Tool.Count; ++i)
        {
            GameObject obj = null;

            int id = (int)m_Recipe.m_Tool[i].Key;
            int cnt = WorldManager.GetPtr().m_Chief.GetToolItemCount(m_Recipe.m_Tool[i].Key);

            if (cnt >= m_Recipe.m_Tool[i].Value)
            {
                string info = cnt + "/" + m_Recipe.m_Tool[i].Value;
                obj = Extern.SetScrollCell(i, info, grid, "icon_" + id, true, 0.8f, 0.8f);
            }
            else
            {
                // The color markup tints only the owned part red. For example, owning 2 of 5 gives
                // "[FF0000]2/[-]5", showing "2/" in red and "5" in the default color.
                string info = "[FF0000]" + cnt + "/[-]" + m_Recipe.m_Tool[i].Value;
                obj = Extern.SetScrollCell(i, info, grid, "icon_" + id, false, 0.8f, 0.8f);
            }

            WorldManager.GetPtr().ToolDropPlace(obj.GetComponentInChildren<UIButton>(), id);
        }
		
		// The grid is laid out before the panel refresh; dragging is disabled when all tool cells
		// fit.
		grid.Reposition();
		panel.Refresh();
		scroll.disableDragIfFits = true;
	}
}
