/*
 * Shows a popup describing a production recipe's rewards. InitMiniGameInfoBox loads the recipe by
 * product id, instantiates the prefab under the UI root, animates it in, fills its sprites, labels
 * and textures, and registers it as an open popup. The close button runs CloseMiniGameInfoBox,
 * which starts the exit animation. DeleteMiniGameInfoBox then unregisters the popup and destroys
 * both the prefab instance and this controller's own object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

public class MiniGameInfoBox : MonoBehaviour
{
	GameObject m_BoxObj ;
	GameObject m_BoxBgObj ;
	GameObject m_Alpha ;
	
	UIPanel m_ParentPanel = null ;

	/// <summary>
	/// Two slots, filled by SetInfo from the children named Drop_Reward_0 and Drop_Reward_1, that
	/// then receive the recipe's treasure icons.
	/// </summary>
	UITexture[]	m_RewardTexture;
	ResourceRecipe m_Recipe;

	void Start()
	{
	}

	void Update()
	{
	}

	public void InitMiniGameInfoBox(UIPanel panel, int product_id )
	{
		m_ParentPanel = panel;
		m_Recipe = Extern.m_Parse.GetProduction((ProductionList)product_id);
		
		GameObject root = GameObject.Find( "UI Root" ) ;
		m_BoxObj = (GameObject)Instantiate( Resources.Load("Devil/Prefabs/BuildingPopup/MiniGameInfoBox") ) ;
		m_BoxObj.transform.parent = root.transform ;
		m_BoxObj.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f ) ;
		
		// These scene-wide lookups find objects inside the prefab just instantiated, so they must
		// run after Instantiate.
		m_BoxBgObj = GameObject.Find("MiniGameInfoBoxBg");
		m_Alpha = GameObject.Find("AlphaBg");
		
		Extern.AppearBox( m_BoxBgObj );
		
		LocalizationImg();
		
		UIButton btn = m_BoxObj.GetComponentInChildren<UIButton>();
		EventDelegate click = new EventDelegate(CloseMiniGameInfoBox);
		EventDelegate.Add(btn.onClick, click);
		
		SetInfo();
		
		Extern.AddPopupList(m_BoxObj);
	}

	void LocalizationImg()
	{
		GameObject info_bg = GameObject.Find("InfoBg");
		UISprite[] sprites = info_bg.GetComponentsInChildren<UISprite>();
		foreach( UISprite sprite in sprites )
		{
			if( sprite.name.Equals("Info_Text_0") )
			{
				sprite.spriteName = "reward_"+Extern.GetLanguage();
			}
			if( sprite.name.Equals("Info_Text_1") )
			{
				sprite.spriteName = "randomreward_"+Extern.GetLanguage();
			}
		}
	}

	/// <summary>
	/// Puts the parent panel back to full opacity and removes the AlphaBg object before the exit
	/// animation. The string names DeleteMiniGameInfoBox, the teardown handed to the animation with
	/// this object.
	/// </summary>
	void CloseMiniGameInfoBox()
	{
		m_ParentPanel.alpha = 1.0f;
		Destroy(m_Alpha);
		if( m_BoxBgObj )
		{
			Extern.DisAppearBox( m_BoxBgObj, gameObject, "DeleteMiniGameInfoBox" );
		}
	}
	
	void DeleteMiniGameInfoBox()
	{
		Extern.RemovePopupList(m_BoxObj);
		Extern.DestroyExplainBox();
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}
	
	void SetInfo()
	{
		m_RewardTexture = new UITexture[2];
		
		UILabel[] labels = m_BoxObj.GetComponentsInChildren<UILabel>();
		foreach( UILabel label in labels )
		{
			if( label.name.Equals("ResourceName") )
			{
				label.text = m_Recipe.Name;
			}	
		}
		
		UITexture[] textures = m_BoxObj.GetComponentsInChildren<UITexture>();
		foreach( UITexture tex in textures )
		{
			if( tex.name.Equals("Drop_Reward_0")  )
			{
				m_RewardTexture[0] = tex;
			}
			if( tex.name.Equals("Drop_Reward_1") )
			{
				m_RewardTexture[1] = tex;
			}

			if( tex.name.Equals("Drop_Item") )
			{
				// Each reward writes to the same texture and clears its label, so with several
				// entries the last one enumerated is the one shown.
				foreach( KeyValuePair< ResourceItems, int > reward in m_Recipe.Reward )
				{
					Extern.ChangeUITextures( tex, "Devil/Textures/ProductIcon/icon_" + ( (int)reward.Key ), 0.7f );
					UILabel label = tex.GetComponentInChildren<UILabel>();
					label.text = string.Empty;
				}
			}
			if( tex.name.Equals( "Icon") )
			{
				Extern.ChangeUITextures( tex, "Devil/Textures/ProductIcon/icon_" + m_Recipe.ID, 1.0f );
			}

		}
		
		// Treasure keys go into slot 0 and then slot 1, in the order the dictionary yields them.
		List<TreasureItems> ItemKeys= m_Recipe.Treasure.Keys.ToList();
		for( int index = 0; index < ItemKeys.Count; index++ )
		{
			Extern.ChangeUITextures( m_RewardTexture[index], "Devil/Textures/ProductIcon/icon_" + ( (int)ItemKeys[index] ), 0.7f );		
		}
		
		
	}
}
