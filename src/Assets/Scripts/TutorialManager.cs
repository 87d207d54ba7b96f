/*
 * Runs a paged NPC tutorial dialogue over the UI. InitTutorial creates the popup, hooks its button
 * to NextPage, loads encrypted JSON pages, spawns the speaking character, binds the labels and
 * records tutorial progress. Each page gets a fresh TypingString, and Update copies its partly
 * typed text into the label every frame. NextPage either finishes the current typing or moves to
 * the next page. Pages with empty text hide the box and instead focus a building, dinosaur, worker
 * or screen position. After the last page, DeleteTutorial restores sound and destroys the popup
 * and this object.
 */
using SimpleJSON;
using UnityEngine;

/// <summary>
/// LEVEL and BUILDING are aliases with the same values as TUTO_ADV and TUTO_BUILD, so either name
/// takes the same branch.
/// </summary>
public enum TUTORIAL_TYPE {
	TUTO_ADV, TUTO_BUILD, LEVEL = TUTO_ADV, BUILDING = TUTO_BUILD
}

public class TutorialManager : MonoBehaviour {

	private GameObject m_BoxObj;
	private Camera m_BoneCamera;
	private UIPanel m_Panel;
	private GameObject m_Smooth;
	private SmoothMoves.BoneAnimation m_CharBone;

	private GameObject m_Focus;

	/// <summary>
	/// Pages are keyed by their index as a string ("0", "1", ...), so m_MaxPage, taken from Count,
	/// assumes keys run contiguously from 0.
	/// </summary>
	private JSONNode m_Json;
	public int m_CurPage;
	private int m_MaxPage;

	private TypingString m_TypingStr;
	private UILabel m_Text;
	private string m_szNpcName;

	private TUTORIAL_TYPE m_TutorialType;
	private int m_BuildingID;
	
	void Start () 
	{
	
	}
	
	void Update ()
	{
		// m_Text stays null until InitLabel runs, so nothing is written before page data has
		// loaded.
		if(m_Text != null)
		{
			m_Text.text = m_TypingStr.GetTypingString();
		}
	}

	/// <summary>
	/// For building tutorials, step is used as the building ID and lv is ignored. m_Panel and
	/// m_BoneCamera must be set before loading, because loading calls SetPageInfo on page 0.
	/// </summary>
	public void InitTutorial( int lv, int step, TUTORIAL_TYPE type ) 
	{
		Sound.Play(Sound.SND.TUTO);

		GameObject uiRoot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/TutorialBox")) as GameObject;
		m_BoxObj.transform.parent = uiRoot.transform;
		m_BoxObj.transform.localScale = new Vector3(1,1,1);
		m_Panel = m_BoxObj.GetComponent<UIPanel>();
		m_BoneCamera = m_BoxObj.GetComponentInChildren<Camera>();

		m_CurPage = 0;

		m_TutorialType = type;
		m_BuildingID = step;

		InitButton();

		if(m_TutorialType == TUTORIAL_TYPE.TUTO_ADV)
		{
			LoadLevelTutorialData(lv, step);
		}
		else
		{
			LoadBuildingTutorialData(step);
		}

		// m_Json is null here when the level asset was missing; the popup is already destroyed, so
		// no character is spawned and no progress is saved.
		if(m_Json == null)
		{
			return;
		}

		InsertBone();
		InitLabel();

		if(m_TutorialType == TUTORIAL_TYPE.TUTO_ADV)
		{
			Extern.m_Config.SaveTutorialStep();
		}
		else
		{
			Extern.m_Config.CompleteBuildingTutorial(m_BuildingID);
		}
	}

	private void LoadLevelTutorialData( int lv, int step )
	{
		TextAsset asset = Resources.Load("Devil/Crypt/tutorial_" + lv + "_" + step) as TextAsset;
		
		if(asset == null)
		{
			Destroy(m_BoxObj);
			Destroy(this.gameObject);
			return;
		}

		m_Json = JSON.Parse(Crypt.DecryptRJ256FromKey(asset.ToString(), Extern.SAVE_KEY, Extern.SAVE_IV));

		asset = Resources.Load("Devil/Crypt/npc_name") as TextAsset;
			
		JSONNode json;
		json = JSON.Parse(Crypt.DecryptRJ256FromKey(asset.ToString(), Extern.SAVE_KEY, Extern.SAVE_IV));
		// The NPC name comes from page 0 only, since m_CurPage is still 0, so later pages cannot
		// change it.
		string szIndex = m_Json[m_CurPage.ToString()]["npc"].Value;
		m_szNpcName = json[szIndex]["Name_" + Extern.GetLanguage()].Value;

		// For example, three pages give m_MaxPage 3, and NextPage ends the tutorial when the index
		// reaches 3.
		m_MaxPage = m_Json.Count;
		SetPageInfo(m_CurPage);	
	
	}

