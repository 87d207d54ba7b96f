/*
 * Spawns a mineral or bomb below the view and launches it upward under physics, with launch
 * strength and spread set by the MineGameManager difficulty. Init must run first, because it
 * caches the camera, animation, particle emitter, body and collider that Throw and the other
 * methods use. Each frame UpdateMove removes a mineral that falls back below the view or drifts
 * sideways out of it; non-bomb minerals also report a miss and a miss effect to the manager. A
 * click tested by CheckMouseDown can lead to Hit, which freezes the mineral, plays its broken
 * animation and schedules Remove for when it ends. Remove sets m_IsDead, which stops per-frame
 * movement checks, and hands the object to the manager.
 */
using UnityEngine;

public class MineMineral : MonoBehaviour
{
    public enum MineralKind
    {
        Red = 0,
        Blue,
        Yellow,
        Bomb,
        Max
    }
    private enum MineralAction
    {
        Normal = 0,
        Broken,
    }

    SmoothMoves.BoneAnimation m_baMineral;
    ParticleEmitter m_patLine;

    MineralAction m_MineralAction = MineralAction.Normal;
    /// <summary>
    /// Set by Remove so a mineral already handed to the manager is not checked or removed again.
    /// </summary>
    bool m_IsDead = false;

    public MineralKind m_Kind = MineralKind.Red;

    Camera m_GameCamera;

    Rigidbody2D m_Rigidbody2D;
    CircleCollider2D m_Collider2D;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (m_IsDead == true)
            return;

