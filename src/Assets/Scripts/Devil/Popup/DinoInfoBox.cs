/*
 * Shows a detail popup for the dinosaur chosen in an AskHuntingBox: its name, working time, reward
 * resource with owned count, treasure drops, and a scroll list of required tools with owned versus
 * needed amounts. InitDinoInfoBox builds the popup under the UI root and fills it from the hunting
 * box's dinosaur data. Closing restores the parent panel's alpha and removes the alpha background.
 * After the disappear step, the hunting box is asked to show its dinosaur again.
 */
using System.Collections.Generic;
using UnityEngine;

public class DinoInfoBox : MonoBehaviour
{
	AskHuntingBox m_AskHuntingBox;
	GameObject		m_BoxObj;
	GameObject		m_BoxBgObj;
	GameObject		m_Alpha;
	
	UIPanel			m_ParentPanel;    
	UITexture[]		m_RewardTexture;
	
	public						DinoInfoBox()
	{
	}

	void 						Start()
	{
	}
	
	void 						Update()
	{
	}
	
	public void InitDinoInfoBox( UIPanel panel, AskHuntingBox huntingBox )
	{
		m_ParentPanel = panel;
		m_AskHuntingBox = huntingBox;

		GameObject uiroot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate( Resources.Load( "Devil/Prefabs/BuildingPopup/DinoInfoBox" ) ) as GameObject;
		m_BoxObj.transform.parent = uiroot.transform;		
		m_BoxObj.transform.localScale = new Vector3( 1,1,1 );
		
		m_BoxBgObj = GameObject.Find("DinoInfoBoxBg");
		m_Alpha = GameObject.Find("AlphaBg");
		Extern.AppearBox( m_BoxBgObj );
		
		UIButton button = m_BoxObj.GetComponentInChildren<UIButton>();		
		EventDelegate onClick = new EventDelegate(CloseDinoInfoBox);
		EventDelegate.Add( button.onClick, onClick );
		
		LocalizationImg();
		SetInfo();
		CreateScroll();
		
		Extern.AddPopupList( m_BoxObj );
	}

	void LocalizationImg()
	{
		// The InfoBg object is looked up in the whole scene rather than under m_BoxObj.
		GameObject infobg = GameObject.Find("InfoBg");
		UISprite[] sprites = infobg.GetComponentsInChildren<UISprite>();
		foreach( UISprite sprite in sprites ) 
		{
			if( sprite.name.Equals("Info_Text_0") ) {
				sprite.spriteName = "material_" + Extern.GetLanguage();
			}
			
			if( sprite.name.Equals("Info_Text_1") ) {
				sprite.spriteName = "workinghours_" + Extern.GetLanguage();
			}
			
			if( sprite.name.Equals("Info_Text_2") ) {
				sprite.spriteName = "reward_" + Extern.GetLanguage();
			}
			
			if( sprite.name.Equals("Info_Text_3") ) {
				sprite.spriteName = "randomreward_" + Extern.GetLanguage();
			}
		}
	}
	
	void						CloseDinoInfoBox()
	{
		// Advances the tutorial only while a tutorial manager exists and the chief is level 1.
		if( WorldManager.GetPtr().m_TutorialManager && WorldManager.GetPtr().m_Chief.m_Lv.INT == 1 )
			WorldManager.GetPtr().m_TutorialManager.NextPage();	
		
		m_ParentPanel.alpha = 1.0f;    
		Destroy(m_Alpha);
		if( m_BoxBgObj ) {
			// DeleteDinoInfoBox is named by a string here, so the literal and the method name must
			// stay in sync.
			Extern.DisAppearBox( m_BoxBgObj, this.gameObject, "DeleteDinoInfoBox");
		}
	}

	void						DeleteDinoInfoBox()
	{
		Extern.RemovePopupList( m_BoxObj );
		Extern.DestroyExplainBox();
		m_AskHuntingBox.ShowDino();      
		Destroy(m_BoxObj);		
		Destroy(this.gameObject);
	}	
	
