/*
 * Lists other users' carts in a scrolling popup and opens a purchase popup for the one tapped.
 * InitUserCartBox plays a sound and builds one UserCart per entry of the JSON array.
 * ShowUserCartBox then instantiates the prefab and fills it. m_CartList must be built first,
 * because CreateScroll and the click handler index into it. Closing fades the background and hands
 * over DeleteUserCartBox by name to unregister and destroy the popup.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class UserCartBox : MonoBehaviour {
	
	private GameObject m_BoxObj;
	private GameObject m_BoxBgObj;
	private UIPanel m_BoxPanel;

	/// <summary>
	/// Indexed by cell slot: cell i and its buttons carry i in their names.
	/// </summary>
	public List<UserCart> m_CartList;

	// Use this for initialization
	void Start () {}
	// Update is called once per frame
	void Update () {}
	
	public void InitUserCartBox(JSONNode data)
	{
		Sound.Play(Sound.SND.CARTBD);
		
		m_CartList = new List<UserCart>();
		for(int i = 0; i < data.Count; ++i)
		{
			UserCart cart = new UserCart();
			cart.InitUserCart(data[i]);
			m_CartList.Add(cart);
		}
		
		ShowUserCartBox();
	}
	
	void ShowUserCartBox()
	{
		GameObject obj = GameObject.Find("UI Root"); 
		m_BoxObj = Instantiate(Resources.Load ("Devil/Prefabs/BuildingPopup/UserCartBox")) as GameObject;	
		m_BoxObj.transform.parent = obj.transform;
		m_BoxObj.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
		m_BoxBgObj = GameObject.Find("UserCartBoxBg");
		m_BoxPanel = m_BoxObj.GetComponent<UIPanel> ();
		Extern.AppearBox (m_BoxBgObj);
		
		LocalizationImg();
		// Must run before CreateScroll so that InitButton finds the box's own button rather than
		// one from a cell.
		InitButton();
		CreateScroll();
		
		Extern.AddPopupList(m_BoxObj);
	}
	
	private void LocalizationImg()
	{
		UISprite[] images = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach(UISprite image in images)
		{
			if(image.name.Equals("BoxTitle") == true)
				image.spriteName = "cart_1_" + Extern.GetLanguage();
		}
	}

	private void InitButton()
	{
		// Takes the first UIButton in the box as the close button; the cell buttons do not exist
		// yet at this point.
		UIButton box_close_button = m_BoxObj.GetComponentInChildren<UIButton>();
		EventDelegate box_close_ed = new EventDelegate(ClickClose);
		EventDelegate.Add(box_close_button.onClick, box_close_ed);
	}

	void ClickClose()
	{
		Close();
	}

	private void Close()
	{
		if(m_BoxBgObj)
		{
			Extern.DisAppearBox (m_BoxBgObj, this.gameObject, "DeleteUserCartBox");
		}
	}
	
	private void DeleteUserCartBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		Destroy (m_BoxObj);
		Destroy (this.gameObject);
	}

	private void CreateScroll()
	{
		UIScrollView scroll_view = m_BoxObj.GetComponentInChildren<UIScrollView>();
		UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
		
		for(int i = 0 ; i < m_CartList.Count; ++i)
		{
			GameObject cell_obj = Instantiate(Resources.Load("Devil/Prefabs/BuildingCell/UserCartCell")) as GameObject;
			// Cell names follow list order, so cell_3 shows m_CartList[3].
			cell_obj.name = "cell_" + i;
			cell_obj.transform.parent = grid.gameObject.transform;
			cell_obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			UserCartCellInfo(cell_obj, i);
			UIButton[] button = cell_obj.GetComponentsInChildren<UIButton>();
			foreach(UIButton button_obj in button)
			{
				// Every button in cell i is renamed cell_btn_i, and that button's GameObject is
				// passed as the click parameter, so ClickUserCartCell can recover i from its name.
				button_obj.name = "cell_btn_" + i;
				EventDelegate ed = new EventDelegate(this, "ClickUserCartCell");
				ed.parameters[0] = new EventDelegate.Parameter();
				ed.parameters[0].obj = button_obj.gameObject;
				ed.parameters[0].expectedType = typeof(GameObject);
				
				EventDelegate.Add(button_obj.onClick, ed);
			}
		}
		
		// Reposition lays out the new cells, and ResetPosition then scrolls back to the start.
		grid.Reposition ();

		scroll_view.ResetPosition ();

		scroll_view.disableDragIfFits = true;
	}

	void ClickUserCartCell(GameObject obj)
	{
		// Parses the index back from the name, e.g. cell_btn_2 gives m_CartList[2].
		int slot = System.Convert.ToInt32(obj.name.Replace ("cell_btn_", string.Empty));
		CreateBuyUserCartBox(m_CartList[slot]);
	}

	void CreateBuyUserCartBox(UserCart user_cart)
	{
		// Hides this popup while the purchase popup is shown; the panel is handed on to
		// BuyUserCartBox.
		m_BoxPanel.alpha = 0.0f;
		GameObject temp_obj = new GameObject("BuyUserCartBox");
		BuyUserCartBox cart_obj = (BuyUserCartBox)temp_obj.AddComponent("BuyUserCartBox");
		cart_obj.InitBuyUserCartBox(m_BoxPanel, user_cart);
	}

	void UserCartCellInfo(GameObject cell_obj, int slot)
	{
		UserCart cart = m_CartList[slot];
		UILabel[] labels = cell_obj.GetComponentsInChildren<UILabel>();
		foreach(UILabel label in labels)
		{
			if(label.name.Equals("ItemCnt"))
			{
				// Zero or negative counts leave the label empty rather than showing x0.
				if(cart.m_ItemCnt <= 0)
					label.text = string.Empty;
				else
					label.text = "x" + cart.m_ItemCnt;
			}
			if(label.name.Equals("PriceCnt"))
			{
				// A price of 0 or less also shows nothing.
				if(cart.m_Gold <= 0)
					label.text = string.Empty;
				else
					label.text = "x" + cart.m_Gold;
			}
			if(label.name.Equals("UserName"))
			{
				label.text = cart.m_UserName;
			}
		}

		UITexture[] texture = cell_obj.GetComponentsInChildren<UITexture>();
		foreach(UITexture image in texture)
		{
			if(image.name.Equals("ItemIcon"))
			{
				// An item id of 0 means no item, so the icon is hidden.
				if(cart.m_ItemID != 0)
				{
					image.enabled = true;
					Extern.ChangeUITextures(image, "Devil/Textures/ProductIcon/icon_" + cart.m_ItemID, 1.3f);
				}
				else
				{
					image.enabled = false;
				}
			}
			if(image.name.Equals("Photo"))
			{
				//프로필 사진
				Picture pic = cell_obj.AddComponent(typeof(Picture)) as Picture;
				// A Picture component is added to the cell to load the profile picture for the
				// cart's m_FacebookID into this texture.
				pic.SetInfoFromUrl(cart.m_FacebookID, image);
			}
		}
	}
}
