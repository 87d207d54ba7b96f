/*
 * Drives the orthographic town camera. On start it zooms in from an overview, then lets the player
 * drag to scroll, pinch to zoom, and tap a collider to glide the camera to it. Every frame Update
 * first runs the intro zoom, the glide and the zoom-limit easing, even while the pointer is over
 * UI. Only then does it read input. While a glide is active (m_ClickObj), scrolling and zooming
 * are skipped. The scroll limits widen as the camera zooms in. CheckRound and DoneScroll re-clamp
 * the position after any move or size change.
 */
using UnityEngine;


public class ScrollCameraManager : MonoBehaviour
{
	//--------------[define]
	const int DUMMY     =    0;
	/// <summary>
	/// Allowed orthographic size range for pinch zoom; values outside are eased back by
	/// CheckCameraZoomSize.
	/// </summary>
	const int MAX_ZOOM  =  540;
	const int MIN_ZOOM  =  180;
	/// <summary>
	/// Half-extents of the scroll area at orthographic size 360; GetLeft and the other bound
	/// methods widen or narrow them with zoom.
	/// </summary>
	const int CAM_WIDTH =  800;
	const int CAM_UP_HEIGHT   =  700;
	const int CAM_HEIGHT   =  580;
	
	/// <summary>
	/// Camera position captured when a drag starts; also reused as scratch by the clamp methods.
	/// </summary>
	Vector3 m_CameraPos = new Vector3(0, 0, 0);
	/// <summary>
	/// Zero means no drag is in progress; ScrollMap ignores movement until a press sets it.
	/// </summary>
	Vector3 m_StartPos = Vector3.zero;
	float m_NowZoomDist = 0.0f;
	/// <summary>
	/// 0 marks the first frame of a pinch, when there is no previous distance to compare.
	/// </summary>
	float m_OldZoomDist = 0.0f;	
	float m_ZoomSpeed = 20f;	
	bool m_ZoomMode = false;
	bool m_ClickObj = false;
	/// <summary>
	/// Glide state: step length per frame, frames done, target point and frame limit.
	/// </summary>
	float m_Speed;
	float m_SpeedCnt;
	Vector3 m_ObjPos;
	int m_MoveFrame;
	
	bool m_StartZoom = false;
	
	bool m_Emulator = false;

	/// <summary>
	/// One-shot callback run when a glide stops, then cleared.
	/// </summary>
	public static ScrollCameraFunc m_Func = null;
	
	//터치한 빌딩 오브젝트(마우스 누를때)
	GameObject m_ChoiceObj;
	
	//터치한 위치(마우스 누를때)
	Vector3 m_ClickPos;
	
	//터치한 위치(마우스 땔때)
	Vector3 m_ReleasePos;
	
	//--------------[member function]

	bool m_bMoveCamera;

	void Start()
	{
	}
	
	/// <summary>
	/// Shrinks the size by 2 each frame until 350. In the same frame CheckCameraZoomSize also takes
	/// 10 while the size is above 540, so from 800 it drops 12 per frame to 540, then 2 per frame
	/// to 350.
	/// </summary>
	void StartZoom()
	{
		if( m_StartZoom == true )
		{
			gameObject.camera.orthographicSize -= 2f;
			if( gameObject.camera.orthographicSize <= 350f )
			{
				m_StartZoom = false;
			}
		}
	}
	
	//[global function]
	public void InitScrollCamera()
	{
		m_Emulator = Network.EMULATOR;
		
		gameObject.camera.orthographicSize = 800f;
		
		this.transform.position = new Vector3(100, 400, -500);

		m_StartZoom = true;
	}

	void Update()
	{
		StartZoom(); 
		CheckClickMove();
		CheckCameraZoomSize();
		
		// Pointer is over UI, so world clicks, scrolls and zooms are ignored.
		if (UICamera.hoveredObject != null)
		{
			return;
		}		
		
		if( Input.GetMouseButtonDown( 0 ) )
		{
			if (Camera.main == null)
			{
				return;
			}
			CheckClickDown();
		}
		
		if( Input.GetMouseButtonUp( 0 ) )
		{
			if (Camera.main == null)
			{
				return;
			}
			CheckClickUp();
		}
		
		if( m_ClickObj == false )
		{
			// ScrollMap reads mouse input on both paths; on device only a single touch scrolls and
			// two touches zoom.
			if( m_Emulator == true )
			{
				ScrollMap();
			}
			else
			{
				if( Input.touchCount == 1 )
				{
					ScrollMap();
				}
				else
				if( Input.touchCount == 2 )
				{
					ZoomMap();
				}
			}
			
			// On release, end the pinch or drag and spring back inside the bounds.
			if( Input.GetMouseButtonUp( 0 ) )
			{
				if( m_ZoomMode == true )
				{
					DoneZoomMode();
				}
				else
				{
					DoneScroll();
				}
			}
		}
	}
	
