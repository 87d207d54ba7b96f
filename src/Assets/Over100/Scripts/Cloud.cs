/*
 * Shows a cloud transition panel and a tip box under the UI root, then tears both down. Init
 * builds the panel with its tweens paused, fills the tip box and starts a looping character
 * animation. Open plays the tweens, removes the tip box and schedules Release two seconds later,
 * so Init must run before Open or SetExplain. Release tells WorldManager the cloud effect is over,
 * then destroys the panel and this object.
 */
using UnityEngine;
using System.Collections;

public class Cloud : MonoBehaviour {

    GameObject  m_objUIPrefab;
    UILabel     m_lbExplain;
    GameObject  m_objTip;
    UISprite    m_CharSprite;
    int         m_Idx = 0;

    /// <summary>
    /// Frame order for the tip character: the indices run 0,1,0,2,3,4,3,2, so the sprite swings
    /// forward and then back before the cycle repeats.
    /// </summary>
    int[]       m_Pos = { 0, 1, 0, 2, 3, 4, 3, 2 };

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

    }
    //-------------------------------------------------------------------------------------
    void Release()
    {
        // The stop flag is set before the welcome call, then the panel and this object are
        // destroyed.
        WorldManager.GetPtr().m_StopCloudEffect = true;
        WorldManager.GetPtr().WellcomeToJurassicVillage();

        Destroy(m_objUIPrefab);
        Destroy(gameObject);
    }
    //-------------------------------------------------------------------------------------
    public void Init()
    {
        m_objUIPrefab = Instantiate(Resources.Load("Over100/Prefabs/Cloud/Cloud_Panel")) as GameObject;
        
        GameObject ui_root = GameObject.Find("UI Root");
        if (ui_root == null)
        {
            Debug.LogError("ui_root == null 99999999999");
        }
                    
        m_objUIPrefab.transform.parent = ui_root.transform;

        m_objUIPrefab.transform.localScale = new Vector3(1, 1, 1);
        m_objUIPrefab.transform.localPosition = new Vector3(0, 0, 0);

        m_lbExplain = m_objUIPrefab.GetComponentInChildren<UILabel>();
        m_lbExplain.text = string.Empty;
           

        // Tweens are switched off here so the panel stays still until Open switches them back on.
        TweenPosition[] arr_tp = m_objUIPrefab.GetComponentsInChildren<TweenPosition>();
        foreach( TweenPosition tp in arr_tp )
        {
            tp.enabled = false;
        }

        InsertTip(ui_root);
    }
    //-------------------------------------------------------------------------------------
    public void Open()
    {
        TweenPosition[] arr_tp = m_objUIPrefab.GetComponentsInChildren<TweenPosition>();
        
        foreach (TweenPosition tp in arr_tp)
        {
            tp.enabled = true;
            // ResetToBeginning makes each tween start from its first value, so the slide plays
            // from the start.
            tp.ResetToBeginning();
        }

        // Invoke finds Release by its name string after 2 seconds, so renaming Release would stop
        // the teardown without a compile error.
        Invoke("Release", 2);

        // The tip box is removed at once, while the panel keeps animating until Release runs.
        Destroy(m_objTip);
    }
    //-------------------------------------------------------------------------------------
    public void SetExplain(string ExplainText)
    {
        m_lbExplain.text = ExplainText;
    }
    //-------------------------------------------------------------------------------------
    void InsertTip(GameObject ui_root)
    {
        if (ui_root == null)
        {
            Debug.LogError("ui_root == null  555");
        }

        m_objTip = Instantiate(Resources.Load("Devil/Prefabs/Popup/HintAndTipBox")) as GameObject;

        if (m_objTip == null)
        {
            Debug.LogError("m_objTip == null  555");
        }

        m_objTip.transform.parent = ui_root.transform;
        m_objTip.transform.localScale = new Vector3(1f, 1f, 1f);

        
        UILabel tip = m_objTip.GetComponentInChildren<UILabel>();

        // With no parser the tip text is empty; otherwise it is the tip for the configured tip
        // level.
        string tip_text = (Extern.m_Parse != null) ? Extern.m_Parse.Tips(Extern.m_Config.m_TipLv) : string.Empty;

        // Any tip that mentions this word is replaced by a fixed text.
        if (tip_text.Contains("Facebook"))
        {
            tip_text = "使用宝石可以立刻完成工具制作以及其他工作。";
        }

        tip.text = tip_text;

               
        UISprite[] arr_spr = m_objTip.GetComponentsInChildren<UISprite>();
        if (arr_spr == null)
        {
            Debug.LogError("spr_list == null  555");
        }

        foreach (UISprite spr in arr_spr)
        {
            if (spr == null)
            {
                Debug.LogError("spr == null  555");
            }
                
            // Sprites are matched by object name: "Title" gets "tip_" plus the language code, and
            // "Char" is kept for the animation.
            if (spr.name.Equals("Title"))
            {
                spr.spriteName = "tip_" + Extern.GetLanguage();
            }

            if (spr.name.Equals("Char"))
            {
                m_CharSprite = spr;
            }
        }

        m_Idx = 0;
        StartCoroutine("ChangeTexture");
    }
    //-------------------------------------------------------------------------------------
    IEnumerator ChangeTexture()
    {
        // Each call waits 0.05 s, shows one frame, advances the index and starts a fresh
        // coroutine. So the frame changes about 20 times a second, and the 8-frame cycle takes 0.4
        // s.
        yield return new WaitForSeconds(0.05f);
                                     
        m_CharSprite.spriteName = "hint_char_" + m_Pos[m_Idx];

        // After m_Pos[7] is shown, the index becomes 8 and wraps to 0.
        if (++m_Idx >= 8)
        {
            m_Idx = 0;
        }
        
        StartCoroutine("ChangeTexture");
    }
}
