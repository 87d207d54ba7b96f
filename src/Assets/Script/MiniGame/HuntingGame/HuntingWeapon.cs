/*
 * Moves a thrown weapon through its lifecycle: Init parks it with a kinematic body and hidden
 * trail, Throw hands it to physics with a velocity and spin, and it stops on the first of three
 * events. Those events are leaving the horizontal play area, colliding with something, or an
 * external Hit call. Every stop path goes through SetStop, which tells HuntingGameManager that
 * throwing has ended and removes the weapon's physics. Init must run before Throw, because Throw
 * uses the Rigidbody2D and TrailRenderer that Init fetches.
 */
using UnityEngine;

public class HuntingWeapon : MonoBehaviour
{
    enum WeaponState
    {
        BeforeThrown = 0,
        Thrown,
        Hit,
        Max,
    }
    public TrailRenderer m_TrailRenderer;
    Rigidbody2D m_Rigidbody2D;
    public CircleCollider2D m_CircleCollider2D;
    exSprite m_spAxe;

    /// <summary>
    /// Only Thrown enables the bounds check and collision handling; Max marks a weapon that left
    /// the play area.
    /// </summary>
    WeaponState m_State = WeaponState.BeforeThrown;

	// Update is called once per frame
	void Update ()
    {
	
	}

    void Release()
    {
        GameObject.Destroy(this.gameObject);
    }

    /// <summary>
    /// Kinematic keeps the weapon from falling or reacting to contacts until Throw switches physics
    /// on.
    /// </summary>
    public void Init()
    {
        m_TrailRenderer = this.GetComponentInChildren<TrailRenderer>();
        m_TrailRenderer.enabled = false;
        m_TrailRenderer.time = 0.0f;
        m_TrailRenderer.sortingLayerName = "Foreground";

        m_Rigidbody2D = this.GetComponent<Rigidbody2D>();
        m_Rigidbody2D.isKinematic = true;

        m_spAxe = this.GetComponent<exSprite>();
        m_CircleCollider2D = GetComponent<CircleCollider2D>();
        m_State = WeaponState.BeforeThrown;
    }

    void FixedUpdate()
    {
        if (m_State == WeaponState.Thrown)
        {
            // Right limit is the manager's background max x plus the sprite width; left limit is
            // fixed, e.g. width 64 gives -704.
            if (gameObject.transform.position.x >= HuntingGameManager.GetPtr().m_BgMaxPos.x + m_spAxe.width ||
                gameObject.transform.position.x <= -(640.0f + m_spAxe.width))
            {
                m_State = WeaponState.Max;
                SetStop();
                HuntingGameManager.GetPtr().Miss(gameObject.transform.position);
            }
        }
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        // Collisions from before the throw or after a stop are ignored.
        if (m_State != WeaponState.Thrown)
            return;

        if (col.gameObject.name.Contains("HuntingWeapon") == true)
            return;

        if (col.gameObject.name.Contains("bg_layer") == true)
        {
            HuntingGameManager.GetPtr().Miss(gameObject.transform.position);
        }
        
        // Any other contact also ends the throw, but only background contact counts as a miss.
        SetStop();
    }

    public void Hit()
    {
        m_State = WeaponState.Hit;
        if (m_Rigidbody2D)
        {
            m_Rigidbody2D.velocity = Vector2.zero;
            m_Rigidbody2D.angularVelocity = 0.0f;
        }

        SetStop();
    }

    public void Throw(Vector2 Velocity)
    {
        m_State = WeaponState.Thrown;
        m_TrailRenderer.enabled = true;
        m_TrailRenderer.time = 100.0f;
        m_Rigidbody2D.isKinematic = false;
        m_Rigidbody2D.velocity = Velocity;
        m_Rigidbody2D.angularVelocity = -720.0f;
        m_Rigidbody2D.angularDrag = 0.0f;
    }

    void SetStop()
    {
        // Destroying the body after disabling the collider means no further collision or bounds
        // event can move this weapon.
        HuntingGameManager.GetPtr().StopThrowing();
        m_CircleCollider2D.enabled = false;
        m_spAxe.enabled = false;
        if (m_Rigidbody2D)
        {
            Destroy(m_Rigidbody2D);
            m_Rigidbody2D = null;
        }
    }
}