	private void LoadBuildingTutorialData( int id )
	{
		TextAsset asset = Resources.Load("Devil/Crypt/building_tutorial_" + id) as TextAsset;	
		m_Json = JSON.Parse(Crypt.DecryptRJ256FromKey(asset.ToString(), Extern.SAVE_KEY, Extern.SAVE_IV));

		asset = Resources.Load("Devil/Crypt/npc_name") as TextAsset;

		JSONNode json;
		json = JSON.Parse(Crypt.DecryptRJ256FromKey(asset.ToString(), Extern.SAVE_KEY, Extern.SAVE_IV));
		string szIndex = m_Json[m_CurPage.ToString()]["npc"].Value;
		m_szNpcName = json[szIndex]["Name_" + Extern.GetLanguage()].Value;

		m_MaxPage = m_Json.Count;
		SetPageInfo(m_CurPage);	
	}

	public void DeleteTutorial()
	{
		Sound.RemoveBgm();
		Sound.Play(Sound.SND.TOWN);

		// Passing false undoes the building click control that SetFocus enables with true for
		// focus pages.
		WorldManager.GetPtr().BuildingClickControl(false, BuildingNames.BONEFIRE);

		if(m_TutorialType == TUTORIAL_TYPE.TUTO_ADV && WorldManager.GetPtr().m_Chief.m_Lv.INT == 2)
		{
			WorldManager.GetPtr().DelayCheckLevelTutorial();		
		}

		Destroy(m_BoxObj);
		Destroy(this.gameObject);
	
	}

	private void InitLabel()
	{
		// Child labels are matched by GameObject name, so the prefab must keep the names "NpcName"
		// and "Text".
		UILabel[] uiLabels = m_BoxObj.GetComponentsInChildren<UILabel>();
		foreach(UILabel label in uiLabels)
		{
			if(label.name.Equals("NpcName"))
			{
				label.text = m_szNpcName;
			}
			if(label.name.Equals("Text"))
			{
				m_Text = label;
			}
		}
	}

	private void InitButton()
	{
		UIButton obj = m_BoxObj.GetComponentInChildren<UIButton>();
		EventDelegate ed = new EventDelegate(NextPage);
		EventDelegate.Add(obj.onClick, ed);
	}

	/// <summary>
	/// The button works in two steps: a click while text is still typing completes it at once, and
	/// the next click advances the page.
	/// </summary>
	public void NextPage()
	{
		if(m_TypingStr.IsDoneTyping())
		{
			if(m_TypingStr != null)
			{
				m_TypingStr.DeleteTypingString();
				Destroy(m_TypingStr);
			}
			if(m_Focus != null)
			{
				Destroy(m_Focus);
			}
			m_CurPage++;
			if(m_CurPage >= m_MaxPage)
			{
				DeleteTutorial();
			}
			else
			{
				SetPageInfo( m_CurPage );
				// An npcact of 0 plays "explain", and any other value plays "sucess"; InsertBone
				// uses the same rule for the first page.
				int act = m_Json[m_CurPage.ToString()]["npcact"].AsInt;
				if(act == 0)
				{
					m_CharBone.Play("explain");
				}
				else
				{
					m_CharBone.Play("sucess");
				}
			}	
		}
		else
		{
			m_TypingStr.SetDoneTyping();
		}
	}

	private void SetPageInfo( int page )
	{
		// Each page gets a new TypingString object, and NextPage destroys the previous one before
		// advancing.
		GameObject obj = new GameObject("TypingString");
		m_TypingStr = obj.AddComponent("TypingString") as TypingString;

		string org = m_Json[page.ToString()]["text_" + Extern.GetLanguage()].Value;

		if(org.Length > 0)
		{
			m_Panel.alpha = 1;
			// m_Smooth is still null when page 0 is set during loading, because InsertBone runs
			// afterwards.
			if(m_Smooth)
			{
				m_Smooth.renderer.enabled = true;
			}
			m_BoneCamera.enabled = true;
			// "{0}" in the page text is replaced with the chief's name.
			if(org.Contains("{0}"))
			{
				m_TypingStr.SetOrgString(string.Format(org, WorldManager.GetPtr().m_Chief.m_szName));
			}
			else
			{
				m_TypingStr.SetOrgString(org);
			}
		}
		else
		{
			m_Panel.alpha = 0;
			if(m_Smooth)
			{
				m_Smooth.renderer.enabled = false;
			}
			m_BoneCamera.enabled = false;
			m_TypingStr.SetOrgString(string.Empty);
			SetFocus(page);
		}

	}

