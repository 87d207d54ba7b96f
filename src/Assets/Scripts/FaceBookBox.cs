/*
 * Shows a popup built from a prefab, with a localized title, an explanation filled from the given
 * name and level, and an alert text. Its save, load and cancel buttons all lead to Close, which
 * hands the background to Extern.DisAppearBox with the name of DeleteFacebookBox. That method
 * removes the box from the popup list and destroys both objects.
 */
using UnityEngine;

public class FaceBookBox : MonoBehaviour {

	private GameObject  m_BoxObj         = null;
	private GameObject  m_BoxBgObj       = null;

	void Start () {
		
	}

	void Update () {
	
	}
	
	//	외부 함수 호출
	public void InitFaceBookBox(int lv, string name)
	{
		GameObject goRoot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/FaceBookBox")) as GameObject;
		m_BoxObj.transform.parent 		= goRoot.transform;
		m_BoxObj.transform.localScale 	= new Vector3(1, 1, 1);
		
		m_BoxBgObj = GameObject.Find("FaceBookBoxBg");
		Extern.AppearBox(m_BoxBgObj);
		
		LocalizationImg(lv, name);
		InitButton();
	}
	
	void LocalizationImg(int lv, string name)
	{
		UISprite[] spList = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach(UISprite sp in spList)
		{
			if(sp.name.Equals("BoxTitle")){
				sp.spriteName = "title_notice_" + Extern.GetLanguage();
			}
		}
		UILabel[] lbList = m_BoxObj.GetComponentsInChildren<UILabel>();
		foreach(UILabel lb in lbList)
		{
			if(lb.name.Equals("ExplainText")){
				// The name fills placeholder {0} of the message and the level fills {1}.
				lb.text = string.Format(Extern.GetMsg("LOAD_FACEBOOK_ACCOUNT"), name, lv);
			}
			if(lb.name.Equals("AlertText")){
				lb.text = Extern.GetMsg("ALERT_FACEBOOK");
			}
		}
	}
	
	void InitButton()
	{
		UIButton[] buttonList = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach(UIButton button in buttonList){
			if(button.name.Equals("SaveBtn")){
				EventDelegate ed = new EventDelegate(SaveAccount);
				EventDelegate.Add(button.onClick, ed);
			}
			if(button.name.Equals("LoadBtn")){
				EventDelegate ed = new EventDelegate(LoadAccount);
				EventDelegate.Add(button.onClick, ed);
			}
			if(button.name.Equals("CancelBtn")){
				EventDelegate ed = new EventDelegate(Close);
				EventDelegate.Add(button.onClick, ed);
			}
		}
	}
	
	/// <summary>
	/// Save and load only close the box; neither touches any account data here.
	/// </summary>
	void SaveAccount()
	{
		Close();
	}
	
	void LoadAccount()
	{
		Close();
	}
	
	void Close()
	{
		if(m_BoxBgObj != null){
			Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteFacebookBox");
		}
	}
	
	void DeleteFacebookBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}
}