	//--> 빌딩으로 이동
	void CheckClickMove()
	{
		if( m_ClickObj == false )
		{
			return;
		}
			
		Vector3 vPos = gameObject.transform.position;
		Vector2 p1 = new Vector2( vPos.x, vPos.y );
		Vector2 p2 = new Vector2( m_ObjPos.x, m_ObjPos.y );
		float gap_x = p2.x - p1.x;
		float gap_y = p2.y - p1.y;
		// Atan2(dx, dy) measures the angle from the y axis, so Sin gives the x step and Cos the y
		// step.
		double ang = System.Math.Atan2( gap_x, gap_y );

		// 두점 사이의 거리 
		float dist = Vector2.Distance( p2, p1 );
		
		// Moves m_Speed units per frame; it stops once within one step or after m_MoveFrame
		// frames. At a distance of 300 it does 20 steps of 15.
		if( dist >= m_Speed )
		{
			m_bMoveCamera = true;
			vPos.x += (float)(m_Speed * System.Math.Sin( ang ));
			vPos.y += (float)(m_Speed * System.Math.Cos( ang ));
			gameObject.transform.position = vPos;
			// Clamps each step so the glide never leaves the bounds; an out-of-bounds target is
			// then ended by the frame limit.
			CheckRound();
			if( ++m_SpeedCnt >= m_MoveFrame )
			{
				StopMove();
			}
		}
		else
		{
			StopMove();
		}
	}
	
	void StopMove()
	{
		m_bMoveCamera = false;
		m_ClickObj = false;
		
		if( m_Func != null )
		{
			m_Func();
			m_Func = null;
		}
	}

	void CheckClickDown()
	{
		// Presses during a glide do not start a new tap.
		if( m_bMoveCamera == true )
		{
			return;
		}
		
		RaycastHit hit;
		if( Physics.Raycast( gameObject.camera.ScreenPointToRay( Input.mousePosition ), out hit, 1000.0f ) == true )
		{
			m_ChoiceObj = hit.collider.gameObject;
			m_ClickPos = Input.mousePosition;
		}
	}
	
	void CheckClickUp()
	{
		Ray ray = gameObject.camera.ScreenPointToRay( Input.mousePosition );
		RaycastHit hit;
		if( Physics.Raycast( ray, out hit, 1000.0f ) == true )
		{
			// Counts as a tap only if the release hits the same collider within 10 screen pixels
			// of the press; a longer move is a drag.
			if( hit.collider.gameObject == m_ChoiceObj )
			{
				m_ReleasePos = Input.mousePosition;

				float cDist = Vector3.Distance( m_ClickPos, m_ReleasePos );
				if( cDist < 10 )
				{
					MoveCameraToBuildingPos( hit.collider.gameObject.transform.position );
				}
			}
		}
		
		m_ChoiceObj = null;
	}
	
	//해당 위치로 카메라 이동
	public void MoveCameraToBuildingPos( Vector3 target_pos )
	{
		Vector3 vPos = gameObject.transform.position;
		
		m_ObjPos = target_pos;
		// Aims 100 units above the object.
		m_ObjPos.y += 100f;
		Vector2 p1 = new Vector2( vPos.x, vPos.y );
		Vector2 p2 = new Vector2( m_ObjPos.x, m_ObjPos.y );
		
		m_SpeedCnt = 0;

        m_ClickObj = true;
		
		m_Speed = 15f;

		// 두점 사이의 거리 
		float dist = Vector2.Distance( p2, p1 );
		// Frame budget for the glide at 15 units per frame, truncated: a distance of 310 gives 20
		// frames.
		m_MoveFrame = (int)(dist / 15f);
	}
	
	//-->  맵 스크롤
	void ScrollMap()
	{
		if( m_ZoomMode == true )
		{
			return;
		}

		if( Input.GetMouseButtonDown(0) )
		{
			m_StartPos = Input.mousePosition;
			m_CameraPos = gameObject.transform.position;
		}
		
		// No drag has started, e.g. the press landed on UI or the last drag already ended.
		if( m_StartPos.x == 0 && m_StartPos.y == 0 )
		{
	        return;
		}
		
		if( Input.GetMouseButton(0) )
		{
			Vector3 currPos = Input.mousePosition;
			
			//화면 이동 보정	
			float xGap = m_CameraPos.x - ( currPos.x - m_StartPos.x );
			float yGap = m_CameraPos.y - ( currPos.y - m_StartPos.y );

			//좌측 보정
			if( xGap < GetLeft() )
			{
				xGap = GetLeft();
			}
			
			//우측 보정
			if( xGap > GetRight() )
			{
				xGap = GetRight();
			}
			
			//위쪽 보정
			if( yGap > GetUp() )
			{
				yGap = GetUp();
			}
			
			//밑쪽 보정
			if( yGap < GetDown() )
			{
				yGap = GetDown();
			}
			
			this.transform.position = new Vector3( xGap, yGap, m_CameraPos.z );
		}
	}
	
