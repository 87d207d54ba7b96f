/*
 * A hunting-game animal that plays random idle animations, loses one health point per weapon hit,
 * shrinks and runs to a free spot when hurt, and destroys itself after its death animation. Init
 * must run first: it binds the energy sprites, collider and bone animation, places the animal and
 * sets its health from its kind. Update drives the idle timer until death. OnTriggerEnter2D
 * applies the damage and reports each hit to HuntingGameManager. StartMove tweens the animal with
 * iTween, whose completion calls StopMove to resume idling.
 */
using UnityEngine;
using System.Collections;

public class HuntingAnimal : MonoBehaviour 
{
	private const int	MAX_ENERGY			= 5;

	/// <summary>
	/// Indexed by kind minus DINO_MANMAN_SAWOORUSEU, so only ten kinds starting at that value are
	/// valid. No entry exceeds MAX_ENERGY.
	/// </summary>
	private int[] HUNTING_ANIMAL_HEALTH		= new int[]{2,2,3,3,4,4,5,5,5,5};

	private enum DINO_ACTION
	{
		Stop = 0,
		Wait_1,
		Wait_2,
		Fight,
		Run,
		Die,
	}

	private int 					m_Kind;
	private int						m_CurHealth;
	private int						m_MaxHealth;

	private SmoothMoves.BoneAnimation m_baDino;			//dino애니메이션
	private DINO_ACTION				m_DinoAction;
	private float					m_ActionTime;
	private CircleCollider2D		m_Collider2D;
	/// <summary>
	/// Slot k holds the child sprite named "energy_k", so suffixes must be 0 to 4.
	/// </summary>
	private exSprite[]				m_EnergyBar		= new exSprite[MAX_ENERGY];

	public bool						m_IsDead;
	private bool					m_IsMove;

	void Update()
	{
		if(m_IsDead == true)
			return;

		UpdateDinoAction();
	}

	
	void Release()
	{
		iTween.Stop(this.gameObject);
		Destroy(this.gameObject);
	}

	public void Init(int Kind, int AddIndex)
	{
		m_Kind			= Kind;
		m_IsDead		= false;
		m_IsMove		= false;

		//배경카메라 찾기
		Camera bgCamera     	= GameObject.Find("Bg Camera").GetComponent<Camera>();

		//나머지 변수설정
		exSprite[] SpriteList = this.gameObject.GetComponentsInChildren<exSprite>();
		foreach(exSprite sprite in SpriteList)
		{
			if(sprite.name.Contains("energy_"))
			{
				// "energy_3" gives k = 3. A non-numeric suffix makes Convert throw.
				int k = System.Convert.ToInt32(sprite.name.Replace("energy_", string.Empty));
				m_EnergyBar[k] = sprite;
				m_EnergyBar[k].renderCamera = bgCamera;
			}
		}

		m_Collider2D	= this.gameObject.GetComponentInChildren<CircleCollider2D>();
		m_baDino 		= this.gameObject.GetComponentInChildren<SmoothMoves.BoneAnimation>();

		RandomDinoAction();

		float x 		= GetRandomPos(AddIndex);
		Vector3 LocalPos 	= this.gameObject.transform.position;
		LocalPos.x			= x;
		LocalPos.y			= HuntingGameManager.GetPtr().m_HuntingAnimalPosY;
		this.gameObject.transform.position = LocalPos;

		//hp설정
		m_MaxHealth		= HUNTING_ANIMAL_HEALTH[m_Kind - (int)ProductionList.DINO_MANMAN_SAWOORUSEU];
		m_CurHealth		= m_MaxHealth;

		for(int i = 0; i < MAX_ENERGY; ++i)
		{
			if(i < m_MaxHealth)
				m_EnergyBar[i].enabled		= true;
			else
				m_EnergyBar[i].enabled		= false;
		}

		//체력 바 위치설정
		Vector3 EnergyPos = m_EnergyBar[0].transform.parent.localPosition;
		// Shifts the bar holder right by half the width of the hidden bars. For max health 3 and
		// bar width w, the shift is (5 - 3) * w / 2 = w.
		EnergyPos.x += (MAX_ENERGY - m_MaxHealth) * m_EnergyBar[0].width / 2f;
		m_EnergyBar[0].transform.parent.localPosition = EnergyPos;
	}

	private void SetDinoAction(DINO_ACTION action)
	{
		m_DinoAction = action;
		m_ActionTime = 0f;

		switch(m_DinoAction)
		{
		case DINO_ACTION.Stop:
			m_baDino.Stop();
			break;
		case DINO_ACTION.Wait_1:
			m_baDino.Play("wait_1");
			break;
		case DINO_ACTION.Wait_2:
			m_baDino.Play("wait_2");
			break;
		case DINO_ACTION.Fight:
			m_baDino.Play("fight");
			break;
		case DINO_ACTION.Run:
			m_baDino.Play("run");
			break;
		case DINO_ACTION.Die:
			m_baDino.Play("die");
			break;
		}
	}

