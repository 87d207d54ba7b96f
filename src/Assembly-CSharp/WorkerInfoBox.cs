/*
 * Shows an info popup for one worker of a hut. InitWorkerInfoBox instantiates the prefab under the
 * UI root and fades in its background. It takes the worker from the native or the extended table,
 * depending on the hut box's current tab. It then fills the title, labels, portrait and state
 * icons and registers the popup. The close button restores the parent panel's alpha and fades the
 * background out, handing over DeleteWorkerInfoBox by name to unregister and destroy the popup and
 * this helper object.
 */
using UnityEngine;
using SimpleJSON;

public class WorkerInfoBox : MonoBehaviour {

	private HutBox m_HutBox;
	int m_WorkerID;
	
	private GameObject m_BoxObj;
	private GameObject m_BoxBgObj;
	
	private UIPanel m_ParentPanel;

	// Use this for initialization
	void Start () {}
	// Update is called once per frame
	void Update () {}
	
	public void InitWorkerInfoBox(UIPanel panel, int id, HutBox hut_box)
	{
		m_ParentPanel = panel;
		m_HutBox = hut_box;
		m_WorkerID = id;
		
		GameObject obj = GameObject.Find("UI Root"); 
		m_BoxObj = Instantiate(Resources.Load ("Devil/Prefabs/BuildingPopup/WorkerInfoBox")) as GameObject;	
		m_BoxObj.transform.parent = obj.transform;
		m_BoxObj.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
		// Looked up by name across the scene after instantiation; Close does nothing when this
		// lookup failed.
		m_BoxBgObj = GameObject.Find("WorkerInfoBoxBg");
		Extern.AppearBox (m_BoxBgObj);
		
		WorkerHut worker;
		if(m_HutBox.m_Tab == TAB.NATIVE)
			worker = Extern.m_Parse.GetWorker(m_WorkerID);
		else
			worker = Extern.m_Parse.GetWorkerExtend(m_WorkerID);
		
		LocalizationImg();
		InitButton();
		InitLabel(worker);
		InsertTexture(worker);
		InitState();
		
		Extern.AddPopupList(m_BoxObj);
	}
	
	private void LocalizationImg()
	{
		UISprite[] images = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach(UISprite image in images)
		{
			if(image.name.Equals("BoxTitle") == true)
				image.spriteName = "title_info_" + Extern.GetLanguage();
		}
	}
	
	void DeleteWorkerInfoBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		Destroy (m_BoxObj);
		Destroy (this.gameObject);
	}
	private void InitButton()
	{
		UIButton button = m_BoxObj.GetComponentInChildren<UIButton>();
		EventDelegate ed = new EventDelegate (Close);
		EventDelegate.Add (button.onClick, ed);
	}
	private void Close()
	{
		if(m_BoxBgObj)
		{
			m_ParentPanel.alpha = 1.0f;
			// DeleteWorkerInfoBox is passed as a string, so renaming it must update this call.
			Extern.DisAppearBox (m_BoxBgObj, this.gameObject, "DeleteWorkerInfoBox");
		}
	}
	void InitLabel(WorkerHut hut)
	{
		UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
		foreach(UILabel label in labels)
		{
			if(label.name.Equals("labelExplain") == true)
			{
				label.text = hut.Description;
			}
			if(label.name.Equals("WorkerName") == true)
			{
				label.text = hut.Name;
			}
		}
	}

	void InsertTexture(WorkerHut hut) {
		UITexture txt = m_BoxObj.GetComponentInChildren<UITexture>();
		Extern.ChangeUITextures(txt, "Devil/Textures/WorkerIcon/char_" + hut.ID, 1.0f);
	}

	void InitState()
	{
		UISprite[] images = m_BoxObj.GetComponentsInChildren<UISprite>();
		// The hut box's current activity id for this worker, compared against each state sprite's
		// index below.
		int now_thing = m_HutBox.GetWorkerThings(m_WorkerID);

		foreach(UISprite image in images)
		{
			if(image.name.Contains ("State"))
			{
				// A sprite named State_3 gives index 3 and sprite cabin_icon_3. Every state except
				// the worker's current one is dimmed to dark grey. A name containing State that is
				// not in the State_<number> form makes Convert.ToInt32 throw.
				int index = System.Convert.ToInt32(image.name.Replace ("State_", string.Empty));
				image.spriteName = "cabin_icon_" + index;
				if(now_thing != index)
					image.color = new Color32(60, 60, 60, 255);
			}
		}
	}
}
