/*
 * Popup asking the player to give a guest the item it wants. Init instantiates the prefab, shows
 * its background and reads how many of the wished item the chief holds, along with the experience
 * reward. It then wires the buttons, fills the labels and icons, spawns the guest's skin and
 * registers the popup. Accept records the guest ID in MartManager, then either sends the give
 * request or opens MartManager's not-enough box. Cancel plays the disappear effect, which ends in
 * DeleteServiceGiveBox.
 */
using UnityEngine;

public class ServiceGiveBox : MonoBehaviour
{
    private GameObject		m_BoxObj;
    private GameObject		m_BoxBgObj;
	private UIPanel			m_BoxPanel;
	private Guest			m_Guest;
	private int				m_Have_cnt;
	private int				m_Exp;

    // Use this for initialization
    void Start ()
    {
    }

    // Update is called once per frame
    void Update ()
    {

    }

    public void InitServiceGiveBox(Guest guest)
    {
        m_Guest = guest;
        GameObject window = GameObject.Find("UI Root");
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/ServiceGiveBox")) as GameObject;
        m_BoxObj.transform.parent = window.transform;
        m_BoxObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		
		m_BoxBgObj = GameObject.Find("ServiceGiveBoxBg");
		m_BoxPanel = m_BoxObj.GetComponent<UIPanel>();
		Extern.AppearBox(m_BoxBgObj);

		// SetInfo runs first because InitButton and InitLabel read m_Have_cnt and m_Exp.
		SetInfo();
		InitButton();
		InitLabel();
		InitTexture();
		InsertBone();
        Extern.AddPopupList(m_BoxObj);
    }

	void DeleteServiceGiveBox()
	{
        Extern.RemovePopupList(m_BoxObj);
        Destroy(m_BoxObj);
		Destroy(gameObject);
	}

	void Close()
	{
		if (m_BoxBgObj)
		{
			Extern.DisAppearBox(m_BoxBgObj , this.gameObject , "DeleteServiceGiveBox");
		}
	}
	
	/// <summary>
	/// For the wish's item type, reads the chief's current count of that item. MartManager turns
	/// the item's base Exp into the reward by guest type and wished quantity. Any other type leaves
	/// both values at 0.
	/// </summary>
	void SetInfo()
	{
		switch(m_Guest.m_Type)
		{
		case ITEM_TYPE.RESOURCE :
			m_Have_cnt = WorldManager.GetPtr().m_Chief.GetResourceItemCount((ResourceItems)m_Guest.m_Wish.Key);
			ItemStruct R = Extern.m_Parse.GetResource((ResourceItems)m_Guest.m_Wish.Key);
			m_Exp = MartManager.GetPtr().GetMartExp(m_Guest.m_GuestType , R.Exp , m_Guest.m_Wish.Value);
			break;
			
		case ITEM_TYPE.TOOL :
			m_Have_cnt = WorldManager.GetPtr().m_Chief.GetToolItemCount((ToolItems)m_Guest.m_Wish.Key);
			ItemStruct T = Extern.m_Parse.GetTool((ToolItems)m_Guest.m_Wish.Key);
			m_Exp = MartManager.GetPtr().GetMartExp(m_Guest.m_GuestType , T.Exp , m_Guest.m_Wish.Value);
			break;
			
		case ITEM_TYPE.TREASURE :
			m_Have_cnt = WorldManager.GetPtr().m_Chief.GetTreasureItemCount((TreasureItems)m_Guest.m_Wish.Key);
			ItemStruct O = Extern.m_Parse.GetTreasure((TreasureItems)m_Guest.m_Wish.Key);
			m_Exp = MartManager.GetPtr().GetMartExp(m_Guest.m_GuestType , O.Exp , m_Guest.m_Wish.Value);
			break;
		}
	}

