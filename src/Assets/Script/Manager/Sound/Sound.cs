/*
 * Plays sound effects and background music by instantiating prefabs loaded from Resources under
 * "Devil/Sound/". Play spawns a holder GameObject with its own Sound component, and that component
 * instantiates the prefab. Update later destroys both once the clip stops, sparing the current
 * BGM. The current BGM's object name is kept in Extern.m_CurBgmObj so the static Bgm methods can
 * find it by name.
 */
using UnityEngine;

public class Sound : MonoBehaviour
{
	public enum SND
	{
		AXHIT = 0
		, AXMISS
		, AXPULL
		, AXTHROW
		, CABINBD
		, CARTBD
		, COINBUTTON
		, COUNTGOOD
		, COUNTMISS
		, CUSTOMER
		, DELETE
		, DELIVERYBOARDBD
		, DINO
		, DONE
		, FARMBD
		, GAMEBD
		, GAMEFAIL
		, GAMEWIN
		, GET
		, HUNTINGDINO
		, LEVELUP
		, MANADD
		, MANTOUCH
		, MARTCASHBD
		, MARTHALLBD
		, MINEBD
		, MINEHIT
		, MINEMISS
		, MINIGAME
		, PORTBD
		, QUESTFINISH
		, READY
		, REPAIRBD
		, RESEACHBD
		, SALE
		, SEARCHBD
		, SHIPPORT
		, TIMEWARING
		, TOOLBD
		, TOWN
		, TUTO
		, WAREHOUSEBD
		, WOODBD
		, GIFTOPEN
		, PETHEART
		, PETTIME
		, UFO
		, WOODHIT
	};

	
	/// <summary>
	/// Indexed by SND's numeric value, so each entry must stay at the same position as its enum
	/// member.
	/// </summary>
	static string[] SND_FILE = 
	{
		  "axhit"
		, "axmiss"
		, "axpull"
		, "axthrow"
		, "cabinbd"
		, "cartbd"
		, "coinbutton"
		, "countgood"
		, "countmiss"
		, "customer"
		, "delete"
		, "deliveryboardbd"
		, "dino"
		, "done"
		, "farmbd"
		, "gamebd"
		, "gamefail"
		, "gamewin"
		, "get"
		, "huntingdino"
		, "levelup"
		, "manadd"
		, "mantouch"
		, "martcashbd"
		, "marthallbd"
		, "minebd"
		, "minehit"
		, "minemiss"
		, "minigame"
		, "portbd"
		, "questfinish"
		, "ready"
		, "repairbd"
		, "reseachbd"
		, "sale"
		, "searchbd"
		, "shipport"
		, "timewaring"
		, "toolbd"
		, "town"
		, "tuto"
		, "warehousebd"
		, "woodbd"
		, "giftopen"
		, "petheart"
		, "pettime"
		, "ufo"
		, "woodhit"
	};
	
	//-------[member variable]
	GameObject m_Obj;
	
	//-------[member function]
	void Start()
	{
		
	}
	
	public void PlayOn( int idx )
	{
		// When no prefab is found, m_Obj stays null and Update returns early every frame.
		GameObject obj = (GameObject)(Resources.Load( "Devil/Sound/" + SND_FILE[idx] ));
		if( obj != null )
		{
			m_Obj = Instantiate( obj ) as GameObject;
			// The "_SND" suffix matches the name stored in Extern.m_CurBgmObj, which lets Update
			// and the static BGM helpers recognise it.
			m_Obj.name = SND_FILE[idx] + "_SND";
		}
	}
	
	public static bool BgmOn()
	{
		GameObject obj = GameObject.Find( Extern.m_CurBgmObj );
		if( obj != null )
		{
			AudioSource ad_src = obj.GetComponent<AudioSource>();
			if( ad_src != null )
			{
				ad_src.Play();
				return true;
			}
		}
		
		return false;
	}
	
	public static void BgmPause()
	{
		GameObject obj = GameObject.Find( Extern.m_CurBgmObj );
		if( obj != null )
		{
			AudioSource ad_src = obj.GetComponent<AudioSource>();
			if( ad_src != null )
			{
				ad_src.Pause();
			}
		}
	}
	
	public static void BgmStop()
	{
		GameObject obj = GameObject.Find( Extern.m_CurBgmObj );
		if( obj != null )
		{
			AudioSource ad_src = obj.GetComponent<AudioSource>();
			if( ad_src != null )
			{
				ad_src.Stop();
			}
		}
	}
	
	public static void RemoveBgm()
	{
		GameObject obj = GameObject.Find( Extern.m_CurBgmObj );
		if( obj != null )
		{
			Destroy( obj );
		}
	}
	
	void Update()
	{
		if (m_Obj == null)
			return;
		
		// The current BGM is never auto-destroyed here, so a paused track survives even though it
		// is not playing.
		if( Extern.m_CurBgmObj.Equals( m_Obj.name ) == true )
		{
			return;
		}

		AudioSource ad_src = m_Obj.GetComponent<AudioSource>();
		if (ad_src == null)
			return;

		// A finished effect removes its instance and the holder object.
		if( ad_src.isPlaying == false )
		{
			Destroy( m_Obj );
			Destroy( gameObject );
		}
	}
	
	public static void Play( SND idx )
	{
		if( CheckPlayBgm( idx ) == false )
		{
			return;
		}
		
		GameObject snd_obj = new GameObject( "Sound" );
		Sound inc_snd = (Sound)snd_obj.AddComponent( "Sound" );
		inc_snd.PlayOn( (int)idx );
	}

	static bool CheckPlayBgm( SND idx )
	{
		// MINIGAME, TUTO and TOWN are music tracks governed by the music setting; everything else
		// follows the sound setting.
		if( idx == SND.MINIGAME || idx == SND.TUTO || idx == SND.TOWN )
		{
			// Recorded even when music is off, so the BGM helpers target this track; with nothing
			// spawned, BgmOn then returns false.
			Extern.m_CurBgmObj = SND_FILE[(int)idx] + "_SND";
			if( Extern.m_Config.m_Music == 0 )
			{
				return false;
			}
		}
		else
		{
			if( Extern.m_Config.m_Sound == 0 )
			{
				return false;
			}
		}
		
		return true;
	}
}
