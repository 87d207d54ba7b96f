/*
 * Lists the items a player lacks for an action, prices the shortfall in diamonds and lets the
 * player pay that price. InitNotEnoughBox stores the amounts and the callback, then instantiates
 * the prefab. CreateScroll builds one cell per missing item and sums m_RequireDia, and only after
 * that does InitLabel print the sum. When a PopupCamera object exists, it is disabled while the
 * box is open and enabled again in DeleteNotEnoughBox. Buy tears the box down and hands the total
 * to the callback; Close animates the box out and leaves teardown to DeleteNotEnoughBox.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class NotEnoughBox : MonoBehaviour
{
	int m_Dia;
	int	m_Gold;
	public List< KeyValuePair< ResourceItems, int > >	m_ResList = null;
	public List< KeyValuePair< ToolItems, int > >		m_ToolList = null;
	public List< KeyValuePair< TreasureItems, int > >	m_TreasureList = null;

	GameObject m_BoxObj;
	GameObject m_BoxBgObj;
	
	UIPanel m_ParentPanel = null;
	
	/// <summary>
	/// Diamond price of everything listed. It starts at 0 and only CreateScroll adds to it, once
	/// per opening.
	/// </summary>
	private int m_RequireDia;
	
	private NotEnoughBoxFunc m_Func = null;	//구매 버튼 눌렀을때 실행할 함수.

	void Start()
	{
	}

	void Update()
	{
	}

	public void InitNotEnoughBox( UIPanel panel, int dia, int gold, List< KeyValuePair< TreasureItems, int > > treasure, List< KeyValuePair< ResourceItems, int > > res, List< KeyValuePair< ToolItems, int > > tool, NotEnoughBoxFunc func )
	{
		m_ParentPanel = panel;
		m_Func = func;
		m_Dia = dia;
		m_Gold = gold;
		m_TreasureList = treasure;
		m_ResList = res;
		m_ToolList = tool;
		
		GameObject root = GameObject.Find( "UI Root" ) ;
		m_BoxObj = (GameObject)Instantiate( Resources.Load("Devil/Prefabs/BuildingPopup/NotEnoughBox") ) ;
		m_BoxObj.transform.parent = root.transform ;
		m_BoxObj.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f ) ;
		
		m_BoxBgObj = GameObject.Find("NotEnoughBoxBg");
		
		Extern.AppearBox( m_BoxBgObj );
		
		LocalizationImg();
		// Order matters here: InitLabel reads m_RequireDia, which holds its total only after
		// CreateScroll has run.
		InitButton();
		CreateScroll();
		InitLabel();
		
		Extern.AddPopupList(m_BoxObj);

		// 현재 맵이동 버튼이 있으니 이렇게 프로시져가 바뀌어야 한다고 생각함.
		GameObject gScrollCamera = GameObject.Find("PopupCamera");
		// GameObject.Find returns null when no active object has this name, and the camera toggle
		// is skipped in that case.
		if( gScrollCamera != null )
		{
			Camera camera = gScrollCamera.GetComponent<Camera>();
			camera.enabled = false;
		}
	}

	void LocalizationImg()
	{
		UISprite[] sprites = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach( UISprite sprite in sprites )
		{
			if( sprite.name.Equals("BoxTitle") )
			{
				sprite.spriteName = "title_purchase_"+Extern.GetLanguage();
			}
			if( sprite.name.Equals("BuyBtn") )
			{
				sprite.spriteName = "btn_complete_"+Extern.GetLanguage();
			}			
		}
	}

	void DeleteNotEnoughBox()
	{
		// 현재 맵이동 버튼이 있으니 이렇게 프로시져가 바뀌어야 한다고 생각함.
		GameObject gScrollCamera = GameObject.Find("PopupCamera");
		if( gScrollCamera != null )
		{
			Camera camera = gScrollCamera.GetComponent<Camera>();
			camera.enabled = true;
		}

		Extern.RemovePopupList(m_BoxObj);
		Extern.DestroyExplainBox();
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}
	
	void InitButton()
	{
		UIButton[] btns = m_BoxObj.GetComponentsInChildren<UIButton>();
		foreach( UIButton btn in btns )
		{
			if( btn.name.Equals("BuyBtn") )
			{
				EventDelegate click = new EventDelegate(Buy);
				EventDelegate.Add(btn.onClick, click);
			}
			if( btn.name.Equals("CloseBtn") )
			{
				EventDelegate click = new EventDelegate(Close);
				EventDelegate.Add(btn.onClick, click);
			}
		}
	}

	void InitLabel()
	{
		UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
		foreach( UILabel label in labels )
		{
			if( label.name.Equals("labelExplain") )
			{
				label.text = Extern.GetMsg("LACK_RESOURCE");
			}
			if( label.name.Equals("labelDia") )
			{
				label.text = "x" + m_RequireDia;
			}
		}
	}

	/// <summary>
	/// Does nothing when the chief lacks the diamonds, so the box stays open. Otherwise the box is
	/// deleted and the camera re-enabled before m_Func runs with the price, for example 11.
	/// </summary>
	void Buy()
	{
		if( WorldManager.GetPtr().m_Chief.IsEnoughDia( m_RequireDia ) )
		{
			DeleteNotEnoughBox();

			if( m_Func != null )
				m_Func( m_RequireDia );
		}
	}

	void Close()
	{
		if( m_BoxBgObj )
		{
			m_ParentPanel.alpha = 1.0f;
			// The string names DeleteNotEnoughBox, the teardown handed to the background's exit
			// animation.
			Extern.DisAppearBox( m_BoxBgObj, gameObject, "DeleteNotEnoughBox" );
		}
	}
	
	/// <summary>
	/// Builds one NotEnoughCell for a positive diamond amount, one for a positive gold amount, and
	/// one for each entry of each non-null list. Each cell shows the count and the icon. Each
	/// entry's diamond value is added to m_RequireDia. Example: m_Dia 5 plus one resource entry of
	/// count 3 whose Dia is 2 gives 5 + 2 × 3 = 11.
	/// </summary>
	void CreateScroll()
	{
		UIScrollView scroll = m_BoxObj.GetComponentInChildren<UIScrollView>();
		UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
		UIPanel panel = m_BoxObj.GetComponentInChildren<UIPanel>();
	
		int iIndex = 0;
		
		// A zero or negative amount gets no cell and adds nothing to the price.
		if( m_Dia > 0 )
		{
			GameObject obj = (GameObject)Instantiate( Resources.Load( "Devil/Prefabs/BuildingCell/NotEnoughCell" ) ) ;		
			obj.name = "cell_" + iIndex;
			obj.transform.parent = grid.gameObject.transform;
			obj.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
			
			UILabel resLabel = obj.GetComponentInChildren<UILabel>();
			resLabel.text = m_Dia.ToString();
						
			UITexture resTex = obj.GetComponentInChildren<UITexture>();
			Extern.ChangeUITextures( resTex, "Devil/Textures/ProductIcon/icon_dia" );
			iIndex++;
			
			m_RequireDia += m_Dia;
		}
		if( m_Gold > 0 )
		{
			GameObject obj = (GameObject)Instantiate( Resources.Load( "Devil/Prefabs/BuildingCell/NotEnoughCell" ) ) ;		
			obj.name = "cell_" + iIndex;
			obj.transform.parent = grid.gameObject.transform;
			obj.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
			
			UILabel resLabel = obj.GetComponentInChildren<UILabel>();
			resLabel.text = m_Gold.ToString();
			
			UITexture resTex = obj.GetComponentInChildren<UITexture>();
			Extern.ChangeUITextures( resTex, "Devil/Textures/ProductIcon/icon_gold" );
			iIndex++;
			
			// Gold is priced through Extern.GetDiaFromGold rather than added directly.
			m_RequireDia += Extern.GetDiaFromGold(m_Gold);	
		}
		
		if( m_TreasureList != null )
		{
			for( int i = 0 ; i < m_TreasureList.Count; i++ )
			{
				GameObject obj = (GameObject)Instantiate( Resources.Load( "Devil/Prefabs/BuildingCell/NotEnoughCell" ) ) ;
				iIndex += i;
				obj.name = "cell_" + iIndex;
				obj.transform.parent = grid.gameObject.transform;
				obj.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
				
				UILabel resLabel = obj.GetComponentInChildren<UILabel>();
				resLabel.text = m_TreasureList[i].Value.ToString();
				
				// The enum key's numeric value picks the icon file, icon_<value>, and is also
				// passed to the drop-place call below.
				int icon_index = System.Convert.ToInt32(m_TreasureList[i].Key);
				UITexture resTex = obj.GetComponentInChildren<UITexture>();
				Extern.ChangeUITextures( resTex, "Devil/Textures/ProductIcon/icon_" + icon_index  );

				iIndex++;
				
				ItemStruct treasure_data = Extern.m_Parse.GetTreasure( m_TreasureList[i].Key );
				m_RequireDia += treasure_data.Dia * m_TreasureList[i].Value;
				WorldManager.GetPtr().TreasureDropPlace(obj.GetComponentInChildren<UIButton>(), icon_index);
			}
		}
		if( m_ResList != null )
		{
			for( int i = 0; i < m_ResList.Count; i++ )
			{
				GameObject obj = (GameObject)Instantiate( Resources.Load( "Devil/Prefabs/BuildingCell/NotEnoughCell" ) ) ;
				obj.name = "cell_" + ( iIndex + i );
				obj.transform.parent = grid.gameObject.transform;
				obj.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
				
				UILabel resLabel = obj.GetComponentInChildren<UILabel>();
				resLabel.text = m_ResList[i].Value.ToString();
				
				int icon_index = System.Convert.ToInt32(m_ResList[i].Key);
				UITexture resTex = obj.GetComponentInChildren<UITexture>();
				Extern.ChangeUITextures( resTex, "Devil/Textures/ProductIcon/icon_" + icon_index );
				
				ItemStruct res_data = Extern.m_Parse.GetResource( m_ResList[i].Key );
				m_RequireDia += res_data.Dia * m_ResList[i].Value;				
				
				WorldManager.GetPtr().ResourceDropPlace(obj.GetComponentInChildren<UIButton>(), icon_index);
			}
		}
		if( m_ToolList != null )
		{
			for( int i = 0; i < m_ToolList.Count; i++ )
			{
				GameObject obj = (GameObject)Instantiate( Resources.Load( "Devil/Prefabs/BuildingCell/NotEnoughCell" ) ) ;
				obj.name = "cell_" + ( iIndex + i );
				obj.transform.parent = grid.gameObject.transform;
				obj.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
				
				UILabel resLabel = obj.GetComponentInChildren<UILabel>();
				resLabel.text = m_ToolList[i].Value.ToString();
				
				int icon_index = System.Convert.ToInt32(m_ToolList[i].Key);
				UITexture resTex = obj.GetComponentInChildren<UITexture>();
				Extern.ChangeUITextures( resTex, "Devil/Textures/ProductIcon/icon_" + icon_index );
				
				ItemStruct tool_data = Extern.m_Parse.GetTool( m_ToolList[i].Key );
				m_RequireDia += tool_data.Dia * m_ToolList[i].Value;				
				
				WorldManager.GetPtr().ToolDropPlace(obj.GetComponentInChildren<UIButton>(), icon_index);			
			}
		}
		
		// Reposition lays out the added cells. With disableDragIfFits set, the list only scrolls
		// when the cells overflow the panel.
		grid.Reposition();
		panel.Refresh();
		
		scroll.disableDragIfFits = true;
	}
}
