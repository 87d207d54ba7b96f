/*
 * Shows a notice that an inventory is full, using the building id to pick both the message and the
 * building icon. Its single button destroys the popup directly.
 */
using UnityEngine;

public class FullInvenBox : MonoBehaviour
{
	GameObject					m_BoxObj;
	GameObject					m_BoxBgObj;
	
	public						FullInvenBox()
	{
	}

	void 						Start()
	{
	}
	
	void 						Update()
	{
	}
	
	public void InitFullInvenBox( BuildingNames id )
	{
		GameObject uiroot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate( Resources.Load( "Devil/Prefabs/Popup/FullInvenBox" ) ) as GameObject;
		m_BoxObj.transform.parent = uiroot.transform;		
		m_BoxObj.transform.localScale = new Vector3( 1,1,1 );
		
		m_BoxBgObj = GameObject.Find("FullInvenBoxBg");
		Extern.AppearBox( m_BoxBgObj );

		LocalizationImg();
		
		UILabel label = m_BoxObj.GetComponentInChildren<UILabel>();
		// Any id other than RESOURCE_WAREHOUSE gets the tool inventory message.
		if( id == BuildingNames.RESOURCE_WAREHOUSE )
			label.text = Extern.GetMsg("FULL_RESOURCE_INVEN");
		else
			label.text = Extern.GetMsg("FULL_TOOL_INVEN");
		
		UITexture icon = m_BoxObj.GetComponentInChildren<UITexture>();
		Extern.ChangeUITextures( icon, "Devil/Textures/BuildingIcon/" +
			"open_" + (int)id, 1.0f);
		
		UIButton button = m_BoxObj.GetComponentInChildren<UIButton>();		
		EventDelegate onClick = new EventDelegate(DeleteFullInvenBox);
		EventDelegate.Add( button.onClick, onClick );		
	}
	
	void LocalizationImg()
	{
		UISprite[] sprites = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach( UISprite sprite in sprites ) {
			if( sprite.name.Equals("BoxTitle") ) {
				sprite.spriteName = "title_notice_" + Extern.GetLanguage();
			}
		}
	}
	
	void						DeleteFullInvenBox()
	{
		// Removal is immediate, and this popup is never added to the popup list, so there is
		// nothing to remove from it.
		Destroy(m_BoxObj);		
		Destroy(this.gameObject);
	}
}