	private void UpdateDinoAction()
	{
		// The timer pauses while running or dying. Running ends only through StopMove.
		if(m_DinoAction == DINO_ACTION.Run ||
		   m_DinoAction == DINO_ACTION.Die)
			return;
		
		m_ActionTime += Time.deltaTime;

		if(m_ActionTime >= 5.0f)
		{
			RandomDinoAction();
		}
	}

	private void RandomDinoAction()
	{
		// The int overload excludes the upper bound, so this picks Wait_1, Wait_2 or Fight, never
		// Stop, Run or Die.
		int kind = Random.Range(1,4);

		SetDinoAction((DINO_ACTION)kind);

		// The facing comes from the parity of the elapsed time in hundredths of a second.
		int dir = (int)(Time.time * 100.0f) % 2;
		if(dir == 0)
			SetLookDir(true);
		else
			SetLookDir(false);
	}

	private void SetLookDir(bool IsLeft)
	{
		// Left is the unrotated pose. Right mirrors the bones by turning 180 degrees about Y.
		if(IsLeft == true)
			{ m_baDino.transform.rotation = Quaternion.Euler(new Vector3(0,0,0)); }
		
		else
			{ m_baDino.transform.rotation = Quaternion.Euler(new Vector3(0,180,0)); }
	}

	void OnTriggerEnter2D(Collider2D col)
	{
		if(m_IsDead == true)
			return;
		
		if(col.gameObject.name.Contains("HuntingWeapon") == false)
			return;
			
		if(m_CurHealth <= 0)
			return;
		
		//히트이펙트
		HuntingWeapon cs_Hw = col.gameObject.GetComponent<HuntingWeapon>();
		cs_Hw.Hit();
						
		m_CurHealth--;
		// After the decrement the health value indexes the bar just lost. Going from 3 to 2 grays
		// bar 2.
		m_EnergyBar[m_CurHealth].color = Color.gray;
		
		//처리
		if(m_CurHealth == 0)
		{
			m_EnergyBar[0].transform.parent.gameObject.SetActive(false);
			
			m_IsDead 				= true;
			m_Collider2D.enabled 	= false;					
			
			SetDinoAction(DINO_ACTION.Die);
			// Destruction waits for the full length of the die clip.
			Invoke("Release", m_baDino["die"].length);

			if(m_IsMove == true)
				iTween.Stop(this.gameObject);
		}
		
		else
		{
			StartMove();
			
			//사이즈 줄이기
			float SizeValue = 0f;
			// Max health 3 shrinks by 0.2 per hit and 4 by 0.15. Health 2 and 5 shrink by 0.1.
			if(m_MaxHealth == 3)
				SizeValue = 0.2f;
			else if(m_MaxHealth == 4)
				SizeValue = 0.15f;
			else
				SizeValue = 0.1f;
			
			Vector3 scale 		= this.gameObject.transform.localScale;
			scale.x -= SizeValue;
			scale.y -= SizeValue;
			this.gameObject.transform.localScale = scale;
		}

		// Runs for every hit, including the killing one.
		HuntingGameManager.GetPtr().Nice(this.gameObject.transform.position,this);
	}

	private void StartMove()
	{
		float x = 0f;
		bool occupied = false;
		
		// Retries until the manager reports no animal near x. The loop has no retry limit.
		do{
			x 		= GetRandomPos();
			occupied	= HuntingGameManager.GetPtr().IsAnimalAround(x);
		}while(occupied == true);
		
		SetDinoAction(DINO_ACTION.Run);
		
		float BeforeX 	= this.gameObject.transform.position.x;
		// Travel takes 0.005 s per unit, so 400 units take 2 s.
		float time		= Mathf.Abs(x - BeforeX) * 0.005f;
		
		Hashtable MoveToOption 	= new Hashtable();
		MoveToOption.Add("x", x);						//컨테이너이동 x축
		MoveToOption.Add("time", time);				//이동시간
		MoveToOption.Add("easetype",iTween.EaseType.linear);
		// iTween calls StopMove by name on this object when the tween ends.
		MoveToOption.Add("oncomplete","StopMove");
		MoveToOption.Add("oncompletetarget", this.gameObject);
		
		iTween.MoveTo(this.gameObject, MoveToOption);
		
		// The tween has not moved the animal yet, so this compares the target with the start
		// position.
		if(x > this.gameObject.transform.position.x)
			SetLookDir(false);
		else
			SetLookDir(true);
		
		m_IsMove		= true;
	}
	
	private void StopMove()
	{
		m_IsMove		= false;
		RandomDinoAction();
	}
	
	private float GetRandomPos()
	{
		float MaxWidth = HuntingGameManager.GetPtr().m_BgMaxPos.x;
		// Keeps a margin of 100 at the left edge and 150 at the right edge.
		return Random.Range(100f, MaxWidth - 150f);
	}

	private float GetRandomPos(int AddIndex)
	{
		float MaxWidth = HuntingGameManager.GetPtr().m_BgMaxPos.x;
		// AddIndex picks a third of the width. With MaxWidth 900 and index 1, x falls between 300
		// and 500.
		float startPos = (MaxWidth/3) * AddIndex;
		float endPos = ((MaxWidth/3) * (AddIndex + 1)) - 100;
		return Random.Range(startPos, endPos);
	}
}