	void DoneScroll()
	{
		m_CameraPos = this.transform.position;
		if( m_CameraPos.x < GetLeft() )
		{
			m_CameraPos.x = GetLeft();
		}
		
		if( m_CameraPos.x > GetRight() )
		{
			m_CameraPos.x = GetRight();
		}
		
		if( m_CameraPos.y > GetUp() )
		{
			m_CameraPos.y = GetUp();
		}
		
		if( m_CameraPos.y < GetDown() )
		{
			m_CameraPos.y = GetDown();
		}
		
		// Springs to the clamped position over 0.3 s and resets m_StartPos so the drag ends.
		iTween.MoveTo( gameObject, iTween.Hash( "x", m_CameraPos.x, "y", m_CameraPos.y, "time", 0.3f, "easetype", "spring" ) );
		m_StartPos = Vector3.zero;
	}
	
	void CheckRound()
	{
		m_CameraPos = this.transform.position;
		if( m_CameraPos.x < GetLeft() )
		{
			m_CameraPos.x = GetLeft();
		}
		
		if( m_CameraPos.x > GetRight() )
		{
			m_CameraPos.x = GetRight();
		}
		
		if( m_CameraPos.y > GetUp() )
		{
			m_CameraPos.y = GetUp();
		}
		
		if( m_CameraPos.y < GetDown() )
		{
			m_CameraPos.y = GetDown();
		}

		this.transform.position = m_CameraPos;
	}

	//--> 화면 확대
	void ZoomMap()
	{
		m_ZoomMode = true;
		m_NowZoomDist = Vector2.Distance( Input.touches[0].position, Input.touches[1].position );
		if( m_OldZoomDist != 0 )
		{
			if( ( m_OldZoomDist - m_NowZoomDist ) != 0 )
			{
  				// Spreading the fingers shrinks the size (zooms in). Growing the distance by 10
  				// pixels at 60 fps lowers the size by about 3.3.
  				gameObject.camera.orthographicSize += ( m_OldZoomDist - m_NowZoomDist) * m_ZoomSpeed * Time.deltaTime;
				
				if( gameObject.camera.orthographicSize > MAX_ZOOM )
				{
  					gameObject.camera.orthographicSize = MAX_ZOOM;
				}
				
				if( gameObject.camera.orthographicSize < MIN_ZOOM )
				{
 					gameObject.camera.orthographicSize = MIN_ZOOM;
				}

				// The bounds depend on size, so the position is re-clamped after each change.
				CheckRound();
			}
		}
		
		m_OldZoomDist = m_NowZoomDist;
	}
	
	void DoneZoomMode()
	{
		m_ZoomMode = false;
        // Reset so the next pinch begins without a jump from a stale distance.
        m_OldZoomDist = 0;
		DoneScroll();
	}
	
	void CheckCameraZoomSize()
	{
		// Eases an out-of-range size back by 10 per frame instead of snapping it.
		if( gameObject.camera.orthographicSize > MAX_ZOOM )
		{
			gameObject.camera.orthographicSize -= 10;
			if( gameObject.camera.orthographicSize < MAX_ZOOM )
			{
				gameObject.camera.orthographicSize = MAX_ZOOM;
			}
		}
		
		if( gameObject.camera.orthographicSize < MIN_ZOOM )
		{
			gameObject.camera.orthographicSize += 10;
			if( gameObject.camera.orthographicSize > MIN_ZOOM )
			{
				gameObject.camera.orthographicSize = MIN_ZOOM;
			}
		}
	}
	
	float GetLeft( )
	{
		float cam_size = gameObject.camera.orthographicSize;
		// Extra half-width in 16:9 proportion to the size change from 360. Size 180 gives ±1120,
		// size 540 gives ±480.
		float max_size = (360f-cam_size) * (16f/9f);
		return -(CAM_WIDTH+max_size);
	}
	
	float GetRight()
	{
		float cam_size = gameObject.camera.orthographicSize;
		float max_size = (360f-cam_size) * (16f/9f);
		return (CAM_WIDTH+max_size);
	}
	
	float GetUp()
	{
		float cam_size = gameObject.camera.orthographicSize;
		// Vertical bounds grow one-to-one as the size drops below 360. At size 180 the range is
		// -760 to 880.
		float max_size = (360f-cam_size);
		return (CAM_UP_HEIGHT+max_size);
	}
	
	float GetDown()
	{
		float cam_size = gameObject.camera.orthographicSize;
		float max_size = (360f-cam_size);
		return -(CAM_HEIGHT+max_size);
	}
}