	private void InsertBone()
	{
		GameObject keeper = GameObject.Find("TutorialBone");
		int num = m_Json[m_CurPage.ToString()]["npc"].AsInt;
		m_Smooth = Instantiate(Resources.Load("Devil/Prefabs/Char/Quest_Char_" + num)) as GameObject;
		m_Smooth.transform.parent = keeper.transform;
		m_Smooth.transform.localScale = new Vector3(1,1,1);
		// The character sits at a fixed offset under the "TutorialBone" object and is drawn by the
		// box's camera on the SMOOTH layer.
		m_Smooth.transform.localPosition = new Vector3(-380,-80,0);
		m_Smooth.layer = LayerMask.NameToLayer("SMOOTH");
		m_CharBone = m_Smooth.GetComponent<SmoothMoves.BoneAnimation>();

		int num2 = m_Json[m_CurPage.ToString()]["npcact"].AsInt;
		if(num2 == 0)
		{
			m_CharBone.Play("explain");
		}
		else
		{
			m_CharBone.Play("sucess");
		}
	}

	private void SetFocus( int page )
	{
		int type = m_Json[page.ToString()]["focustype"].AsInt;

		if(m_TutorialType == TUTORIAL_TYPE.TUTO_ADV)
		{
			int building = m_Json[page.ToString()]["building"].AsInt;
			// A building value of -1 means no building target. A building focus returns without a
			// UI marker, so advancing waits for the player.
			if(building != -1)
			{
				WorldManager.GetPtr().BuildingClickControl(true, (BuildingNames)building);
				WorldManager.GetPtr().m_BuildingDic[(BuildingNames)building].SetFocus( type );
				return;
			}
		
			int objtype = m_Json[page.ToString()]["objtype"].AsInt;
			int obj = m_Json[page.ToString()]["obj"].AsInt;
			// An objtype of 0 focuses the dinosaur with ID obj, and 1 focuses each worker whose
			// m_ID equals obj. The camera then scrolls to the target.
			if(objtype != -1)
			{
				WorldManager.GetPtr().BuildingClickControl(true, BuildingNames.BONEFIRE);
				if(objtype == 0)
				{
					GameObject dino = DinosaurManager.GetPtr().SetFocusDino( obj );
					WorldManager.GetPtr().m_ScrollCamera.MoveCameraToBuildingPos(dino.transform.position);
				}
				else if(objtype == 1)
				{
					for(int i = 0; i < Extern.m_WorkerList.Count; i++)
					{
						if(Extern.m_WorkerList[i].m_ID == obj)
						{
							GameObject worker = Extern.m_WorkerList[i].SetFocus();
							WorldManager.GetPtr().m_ScrollCamera.MoveCameraToBuildingPos(worker.transform.position);
						}
					}
				}
				return;
			}
		
		}
	
		// A focustype of 0 advances on its own after 1.5 seconds; other types wait for a click.
		if(type == 0)
		{
			m_Focus = Instantiate(Resources.Load("Devil/Prefabs/Popup/UI_Focus_2")) as GameObject;
			Invoke("NextPage", 1.5f);
		}
		else
		{
			m_Focus = Instantiate(Resources.Load("Devil/Prefabs/Popup/UI_Focus")) as GameObject;
		}	

		// pos is an [x, y] array in UI Root local coordinates, and z = -10 places the marker in
		// front.
		int posX = m_Json[page.ToString()]["pos"][0].AsInt;
		int posY = m_Json[page.ToString()]["pos"][1].AsInt;
			
		GameObject uiRoot = GameObject.Find("UI Root");
		m_Focus.transform.parent = uiRoot.transform;
		m_Focus.transform.localScale = new Vector3(1,1,1);
		m_Focus.transform.localPosition = new Vector3(posX,posY,-10);
	}
}