        UpdateMove();
    }

    public void Init(MineralKind Kind)
    {
        m_IsDead = false;
        m_Kind = Kind;
        m_GameCamera = GameObject.Find("Bg Camera").GetComponent<Camera>();
        m_baMineral = gameObject.GetComponentInChildren<SmoothMoves.BoneAnimation>();
        m_patLine = gameObject.GetComponentInChildren<ParticleEmitter>();
        m_Rigidbody2D = gameObject.GetComponent<Rigidbody2D>();

        m_Collider2D = gameObject.GetComponent<CircleCollider2D>();
        // Kept off except while CheckMouseDown raycasts, so airborne minerals do not collide with
        // one another.
        m_Collider2D.enabled = false;
        SetMineralAction(MineralAction.Normal);
    }

    void SetMineralAction(MineralAction Action)
    {
        m_MineralAction = Action;
        switch (m_MineralAction)
        {
            case MineralAction.Normal:
                m_baMineral.Play("nomal");
                break;
            case MineralAction.Broken:
                m_baMineral.Play("borken");                
                break;
            default:
                break;
        }
    }

    public void Throw(int InsertCount, MineGameManager.DIFFICULTY Difficulty)
    {
        float fVelocity = 0.0f;
        float fVelocityDirectX = 0.0f;
        float fVelocityX = 0.0f;
        switch (Difficulty)
        {
            case MineGameManager.DIFFICULTY.C:
                m_Rigidbody2D.gravityScale = 200.0f;

                fVelocity = 7.0f + Random.Range(-0.3f, 1.8f);
                fVelocityDirectX = Random.Range(-200, 200);
                fVelocityX = Random.Range(-30, 30);

                break;
            case MineGameManager.DIFFICULTY.B:
                m_Rigidbody2D.gravityScale = 250.0f;

                fVelocity = 8.0f + Random.Range(-0.3f, 1.8f);
                fVelocityDirectX = Random.Range(-300, 300);

                // In B, A and S the parity of the spawn offset picks the sideways direction, e.g.
                // 17 (odd) gives 30 to 39.
                if(fVelocityDirectX % 2 == 0)
					fVelocityX = Random.Range(-40, -30);
				else
					fVelocityX = Random.Range(30, 40);

                break;
            case MineGameManager.DIFFICULTY.A:
                m_Rigidbody2D.gravityScale = 250.0f;

                fVelocity = 8.0f + Random.Range(-0.3f, 1.8f);
                fVelocityDirectX = Random.Range(-400, 400);

				if(fVelocityDirectX % 2 == 0)
					fVelocityX = Random.Range(-50, -40);
				else
					fVelocityX = Random.Range(40, 50);
                break;
            case MineGameManager.DIFFICULTY.S:
                m_Rigidbody2D.gravityScale = 250.0f;

                fVelocity = 8.0f + Random.Range(-0.3f, 1.8f);
                fVelocityDirectX = Random.Range(-400, 400);

				if(fVelocityDirectX % 2 == 0)
					fVelocityX = Random.Range(-50, -40);
				else
					fVelocityX = Random.Range(40, 50);
                break;
        }

        // Only A and S can trigger this, because int Random.Range excludes its max: C offsets span
        // -200..199 and B offsets -300..299. The effect is to push far-side spawns toward the
        // middle.
        if (fVelocityDirectX < -300)
            fVelocityX = -Mathf.Abs(fVelocityX);
        else if (fVelocityDirectX > 300)
            fVelocityX = Mathf.Abs(fVelocityX);

        Vector3 Pos = m_GameCamera.transform.position;
        Pos.x += fVelocityDirectX;
        Pos.y = -500.0f;
        // Later inserts sit slightly nearer on z, e.g. InsertCount 50 gives 199.5.
        Pos.z = 200.0f - (InsertCount / 100.0f);
        gameObject.transform.localPosition = Pos;


        Vector3 middlePos = gameObject.transform.localPosition;
        middlePos.x += fVelocityX;
        middlePos.y -= 200.0f;
        // vDirect is always (-fVelocityX, 200), so velocity is (-fVelocityX*fVelocity,
        // 200*fVelocity); fVelocityX -45 and fVelocity 8.5 give (382.5, 1700).
        Vector3 vDirect = gameObject.transform.localPosition - middlePos;
        Vector2 vecVelocity = new Vector2(vDirect.x, vDirect.y) * fVelocity;

        m_Rigidbody2D.velocity = vecVelocity;

        m_Rigidbody2D.angularVelocity = -720.0f;
        m_Rigidbody2D.angularDrag = 1.0f;

        m_Rigidbody2D.collider2D.enabled = false;
    }

    void UpdateMove()
    {        
        // The mineral spawns at y -500 and rises, so the falling test keeps it from being removed
        // at launch.
        if (gameObject.transform.localPosition.y < -460.0f && m_Rigidbody2D != null)
        {
            if (m_Rigidbody2D.velocity.y < 0.0f)
            {
                if (m_Kind != MineralKind.Bomb)
                {
                    MineGameManager.GetPtr().Miss();

                    Vector3 Pos = gameObject.transform.localPosition;
                    // The miss effect is raised to y -360 so it appears inside the view.
                    if (Pos.y < -360)
                        Pos.y = -360;
                    MineGameManager.GetPtr().CreateMissEffect(Pos);
                }

                Remove();
                return;
            }
        }        
        if (gameObject.transform.localPosition.x < -740 || gameObject.transform.localPosition.x > 740)
        {
            // After Hit the body is null, so a broken mineral never counts as a miss here.
            if (m_Rigidbody2D != null)
            {
                if (m_Kind != MineralKind.Bomb)
                {
                    MineGameManager.GetPtr().Miss();

                    Vector3 Pos = gameObject.transform.localPosition;
                    // The effect x is pulled in to ±540 so it shows on screen.
                    if (Pos.x < -(640.0f))
                        Pos.x = -540.0f;
                    if (Pos.x > 640.0f)
                        Pos.x = 640.0f - 100.0f;                        
                    MineGameManager.GetPtr().CreateMissEffect(Pos);
                }
                Remove();
                return;
            }
        }
    }

    public bool CheckMouseDown()
    {
        if (m_MineralAction != MineralAction.Normal)
            return false;

        Vector3 MousPos = m_GameCamera.ScreenToWorldPoint(Input.mousePosition);        
        MousPos.z = 0.0f;
        // The collider is enabled only for this zero-length raycast at the mouse's world point. On
        // a hit it stays enabled; otherwise it is switched back off.
        m_Collider2D.enabled = true;
        RaycastHit2D rh = Physics2D.Raycast(MousPos, Vector2.zero);
        if (rh.collider != null)
        {
            if (rh.collider.gameObject == gameObject)
            {
                return true;
            }
        }

        m_Collider2D.enabled = false;
        return false;
    }

    public void Hit()
    {
        // A null body means Hit already ran, so repeated hits are ignored.
        if (m_Rigidbody2D == null)
            return;

        m_Rigidbody2D.isKinematic = true;
        Destroy(m_Rigidbody2D);
        m_Rigidbody2D = null;

        Destroy(m_patLine.gameObject);

        SetMineralAction(MineralAction.Broken);
        gameObject.transform.rotation = Quaternion.Euler(0, 0, 0);

        // Length divided by speed gives the real play time, e.g. length 0.5 at speed 2 gives 0.25
        // s.
        float fPlayTime = (1.0f / m_baMineral.animation["borken"].speed) * m_baMineral.animation["borken"].length;
        Invoke("Remove", fPlayTime);

    }

    void Remove()
    {
        m_IsDead = true;        
        MineGameManager.GetPtr().RemoveMineMineral(gameObject);
    }
}
