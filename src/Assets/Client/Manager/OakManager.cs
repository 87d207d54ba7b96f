/*
 * Spawns one clickable oak box at one of twelve preset map positions after a random delay, and
 * turns a click on it into a CHIEF_OAK server request. InitOakControl schedules CreateOakBox, and
 * Update watches presses and releases on the box. ClickOak destroys the box and sends the request.
 * A success reply schedules the next box and spawns an OakEffect from the reply's output. While
 * m_Obj is still set, CreateOakBox returns without spawning.
 */
using UnityEngine;

public class OakManager : MonoBehaviour 
{
	GameObject m_Obj;
	SmoothMoves.BoneAnimation m_OrcBone;
	GameObject m_ClickOak;

	/// <summary>
	/// Indices 0 to 6 play the "field" animation and 7 to 11 the "sea" one. CreateOakBox's
	/// Random.Range(0,12) relies on exactly twelve entries here.
	/// </summary>
	public Vector2[] m_OakPos = { new Vector2(-20,663),new Vector2(690,462),new Vector2(-700,252),new Vector2(-1316, -176), new Vector2(-660,-298), new Vector2(15,-149)
								, new Vector2(1061,-379), new Vector2(-1147,-645), new Vector2(-415,-471), new Vector2(177,-689) , new Vector2(604,-553) , new Vector2(1277,-579) };

	private static OakManager m_Ptr = null;
	/// <summary>
	/// Returns the cached instance, or else the one found in the scene, or else a new GameObject
	/// carrying this component.
	/// </summary>
	public static OakManager GetPtr()
	{
		if( m_Ptr == null )
		{
			m_Ptr = FindObjectOfType( typeof(OakManager) ) as OakManager;
		}
		
		if( m_Ptr == null )
		{
			m_Ptr = new GameObject("OrcManager").AddComponent( typeof (OakManager) ) as OakManager;
		}
		
		return m_Ptr;
	}

	void Start() 
	{
	
	}
	
	void Update() 
	{	
		// Presses over a UI element are ignored, so tapping a widget never opens the box
		// underneath it.
		if( UICamera.hoveredObject != null )
			return;
		
		if( (m_Obj != null) )
		{
			if( Input.GetMouseButtonDown(0) && Camera.main != null  )
			{
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit hitInfo;
				if( Physics.Raycast(ray, out hitInfo, 1000) )
				{
					if( hitInfo.collider.gameObject == m_Obj )
					{
						m_ClickOak = hitInfo.collider.gameObject;
					}
				}
			}
			
			// A click counts only when both the press and the release raycast onto the same box.
			// m_ClickOak is cleared on every release, so a press elsewhere followed by a release
			// on the box does nothing.
			if( Input.GetMouseButtonUp(0) )
			{
				if( Camera.main != null)
				{
					Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
					RaycastHit hitInfo;
					if( Physics.Raycast(ray, out hitInfo, 1000) )
					{
						if( hitInfo.collider.gameObject == m_ClickOak )
						{
							ClickOak();
						}
					}
				}
				m_ClickOak = null;
			}
		}
	}

	public void InitOakControl()
	{
		// Integer Random.Range excludes its max, so the delay is 10 to 14 minutes; for example, 12
		// invokes CreateOakBox after 720 seconds.
		int minute =  Random.Range(10,15);
		Invoke( "CreateOakBox" , minute*60 );
	}

	public void CreateOakBox()
	{
		if( m_Obj )
			return;

		int pos = Random.Range(0,12);
		m_Obj = (GameObject)Instantiate( Resources.Load("Devil/Prefabs/Event/Oak") );
		m_Obj.transform.position = new Vector3(m_OakPos[pos].x,m_OakPos[pos].y,-10);
		m_OrcBone = m_Obj.GetComponent<SmoothMoves.BoneAnimation>();
		if( pos <= 6 )
		{
			m_OrcBone.Play("field");
		}
		else
		{
			m_OrcBone.Play("sea");
		}
	}

	void DeleteOakBox()
	{
		Destroy( m_Obj );
	}

	void ClickOak()
	{
		DeleteOakBox();
		SendChiefOakPacket();
	}

	void CreateOakEffect( SimpleJSON.JSONNode data)
	{
		GameObject orc = new GameObject("OrcEffect");
		OakEffect effect = orc.AddComponent( typeof (OakEffect) ) as OakEffect;
		effect.InitOrcEffect( data );
	}

	void SendChiefOakPacket()
	{
		Request req = (new GameObject("Request")).AddComponent("Request") as Request;
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonAsk(Network.CMD.CHIEF_OAK, false );
		req.RecvFun = new DeleFunc(RecvChiefOakPacket);
	}
	
	void RecvChiefOakPacket(Request req)
    {
        SimpleJSON.JSONNode resData = req.GetRecvBuf();
		int result = resData["result"].AsInt;
        switch (result)
        {
			// A success restarts the spawn timer, builds the effect from "output" and reports one
			// oak opening to achievement and main quest tracking.
			case 0:
            {
				InitOakControl();
				CreateOakEffect( resData["output"] );
				AchieveManager.GetPtr().CheckAchievement( ACHIEVE_TYPE.OPEN_OAK , 1 );
				QuestManager.GetPtr().CheckMainQuest( MAIN_QUEST_TYPE.OPEN_OAK , 11005 , 1 );
				break;
			}
			default:
			{
				// Any nonzero result goes to the network error handler, and this path starts no
				// new spawn timer.
				Network.GetPtr().NetError(result);
				break;
			}
        }
    }
}