	void InitButton()
	{
		UIButton[] buttons = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach (UIButton btn in buttons)
		{
			if(btn.name.Equals("CancelBtn"))
			{
				EventDelegate onClick = new EventDelegate(Close);
				EventDelegate.Add(btn.onClick , onClick);
			}
			else if(btn.name.Equals("AcceptBtn"))
			{
				EventDelegate onClick = new EventDelegate(ClickAcceptBtn);
				EventDelegate.Add(btn.onClick , onClick);

				// The accept sprite shows whether the held count covers the wish; holding 3
				// against a wish of 5, for example, picks box_hall_19. The button stays clickable
				// either way, and ClickAcceptBtn decides the outcome.
				if(m_Have_cnt >= m_Guest.m_Wish.Value)
				{
                    btn.normalSprite = "box_hall_18";
				}
				else
				{
                    btn.normalSprite = "box_hall_19";
				}
			}
		}
	}

	void ClickAcceptBtn()
	{
		// Set first, so MartManager holds the chosen guest before the inventory check and the give
		// request. This popup is not closed here.
		MartManager.GetPtr().m_ChoiceGuestID = m_Guest.m_ID;
		if(MartManager.GetPtr().CheckInven(m_Guest))
		{
			MartManager.GetPtr().SendMartGivePacket(0);
		}
		else
			MartManager.GetPtr().CreateNotEnoughBox(m_BoxPanel);
	}

	void InitLabel()
	{
		UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
		foreach (UILabel label in labels)
		{
			if(label.name.Equals("AskText"))
			{
				label.text = Extern.GetMsg("SERVICE_ASK");
			}
			else if(label.name.Equals("HaveCntText"))
			{
				label.text = Extern.GetMsg("HAVE_COUNT");
			}
			else if(label.name.Equals("WishCnt"))
			{
				label.text = "x" + m_Guest.m_Wish.Value;
			}
			else if(label.name.Equals("ExpCnt"))
			{
				// Guest type 0 shows plain text. Other types wrap the count in the same green
				// markup used for gold in ServiceCompleteBox.
				if(m_Guest.m_GuestType == 0)
				{
					label.text = "x" + m_Exp;
				}
				else
				{
					label.text = "[00FF00]x" + m_Exp + "[-]";
				}
			}
			else if(label.name.Equals("HaveCnt"))
			{
				label.text = "x" + m_Have_cnt;
			}
		}
	}
	
	void InitTexture()
	{
		UITexture[] textures = m_BoxObj.GetComponentsInChildren<UITexture>();
		foreach(UITexture tex in textures)
		{
			if(tex.name.Equals("LagerIcon"))
			{
				// Both icons load the same product texture keyed by the wished item's ID, so key 7
				// loads icon_7. The large icon passes 1.0 and the small one passes 0.5.
				Extern.ChangeUITextures(tex , "Devil/Textures/ProductIcon/icon_" + m_Guest.m_Wish.Key , 1.0f);
			}
			else if(tex.name.Equals("SmallIcon"))
			{
				Extern.ChangeUITextures(tex , "Devil/Textures/ProductIcon/icon_" + m_Guest.m_Wish.Key , 0.5f);
			}
		}
	}

	void InsertBone()
	{
		GameObject gameObj = GameObject.Find("ServiceGiveBone");
		GameObject boneObj = Instantiate(Resources.Load("Over100/Prefabs/Casher/CasherGuest_" + m_Guest.m_Skin)) as GameObject;
		boneObj.transform.parent = gameObj.transform;
		boneObj.transform.localScale = new Vector3(1.0f , 1.0f , 1.0f);
		boneObj.transform.localPosition = new Vector3(-250.0f , -250.0f , 0.0f);
		boneObj.transform.localRotation = Quaternion.Euler(0.0f , 180.0f , 0.0f);
		boneObj.layer = LayerMask.NameToLayer("SMOOTH");
		
		SmoothMoves.BoneAnimation bone = boneObj.GetComponent<SmoothMoves.BoneAnimation>();
		// Uses the same skin prefab and placement as ServiceCompleteBox, but idles on wait_3.
		bone.Play("wait_3");
	}
}
