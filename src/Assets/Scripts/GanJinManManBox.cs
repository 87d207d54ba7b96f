/*
 * Builds a popup from a prefab under "UI Root" and shows its background through Extern.AppearBox.
 * Its cancel button is wired straight to DeleteGanJinManManBox, which destroys the box and this
 * object at once, without going through Extern.DisAppearBox.
 */
using UnityEngine;

public class GanJinManManBox : MonoBehaviour {

	private GameObject  m_BoxObj         = null;
	private GameObject  m_BoxBgObj       = null;

	void Start () {
	}

	void Update () {
	}
	
	void DeleteGanJinManManBox()
	{
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}
	
	//	외부 함수 호출
	public void InitGanJinManManBox()
	{
		GameObject goRoot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/GanJinManManBox")) as GameObject;
		m_BoxObj.transform.parent 		= goRoot.transform;
		m_BoxObj.transform.localScale 	= new Vector3(1, 1, 1);
		
		m_BoxBgObj = GameObject.Find("GanJinManManBg");
		Extern.AppearBox(m_BoxBgObj);
		
		UIButton[] buttonList = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach(UIButton button in buttonList){
			if(button.name.Equals("CancelBtn")){
				EventDelegate ed = new EventDelegate(DeleteGanJinManManBox);
				EventDelegate.Add(button.onClick, ed);
			}
		}
	}

}