	void						SetInfo()
	{
		m_RewardTexture = new UITexture[2];		
		UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();	
		// Computed up front; the time adjustment is applied only when the WorkingTime label is
		// found.
		int MakingTime = WorldManager.GetPtr().GetMakeTime( m_AskHuntingBox.m_Dinosaur.m_ID,
			ITEM_TYPE.RESOURCE, m_AskHuntingBox.m_Dinosaur.m_WorkTime);                

		foreach( UILabel label in labels ) {
			if( label.name.Equals("WorkingTime") ) {
				MakingTime = Extern.GetAdjustTime( MakingTime );	
				label.text = Extern.GetStringTime( MakingTime );
			}
			
			if( label.name.Equals("DinoName") ) {
				label.text = m_AskHuntingBox.m_Dinosaur.m_szName;
			}
			
			if( label.name.Equals("GetCnt") ) {
				// Each pair overwrites the label, so with several rewards the last pair enumerated
				// is the one shown.
				foreach( KeyValuePair<ResourceItems, int> pair in m_AskHuntingBox.m_Dinosaur.m_Reward ) {
					label.text = BuffManager.GetPtr().BuffBonusCount( BuildingNames.SMITHY, pair.Value );
				}
			}
			
			if( label.name.Equals("HaveCnt") ) {
				// Same overwrite pattern: the owned count of the last reward pair ends up in the
				// label.
				foreach( KeyValuePair<ResourceItems, int> pair in m_AskHuntingBox.m_Dinosaur.m_Reward ) {
					int count = WorldManager.GetPtr().m_Chief.GetResourceItemCount( pair.Key );
					label.text = "x" + count;
				}
			}			
		}
		
		UITexture[] textures = m_BoxObj.GetComponentsInChildren<UITexture>();
		foreach( UITexture img in textures ) {
			if( img.name.Equals("Drop_Reward_0") ) {
				m_RewardTexture[0] = img;
			}
			
			if( img.name.Equals("Drop_Reward_1") ) {
				m_RewardTexture[1] = img;
			}

			if( img.name.Equals("Drop_Item") ) {
				foreach( KeyValuePair<ResourceItems, int> pair in m_AskHuntingBox.m_Dinosaur.m_Reward ) {
					Extern.ChangeUITextures( img, "Devil/Textures/ProductIcon/" +
						"icon_" + (int)pair.Key, 0.8f);
				}						
			}
			
			if( img.name.Equals("DinoIcon") ) {				
				Extern.ChangeUITextures( img, "Devil/Textures/ProductIcon/" +
										"icon_" + m_AskHuntingBox.m_Dinosaur.m_ID, 1.2f );
			}
		}
		
		// Treasure icons go into the reward slots by index: slot 0 for the first treasure and slot
		// 1 for the second.
		for( int i = 0; i < m_AskHuntingBox.m_Dinosaur.m_Treasure.Count; i++ ) {
			Extern.ChangeUITextures( m_RewardTexture[i], "Devil/Textures/ProductIcon/" +
				"icon_" + (int)m_AskHuntingBox.m_Dinosaur.m_Treasure[i], 0.8f );
		}		
	}
	
	void						CreateScroll()
	{
		UIScrollView scroll = m_BoxObj.GetComponentInChildren<UIScrollView>();
		UIGrid grid = m_BoxObj.GetComponentInChildren<UIGrid>();
		UIPanel panel = m_BoxObj.GetComponentInChildren<UIPanel>();
		
		for( int i=0; i<m_AskHuntingBox.m_Dinosaur.m_Tool.Count; i++ ) {
			GameObject obj = null;
			int item_id = (int)m_AskHuntingBox.m_Dinosaur.m_Tool[i].Key;
			int cnt = WorldManager.GetPtr().m_Chief.GetToolItemCount( m_AskHuntingBox.m_Dinosaur.m_Tool[i].Key );
			// When CheckInven returns false, the owned count is wrapped in [FF0000]...[-], the
			// NGUI color markup for red; for example, 1/3 shows the 1 in red.
			if( m_AskHuntingBox.m_Dinosaur.CheckInven( item_id ) ) {
				string text = cnt + "/" + m_AskHuntingBox.m_Dinosaur.m_Tool[i].Value;
				obj = Extern.SetScrollCell( i, text, grid, 
					"icon_" + item_id, true, 0.8f, 0.8f );
			}
			else {
				string text = "[FF0000]"+ cnt + "/[-]" + m_AskHuntingBox.m_Dinosaur.m_Tool[i].Value;
				obj = Extern.SetScrollCell( i, text, grid,
					"icon_" + item_id, false, 0.8f, 0.8f );
			}
			
			WorldManager.GetPtr().ToolDropPlace( obj.GetComponentInChildren<UIButton>(), item_id );
		}

		grid.Reposition();
		panel.Refresh();  		
		// Dragging is turned off when all the tool cells fit in the view.
		scroll.disableDragIfFits = true;
	}
}
