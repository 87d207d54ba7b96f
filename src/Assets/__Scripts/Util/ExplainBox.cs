using UnityEngine;

// The small "where to get this item" box of Extern.GetDropPlace.
// type 0: the item is made in building id; otherwise it drops from product id.
public class ExplainBox : MonoBehaviour
{
	private const float SHOW_TIME = 3.0f;

	private GameObject m_BoxObj = null;
	private GameObject m_BoxBgObj = null;

	public void InitExplainBox(int type, int id, string name, string text)
	{
		GameObject uiRoot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Popup/ExplainBox")) as GameObject;
		m_BoxObj.transform.parent = uiRoot.transform;
		m_BoxObj.transform.localScale = new Vector3(1, 1, 1);

		m_BoxBgObj = GameObject.Find("ExplainBoxBg");
		Extern.AppearBox(m_BoxBgObj);

		UpdateExplainBox(type, id, name, text);
	}

	public void UpdateExplainBox(int type, int id, string name, string text)
	{
		UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
		foreach (UILabel label in labels)
		{
			if (label.name.Equals("ItemName"))
			{
				label.text = name;
			}
			if (label.name.Equals("Explain"))
			{
				label.text = text;
			}
		}

		UITexture icon = m_BoxObj.GetComponentInChildren<UITexture>();
		if (type == 0)
		{
			Extern.ChangeUITextures(icon, "Devil/Textures/BuildingIcon/open_" + id, 0.5f);
		}
		else
		{
			Extern.ChangeUITextures(icon, "Devil/Textures/ProductIcon/icon_" + id, 0.5f);
		}

		// the box closes by itself a while after it was last shown
		CancelInvoke("SetDestoryTime");
		Invoke("SetDestoryTime", SHOW_TIME);
	}

	public void SetDestoryTime()
	{
		CancelInvoke("SetDestoryTime");
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}
}
