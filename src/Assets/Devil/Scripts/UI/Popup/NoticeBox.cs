/*
 * Shows a popup notice. InitNoticeBox loads the notice prefab under the "UI Root" object, scales
 * it by the UI camera's orthographic size, fills its label with the given text and sets the title
 * sprite for the current language. Clicking the cancel button destroys both the popup and this
 * component's object.
 */
using UnityEngine;

public class NoticeBox : MonoBehaviour 
{
	GameObject m_BoxObj;
	GameObject m_BoxBgObj;
	float UICameraSize = 1.0f;

	// Use this for initialization
	void Start () 
	{
				
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	void DeleteNoticeBox()
	{
		Destroy (m_BoxObj);
		Destroy (gameObject);
	}

	public void InitNoticeBox(string str)
	{
		GameObject root = GameObject.Find ("UI Root");
		Camera cam = root.transform.Find ("Camera").gameObject.GetComponent<Camera>();


		UICameraSize = cam.orthographicSize;
		Debug.LogError("UI摄像机的size"+UICameraSize );

		m_BoxObj = Instantiate(Resources.Load ("Devil/Prefabs/Popup/NoticeBox")) as GameObject;
		m_BoxObj.transform.parent = root.transform;
					
		// A camera size of 2 gives a scale of (2, 2, 2).
		m_BoxObj.transform.localScale = new Vector3(1.0f,1.0f,1.0f) * UICameraSize;
		// This searches the whole scene by name, not just the new popup.
		m_BoxBgObj = GameObject.Find ("NoticeBoxBg");

		Extern.AppearBox(m_BoxBgObj);
		LocalizationImg();

		#region 메시지박스 텍스트 입력
		UILabel label = m_BoxObj.GetComponentInChildren<UILabel>();
		label.text = str;
		#endregion

		#region 버튼 이벤트 추가
		UIButton[] btns = m_BoxObj.GetComponentsInChildren <UIButton>();
		foreach(UIButton btn in btns)
		{
			// Only a button named exactly "CancelBtn" closes the box.
			if(btn.name.Equals("CancelBtn"))
			{
				EventDelegate dele = new EventDelegate (DeleteNoticeBox);
				EventDelegate.Add (btn.onClick, dele);
			}
		}
		#endregion
	}

	void LocalizationImg()
	{
		UISprite[] sprites = m_BoxObj.GetComponentsInChildren <UISprite>();
		foreach(UISprite sp in sprites)
		{
			if(sp.name.Equals("BoxTitle"))
			{
				sp.spriteName = "title_notice_" + Extern.GetLanguage();
			}
		}
	}
}
