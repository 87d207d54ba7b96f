/*
 * Falling food item for the pet-training game. Init places it just above the top edge at a random
 * x. Each frame it drops and sways until it passes the bottom edge, where it unregisters from
 * PetTrainningGameManager and destroys itself. A trigger from the collider named after the pet
 * plus "(Clone)" reports its kind and size to the manager, unregisters it, and switches Update to
 * fading out.
 */
using UnityEngine;

public class PetFood : MonoBehaviour {

	private float				m_Speed;
	
	private int					m_Kind;
	private int					m_Size;
	
	private float				m_Degree;

	private bool				m_IsEated;

	private string				m_PetName = string.Empty;

	private exSprite			m_exSprite;

	// Update is called once per frame
	void Update () {
		if( m_IsEated == true )
		{
			UpdateEated();
		}
		else
		{
			UpdateMove();
		}
	}


	
	private void Release()
	{
		Destroy( gameObject );
	}

	public void Init( int Kind, int Size, string Name )
	{
		m_Kind = Kind;
		m_Size = Size;
		m_PetName = Name + "(Clone)";

		// Integer Random.Range excludes the upper bound, so speed is 1 or 2 and m_Speed is 2 or 4
		// units per frame.
		int speed = Random.Range( 1, 3);
		m_Speed = speed * 2.0f;

		m_exSprite = gameObject.GetComponentInChildren<exSprite>();
		float offSet = m_exSprite.width;

		m_exSprite.renderCamera = PetTrainningGameManager.GetPtr().m_GameCamera;

		Vector3 temp = gameObject.transform.localPosition;
		temp.x = Random.Range( -640.0f + offSet, 640.0f - offSet );
		temp.y = 360.0f + offSet;
		temp.z = 200.0f;
		gameObject.transform.localPosition = temp;
		
		m_Degree = 0;
		m_IsEated = false;
	}


	private void UpdateMove()
	{
		Vector3 temp = gameObject.transform.localPosition;
		temp.y -= m_Speed;

		temp.x += Mathf.Sin( m_Degree ) * 2.0f;
		m_Degree += 0.1f;

		gameObject.transform.localPosition = temp;

		if( temp.y < -( 360.0f + m_exSprite.width / 2.0f ) )
		{
			PetTrainningGameManager.GetPtr().RemovePetFood( gameObject );
			Release();
		}
	}

	private void UpdateEated()
	{
		Color tempColor = m_exSprite.color;
		tempColor.a -= 0.05f;

		// From alpha 1.0 this is reached after 18 frames, and the faded color of that last frame
		// is never applied.
		if( tempColor.a <= 0.1f )
		{
			Release();
		}
		else
		{
			m_exSprite.color = tempColor;
		}
	}

	void OnTriggerEnter( Collider col )
	{
		if( col.name.Equals ( m_PetName ) == false ) return;

		PetTrainningGameManager.GetPtr().EatFood( m_Kind, m_Size );
		PetTrainningGameManager.GetPtr().RemovePetFood( gameObject );
		m_IsEated = true;
		return;
	}
}
