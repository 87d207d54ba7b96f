/*
 * Runs a timed cashier mini game in which the player presses seven coin buttons, taking their
 * values from one randomly chosen row of a price table, to add up exactly the amount each customer
 * asks for. Init builds the scene and UI, then either shows a tutorial or fades into the ready
 * animation. StopReady then sets m_IsReady, so Update starts driving the countdown and the
 * customer's idle animations. Each press goes through ChangeGoldSum, which resets the sum on
 * overshoot or advances the question on an exact match, and EndEffect clears the shared
 * m_IsSumEffect lock one second later. When the timer hits zero, InitGameResult reports a win only
 * if bonus time was reached.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CasherGameManager : MonoBehaviour {

	/// <summary>
	/// Three price sets of seven button values each; one row is picked at random per game in InitUI
	/// and indexed as GOLD_PRICE[m_GoldSet, buttonIndex]. For example, set 0 button 3 is worth 10.
	/// </summary>
	private int[,] GOLD_PRICE = new int[,] {{500, 100, 50, 10, 5, 2, 1}, {600, 200, 50, 20, 5, 3, 1}, {400, 100, 50, 30, 6, 3, 1}};

	private const int MAX_GOLD_BUTTON = 7;
	private const int MAX_GOLD_SET = 3;
	private const int MAX_QUESTION = 5;
	private const int MAX_LIMIT_TIME = 30;

	/// <summary>
	/// The customer's animation states; Wait_1, Wait_2, Fail and Success each fall back to Wait_0
	/// after two seconds in UpdateCustomer.
	/// </summary>
	private enum CUSTOMER_ACTION
	{
		Stop = 0,
		Wait_0,
		Wait_1,
		Wait_2,
		Fail,
		Success
	}

	/* Prefabs */
	private GameObject m_objTutorialPrefab = null;
	/// <summary>
	/// All of these prefabs except the tutorial are destroyed together in Release; the customer,
	/// ready and result prefabs are parented under the cashier space.
	/// </summary>
	private GameObject m_objReadyGoPrefab = null;
	private GameObject m_objCasherSpacePrefab = null;
	private GameObject m_objUIPrefab = null;
	private GameObject m_objCustomerPrefab = null;
	private GameObject m_objResultPrefab = null;
	private GameObject m_FlyIcon = null;

	/* UI */
	private UILabel m_lbRemainTime = null;
	private UILabel m_lbGoldSum = null;
	
	/// <summary>
	/// Running total of the coins pressed for the current customer; it is reset to zero on
	/// overshoot and after a correct answer.
	/// </summary>
	private int m_CurGoldSum = 0;
	private int m_GoldSet = 0;
	/// <summary>
	/// Remaining seconds, counted down in UpdateTimer; it starts at m_MaxTime plus 0.99 so the
	/// display holds the full value for almost a second.
	/// </summary>
	private float m_CurTime = 0;
	private float m_MaxTime = 0f;
	private bool m_IsReady = false;
	private bool m_IsGameOver = false;
	/// <summary>
	/// While set, Update skips the timer and customer logic, freezing the round behind the pause
	/// confirm box.
	/// </summary>
	private bool m_IsPause = false;
	private bool m_IsSuccess = false;
	/// <summary>
	/// Set once all questions are answered; afterwards correct answers only add to m_BonusCount,
	/// and the round counts as a win when time runs out.
	/// </summary>
	private bool m_IsBonusTime = false;
	private bool m_IsTimeWarningSound = false;

	public int m_BonusCount = 0;
	
	private int m_CustomerKind = 0;
	/// <summary>
	/// Target amount for the current customer, drawn in ResetQuestion from a range that grows with
	/// the question index.
	/// </summary>
	private int m_CustomerGold = 0;

	private UIPanel m_pnHowMuch = null;
	private UILabel m_lbCustomerGold = null;
	
	/* Customer */
	private SmoothMoves.BoneAnimation m_baCustomer = null;
	private SmoothMoves.BoneAnimation m_baReadyGo = null;

	private UISprite m_spQuestionBack = null;
	private SpriteRenderer m_spBonusTime = null;

	private CUSTOMER_ACTION m_CustomerAction = CUSTOMER_ACTION.Stop;
	/// <summary>
	/// Seconds spent in the current customer action; SetCustomerAction resets it to zero.
	/// </summary>
	private float m_ChangeWaitTime = 0f;
	private int m_TotalQuestionCount = 0;
	private int m_CurQuestionCount = 0;
	private UISprite m_spResult = null;
	public int m_ContinueCount = 0;
	private Camera m_GameCamera = null;
	/// <summary>
	/// Locks ChangeGoldSum and ThrowCoin during the one-second result effect, until EndEffect
	/// clears it.
	/// </summary>
	private bool m_IsSumEffect = false;

	private ResultSuccessRewardTypePopup m_SuccessPopup = null;
	private ResultFailPopup m_FailPopup = null;

	/* UI */
	private UIButton[] m_btGold = new UIButton[MAX_GOLD_BUTTON];
	/// <summary>
	/// Local positions of the gold buttons, used as the start points of the thrown coins.
	/// </summary>
	private Vector3[] m_ButtonPos = new Vector3[MAX_GOLD_BUTTON];
	private UISprite[] m_spWindLeft = new UISprite[MAX_GOLD_BUTTON];
	private UISprite[] m_spWindRight = new UISprite[MAX_GOLD_BUTTON];
	private UILabel[] m_lbGoldPrice = new UILabel[MAX_GOLD_BUTTON];
	private UITexture[] m_spQuestion = new UITexture[MAX_QUESTION];

	/* Coin */
	private List<GameObject> m_listCoin = new List<GameObject>();

	/* For Singleton */
	private static CasherGameManager m_Ptr = null;

	/// <summary>
	/// Returns the cached instance, otherwise the one found in the scene, otherwise a new one
	/// created on a fresh GameObject, so it never returns null.
	/// </summary>
	public static CasherGameManager GetPtr()
	{
		if(m_Ptr == null)
		{
			m_Ptr = FindObjectOfType(typeof(CasherGameManager)) as CasherGameManager;
		}

		if(m_Ptr == null)
		{
			m_Ptr = new GameObject("CasherGameManager").AddComponent(typeof(CasherGameManager)) as CasherGameManager;
		}

		return m_Ptr;
	}

	// Update is called once per frame
	void Update () 
	{
		// Escape is resolved in priority order: result popups first, then the tutorial, then
		// closing an open pause box, and otherwise opening the pause box. Unity's null check
		// treats a destroyed tutorial object as null, so a later press falls through to pause
		// handling.
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			if(m_IsGameOver)
			{
				if(m_SuccessPopup != null)
					m_SuccessPopup.ClickNormal();

				if(m_FailPopup != null)
					m_FailPopup.ClickClose();
			}
			else if(m_objTutorialPrefab != null)
			{
				ClickTutorialExit();
			}
			else if (m_IsPause)
			{
				Extern.DeletePopupList();
				CancelExit();
			}
			else 
			{
				ClickPause();
			}
		}
		
		// Timer and customer updates run only between StopReady and game over, and not while
		// paused.
		if (m_IsGameOver == true)
			return;
		
		if (m_IsReady == false)
			return;

		if (m_IsPause == true)
			return;

		/* Update Timer */
		UpdateTimer();
		
		/* Update Customer */
		UpdateCustomer();
	}

	/*******************************************
	 * Release
	 */
	public void Release()
	{
		// Destroys every thrown coin still on screen before the scene prefabs and this manager's
		// own GameObject.
		for(int i = 0; i < m_listCoin.Count; ++i)
		{
			GameObject objCoin = m_listCoin[i];
			Destroy(objCoin);
		}
		m_listCoin.Clear();

		Destroy(m_objReadyGoPrefab);
		Destroy(m_objCustomerPrefab);
		Destroy(m_objCasherSpacePrefab);
		Destroy(m_objUIPrefab);
		Destroy(m_objResultPrefab);
		Destroy(this.gameObject);
	}

	/*******************************************
	 * Init
	 */
	public void Init(int CustomerKind, int CustomerSecondTime)
	{
		// Resets all round flags and counters, so the same manager can be set up again from
		// scratch.
		m_IsReady = false;
		m_IsGameOver = false;
		m_IsPause = false;
		m_IsSuccess = false;
		m_ChangeWaitTime = 0.0f;
		m_IsBonusTime = false;
		m_BonusCount = 0;
		m_ContinueCount = 0;
		m_IsSumEffect = false;
		m_IsTimeWarningSound = false;

		m_CustomerKind = CustomerKind;

		m_CurQuestionCount = 0;
		// The question count depends on CustomerSecondTime: at most 1800 gives 3, 1801 to 3600
		// gives 4, and above that gives 5. For example, 2000 gives 4 questions.
		if(CustomerSecondTime <= 1800)
		{
			m_TotalQuestionCount = 3;
		}
		else if(CustomerSecondTime > 1800 && CustomerSecondTime <= 3600)
		{
			m_TotalQuestionCount = 4;
		}
		else
		{
			m_TotalQuestionCount = 5;
		}

		m_GameCamera = GameObject.Find("Bg Camera").GetComponent<Camera>();

        // InitCasher must run before InitUI, and InitUI must run before ResetQuestion, because
        // those later steps use the labels, panels and m_TotalQuestionCount set up here.
        InitCasher();
        InitUI();

		if(Extern.m_Config.m_MiniGameTutorialExplain[1] > 0)
		{
			InitTutorial();
		}
		else
		{
			// Without the tutorial, the fade calls StartReady when it finishes, the same callback
			// ClickTutorialExit uses.
			FadeInOut.StartAlphaFade(Color.black, true, 3.0f,  0, StartReady);
		}
	}
	
	/*******************************************
	 * Init Casher
	 */
	private void InitCasher()
	{
		m_objCasherSpacePrefab = (GameObject)Instantiate(Resources.Load("Over100/Prefabs/Casher/CasherSpace"));
		UIPanel[] arrUIPanel = m_objCasherSpacePrefab.GetComponentsInChildren<UIPanel>();
		foreach(UIPanel uiPanel in arrUIPanel)
		{
			// Panels are recognised by name, so renaming them in the prefab leaves the sum label
			// or the question panel unassigned.
			if (uiPanel.name.Equals("sum_Panel"))
			{
				m_lbGoldSum = uiPanel.GetComponentInChildren<UILabel>();
			}
			else if (uiPanel.name.Equals("how_Panel"))
			{
				m_pnHowMuch = uiPanel;
				m_lbCustomerGold = m_pnHowMuch.GetComponentInChildren<UILabel>();
				m_pnHowMuch.enabled = false;
			}
		}
		m_CurGoldSum = 0;
		SetGoldSumText();

		m_spBonusTime = m_objCasherSpacePrefab.GetComponentInChildren<SpriteRenderer>();
		m_spBonusTime.renderer.enabled = false;
		
		// The customer prefab is chosen by kind number, so a kind without a matching resource
		// makes the Instantiate cast fail.
		m_objCustomerPrefab = (GameObject)Instantiate(Resources.Load("Over100/Prefabs/Casher/CasherGuest_" + m_CustomerKind)); 
		m_objCustomerPrefab.transform.parent = m_objCasherSpacePrefab.transform;
		m_baCustomer = m_objCustomerPrefab.GetComponent<SmoothMoves.BoneAnimation>();
		SetCustomerAction(CUSTOMER_ACTION.Wait_0);
		
		m_objReadyGoPrefab = (GameObject)Instantiate(Resources.Load("Over100/Prefabs/Result/ReadyGo")); 
		m_objReadyGoPrefab.transform.parent = m_objCasherSpacePrefab.transform;
        m_baReadyGo = m_objReadyGoPrefab.GetComponent<SmoothMoves.BoneAnimation>();
		// The ready animation is stopped here and started later by StartReady once the fade or
		// tutorial has finished.
		m_baReadyGo.Stop();

		m_objResultPrefab = (GameObject)Instantiate(Resources.Load("Over100/Prefabs/Casher/Result_Panel")); 
		m_objResultPrefab.transform.parent = m_objCasherSpacePrefab.transform;

		m_spResult = m_objResultPrefab.GetComponentInChildren<UISprite>();
		m_spResult.enabled = false;
	}

	/*******************************************
	 * Init UI
	 */ 
	private void InitUI()
	{
		m_objUIPrefab = (GameObject)Instantiate(Resources.Load("Over100/Prefabs/Casher/CasherUI_Panel")); 
		GameObject uiRoot = GameObject.Find("UI Root");
		m_objUIPrefab.transform.parent = uiRoot.transform;
        m_objUIPrefab.transform.localScale = new Vector3(1f, 1f, 1f);
		m_objUIPrefab.transform.localPosition = new Vector3(0f, 0f, 0f);
		
		m_lbRemainTime = GameObject.Find("timer").GetComponentInChildren<UILabel>();
		
		UISprite[] arrUISprite = m_objUIPrefab.GetComponentsInChildren<UISprite>();
		foreach(UISprite uiSprite in arrUISprite)
		{
			if (uiSprite.name.Contains("btn_gold_"))
			{
				// The button index is parsed from the name suffix, for example "btn_gold_4" gives
				// 4; suffixes outside 0 to 6 go past the fixed arrays.
				int Index = System.Convert.ToInt32(uiSprite.name.Replace("btn_gold_", string.Empty));
				m_btGold[Index] = uiSprite.GetComponentInChildren<UIButton>();
				EventDelegate onClick = new EventDelegate(this, "ClickGold_" + Index);
				EventDelegate.Add(m_btGold[Index].onClick, onClick);
				
				m_lbGoldPrice[Index] = uiSprite.GetComponentInChildren<UILabel>();

				UISprite[] arrChild = uiSprite.GetComponentsInChildren<UISprite>();
				foreach(UISprite child in arrChild)
				{
					if (child.name.Equals("wind_left"))
					{
						m_spWindLeft[Index] = child;
					}
					else if (child.name.Equals("wind_right"))
					{
						m_spWindRight[Index] = child;
					}
				}

				// Hides the wind effect on every button until it is pressed.
				EnableButtonEffect(Index, false);
				m_ButtonPos[Index] = uiSprite.transform.localPosition;
			}
			else if (uiSprite.name.Equals("btn_exit"))
			{
				UIButton btClose = uiSprite.GetComponentInChildren<UIButton>();
				EventDelegate onClose = new EventDelegate(ClickPause);
				EventDelegate.Add(btClose.onClick, onClose);
			}
			else if (uiSprite.name.Equals("question_bg"))
			{
				m_spQuestionBack = uiSprite;
			}
		}

		UITexture[] arrUITexture = m_objUIPrefab.GetComponentsInChildren<UITexture>();
		foreach(UITexture uiTexture in arrUITexture)
		{
			if(uiTexture.name.Contains("question_"))
			{
				int Index = System.Convert.ToInt32(uiTexture.name.Replace("question_", string.Empty));
				
				m_spQuestion[Index] = uiTexture;
				// Unanswered question icons are tinted grey at 125/255; EndFlyIcon turns the
				// answered one white. Icons beyond the total count are hidden.
				float ColorValue = 125f/255f;
				m_spQuestion[Index].color = new Color(ColorValue, ColorValue, ColorValue);
			
				if (Index >= m_TotalQuestionCount)
				{
					m_spQuestion[Index].enabled = false;
				}
			}
		}
		
		// Integer Random.Range excludes its upper bound, so this picks set 0, 1 or 2.
		m_GoldSet = Random.Range(0, MAX_GOLD_SET);
		for(int i = 0; i < MAX_GOLD_BUTTON; ++i)
		{
			m_lbGoldPrice[i].text = GOLD_PRICE[m_GoldSet, i].ToString();
		}

		m_MaxTime = MAX_LIMIT_TIME;
		// For example, 30 + 0.99 = 30.99 is shown as "0:30".
		m_CurTime = m_MaxTime + 0.99f;

		SetTimeText();
	}
	
	/*******************************************
	 * Init Tutorial
	 */
	private void InitTutorial()
	{
		m_objTutorialPrefab = (GameObject)Instantiate(Resources.Load("Over100/Prefabs/Casher/Casher_Tutorial"));
		GameObject uiRoot = GameObject.Find("UI Root");
		m_objTutorialPrefab.transform.parent = uiRoot.transform;
		m_objTutorialPrefab.transform.localScale = new Vector3(1f, 1f, 1f);
		m_objTutorialPrefab.transform.localPosition = new Vector3(0f, 0f, 0f);
		
		UILabel ui_Message = m_objTutorialPrefab.GetComponentInChildren<UILabel>();
		// The tutorial stays open until its close button or Escape calls ClickTutorialExit.
		ui_Message.text = Extern.GetMsg("COUNTER_GAME_TIP");
		
		UIButton ui_btClose = m_objTutorialPrefab.GetComponentInChildren<UIButton>();
		EventDelegate onClose = new EventDelegate(ClickTutorialExit);
		EventDelegate.Add(ui_btClose.onClick, onClose);
		
		SmoothMoves.BoneAnimation explain = m_objTutorialPrefab.GetComponentInChildren<SmoothMoves.BoneAnimation>();
		explain.Play("explain");
		
		Extern.AddPopupList(m_objTutorialPrefab);
	}

	void ClickTutorialExit()
	{
		Extern.RemovePopupList(m_objTutorialPrefab);
		
		/* Save Mini Game Tutorial Info*/
		Extern.m_Config.SaveMiniGameTutorial(1);
		
		Destroy(m_objTutorialPrefab);
		
		FadeInOut.StartAlphaFade(Color.black, true, 3.0f,  0, StartReady);
	}

	/*******************************************
	 * Game Start
	 */
	private void StartReady()
	{
		m_baReadyGo.Play("ready");
		// The clip duration is divided by its playback speed; for example, a 2 second clip at
		// speed 2 gives 1 second before StopReady runs.
		float fTime = 1.0f / m_baReadyGo.animation["ready"].speed * m_baReadyGo.animation["ready"].length;
		Invoke("StopReady", fTime);
        Sound.Play(Sound.SND.READY);
	}

	private void StopReady()
	{
		m_baReadyGo.renderer.enabled = false;

		// The first question has to be set before m_IsReady goes true, because from that point
		// Update and ChangeGoldSum start to act.
		ResetQuestion();
		
		m_IsReady = true;
	}

	private void ResetQuestion()
	{
		m_pnHowMuch.enabled = true;
		TweenScale tween = m_pnHowMuch.GetComponent<TweenScale>();
		// Restarts the pop-in scale tween on the question panel for every new customer.
		tween.ResetToBeginning();
		tween.enabled = true;
		
		// Each question index draws from a higher range, and the upper bound is exclusive, so case
		// 0 gives 10 to 49. During bonus time the index stays at the total count, so bonus
		// customers with 3 or 4 questions use case 3 or 4, and those with 5 use the default range.
		switch(m_CurQuestionCount)
		{
		case 0:
			m_CustomerGold = Random.Range(10, 50);
			break;
		case 1:
			m_CustomerGold = Random.Range(50, 200);
			break;
		case 2:
			m_CustomerGold = Random.Range(200, 500);
			break;
		case 3:
			m_CustomerGold = Random.Range(500, 1000);
			break;
		case 4:
			m_CustomerGold = Random.Range(1000, 3000);
			break;
		default:
			m_CustomerGold = Random.Range(100, 3000);
			break;
		}
		
		m_lbCustomerGold.text = m_CustomerGold.ToString();
	}

	/*******************************************
	 * Set Time Text
	 */
	private void SetTimeText()
	{
		// Shows minutes and seconds truncated. For example, 12.7 seconds gives 0 minutes and 12
		// seconds, shown as "0:12".
		m_lbRemainTime.text = string.Format("{0:0}:{1:00}",(int)(m_CurTime / 60f), (int)(m_CurTime % 60f));
	}

	private void SetGoldSumText()
	{
		// Formats with thousands separators, for example 1500 as "1,500".
		m_lbGoldSum.text = string.Format("{0:#,0}", m_CurGoldSum);
	}

	/*******************************************
	 * Set Customer Action
	 */
	void SetCustomerAction(CUSTOMER_ACTION action)
	{
		m_CustomerAction = action;
		// Each state change restarts the timer that UpdateCustomer uses to decide the next idle
		// animation.
		m_ChangeWaitTime = 0f;
		
		switch (m_CustomerAction)
		{
		case CUSTOMER_ACTION.Stop:
			m_baCustomer.Stop();
			break;
		case CUSTOMER_ACTION.Wait_0:
			m_baCustomer.Play("wait_0");
			break;
		case CUSTOMER_ACTION.Wait_1:
			m_baCustomer.Play("wait_1");
			break;
		case CUSTOMER_ACTION.Wait_2:
			m_baCustomer.Play("wait_2");
			break;
		case CUSTOMER_ACTION.Fail:
			m_baCustomer.Play("fail");
			break;
		case CUSTOMER_ACTION.Success:
			m_baCustomer.Play("success");
			break;
		}
	}

	private void EnableButtonEffect(int ButtonIndex, bool enable)
	{
		// Resets scale and alpha before restarting the tweens, so repeated presses replay the wind
		// effect from its start instead of continuing a faded one.
		m_spWindLeft[ButtonIndex].enabled = enable;
		m_spWindLeft[ButtonIndex].transform.localScale = new Vector3(1f, 1f, 1f);
		m_spWindLeft[ButtonIndex].alpha = 1f;
		
		TweenScale tweenScaleLeft = m_spWindLeft[ButtonIndex].GetComponent<TweenScale>();
		tweenScaleLeft.enabled = enable;
		tweenScaleLeft.ResetToBeginning();
		
		TweenAlpha tweenAlphaLeft = m_spWindLeft[ButtonIndex].GetComponent<TweenAlpha>();
		tweenAlphaLeft.enabled = enable;
		tweenAlphaLeft.ResetToBeginning();
		
		m_spWindRight[ButtonIndex].enabled = enable;
		m_spWindRight[ButtonIndex].transform.localScale = new Vector3(1f, 1f, 1f);
		m_spWindRight[ButtonIndex].alpha = 1f;
		
		TweenScale tweenScaleRight = m_spWindRight[ButtonIndex].GetComponent<TweenScale>();
		tweenScaleRight.enabled = enable;
		tweenScaleRight.ResetToBeginning();
		
		TweenAlpha tweenAlphaRight = m_spWindRight[ButtonIndex].GetComponent<TweenAlpha>();
		tweenAlphaRight.enabled = enable;
		tweenAlphaRight.ResetToBeginning();
	}

	/*******************************************
	 * Update Timer
	 */
	private void UpdateTimer()
	{
		// Keeps the previous value so the label is rewritten only when the remaining time changed
		// this frame.
		float fCurTime = m_CurTime;
		
		m_CurTime -= Time.deltaTime;
		if(m_CurTime <= 0f)
		{
			m_CurTime = 0f;

			// Reaching zero ends the round either way, and it counts as a win only if bonus time
			// was reached. Update then stops calling this method because m_IsGameOver is set.
			if (m_IsBonusTime)
			{
				InitGameResult(true);
			}
			else
			{
				InitGameResult(false);
			}
		}    

		// The warning sound plays once per countdown; Continue clears the flag so it can play
		// again.
		if (m_CurTime <= 5.0f && m_IsTimeWarningSound == false)
		{
			Sound.Play(Sound.SND.TIMEWARING);
			m_IsTimeWarningSound = true;
		}

		if (m_CurTime % 60f != fCurTime % 60f)
			SetTimeText();
	}
	
	/*******************************************
	 * Update Customer
	 */
	private void UpdateCustomer()
	{
		switch(m_CustomerAction)
		{
		case CUSTOMER_ACTION.Wait_0:
			{
				m_ChangeWaitTime += Time.deltaTime;
				// After 5 seconds in Wait_0, a roll of 0 to 9 chooses the next state: 6 to 9 gives
				// Wait_1, 0 to 3 gives Wait_2, and 4 or 5 replays Wait_0. Each of the first two
				// has a 4 in 10 chance.
				if (m_ChangeWaitTime >= 5f)
				{
					int value = Random.Range(0, 10);
					if (value >= 6)
					{
						SetCustomerAction(CUSTOMER_ACTION.Wait_1);
					}
					else if (value <= 3)
					{
						SetCustomerAction(CUSTOMER_ACTION.Wait_2);
					}
					else
					{
						SetCustomerAction(CUSTOMER_ACTION.Wait_0);
					}
				}
			}
			break;
		case CUSTOMER_ACTION.Wait_1:
		case CUSTOMER_ACTION.Wait_2:
		case CUSTOMER_ACTION.Fail:
		case CUSTOMER_ACTION.Success:
			{
				m_ChangeWaitTime += Time.deltaTime;
				// Every other animated state returns to Wait_0 after 2 seconds; Stop has no case
				// and stays as it is.
				if (m_ChangeWaitTime >= 2f)
				{
					SetCustomerAction(CUSTOMER_ACTION.Wait_0);
				}
			}
			break;
		}
	}

	/*******************************************
	 * Click Gold Button
	 */
	private void ClickGold_0()
	{
		// The wind effect plays first, then the sum is updated. When that press completes or
		// overshoots the amount, m_IsSumEffect is already set, so ThrowCoin throws nothing.
		EnableButtonEffect(0, true);
		ChangeGoldSum(0);
		// The coin count shrinks by the value scale. For example, in set 0 this button is worth
		// 500, so 500/100 throws 5 coins.
		ThrowCoin(0, GOLD_PRICE[m_GoldSet, 0]/100, 0);
	}
	
	private void ClickGold_1()
	{
		EnableButtonEffect(1, true);
		ChangeGoldSum(1);
		ThrowCoin(1, GOLD_PRICE[m_GoldSet, 1]/100, 0);
	}
	
	private void ClickGold_2()
	{
		EnableButtonEffect(2, true);
		ChangeGoldSum(2);
		// Middle buttons divide by 10 and use the second coin sprite; for example, 50 in set 0
		// throws 5 coins.
		ThrowCoin(2, GOLD_PRICE[m_GoldSet, 2]/10, 1);
	}
	
	private void ClickGold_3()
	{
		EnableButtonEffect(3, true);
		ChangeGoldSum(3);
		ThrowCoin(3, GOLD_PRICE[m_GoldSet, 3]/10, 1);
	}
	
	private void ClickGold_4()
	{
		EnableButtonEffect(4, true);
		ChangeGoldSum(4);
		// Small buttons throw one coin per unit of value and use the third coin sprite.
		ThrowCoin(4, GOLD_PRICE[m_GoldSet, 4], 2);
	}
	
	private void ClickGold_5()
	{
		EnableButtonEffect(5, true);
		ChangeGoldSum(5);
		ThrowCoin(5, GOLD_PRICE[m_GoldSet, 5], 2);
	}
	
	private void ClickGold_6()
	{
		EnableButtonEffect(6, true);
		ChangeGoldSum(6);
		ThrowCoin(6, GOLD_PRICE[m_GoldSet, 6], 2);
	}
	
	/*******************************************
	 * Change Gold Sum
	 */
	private void ChangeGoldSum(int Index)
	{
		// Presses are ignored before the ready animation ends, after game over and during the
		// one-second result effect.
		if (m_IsReady == false)
			return;
		
		if (m_IsGameOver == true)
			return;
		
		if (m_IsSumEffect == true)
			return;

		int CurPrice = GOLD_PRICE[m_GoldSet, Index];
		m_CurGoldSum += CurPrice;

		// Overshooting resets the sum to zero and keeps the same target, because m_IsSuccess stays
		// false for EndEffect. For example, a target of 37 with 30 already counted fails on a
		// press worth 10.
		if (m_CurGoldSum > m_CustomerGold)
		{
			m_IsSuccess = false;
			m_CurGoldSum = 0;

			SetCustomerAction(CUSTOMER_ACTION.Fail);
			m_spResult.enabled = true;
			m_spResult.spriteName = "reckoning_19";
			TweenScale tweenScale = m_spResult.GetComponent<TweenScale>();
			tweenScale.enabled = true;
			tweenScale.ResetToBeginning();
			TweenAlpha tweenAlpha = m_spResult.GetComponent<TweenAlpha>();
			tweenAlpha.enabled = true;
			tweenAlpha.ResetToBeginning();

			Invoke("EndEffect", 1.0f);

			m_IsSumEffect = true;
			Sound.Play(Sound.SND.COUNTMISS);
		}
		else if (m_CurGoldSum == m_CustomerGold)
		{
			m_IsSuccess = true;

			if (m_IsBonusTime == false)
			{
				++m_CurQuestionCount;
			
				// The last question switches to bonus time: the bonus sprite is shown, the
				// spotlight sweeps back and forth, and the question icons are hidden.
				if (m_CurQuestionCount >= m_TotalQuestionCount)
				{
					m_IsBonusTime = true;
					m_spBonusTime.renderer.enabled = true;

					Light spotLight = m_objCasherSpacePrefab.GetComponentInChildren<Light>();

					Hashtable hKey = new Hashtable ();
					hKey.Add ("x", m_spBonusTime.transform.position.x + m_spBonusTime.sprite.rect.right);
					hKey.Add ("loopType", iTween.LoopType.pingPong);
					hKey.Add ("easetype", iTween.EaseType.linear);
					hKey.Add ("time", 1);

					iTween.MoveTo(spotLight.gameObject, hKey);

					m_spQuestionBack.enabled = false;
					for (int i = 0; i < MAX_QUESTION; ++i)
					{
						m_spQuestion[i].enabled = false;
					}
				}

				// Flies a gold icon to the icon of the question just answered; m_CurQuestionCount
				// has already been raised, so the icon index is at least 0.
				StartFlyIcon(new Vector3(0f, 0f, 0f));
			}
			else
			{
				++m_BonusCount;
			}

			SetCustomerAction(CUSTOMER_ACTION.Success);
			
			m_spResult.enabled = true;
			m_spResult.spriteName = "reckoning_18";
			TweenScale tweenScale = m_spResult.GetComponent<TweenScale>();
			tweenScale.enabled = true;
			tweenScale.ResetToBeginning();
			TweenAlpha tweenAlpha = m_spResult.GetComponent<TweenAlpha>();
			tweenAlpha.enabled = true;
			tweenAlpha.ResetToBeginning();

			// EndEffect runs after one second, clears the lock, hides the result sprite and, on
			// success, draws the next customer.
			Invoke("EndEffect", 1.0f);

			m_IsSumEffect = true;
			Sound.Play(Sound.SND.COUNTGOOD);
		}

		SetGoldSumText();
	}

	void EndEffect()
	{
		m_IsSumEffect = false;

		m_spResult.enabled = false;

		// Only a correct answer resets the sum and draws a new amount; after an overshoot the
		// customer and target stay the same.
		if (m_IsSuccess)
		{
			m_CurGoldSum = 0;
			SetGoldSumText();
			ResetQuestion();
		}

		// All coins thrown for this customer are removed at once, whatever the result.
		for(int i = 0; i < m_listCoin.Count; ++i)
		{
			GameObject objCoin = m_listCoin[i];
			Destroy(objCoin);
		}
		m_listCoin.Clear();
	}

	/*******************************************
	 * Throw Coin
	 */
	private void ThrowCoin(int Index, int Count, int CoinType)
	{
		if (m_IsSumEffect == true)
			return;

		for (int i = 0; i < Count; ++i)
		{
			// Each coin is created in the cashier space, listed in m_listCoin for later cleanup
			// and drawn by the game camera.
			GameObject objCoinPrefab = (GameObject)Instantiate(Resources.Load("Over100/Prefabs/Casher/CasherCoin"));
			m_listCoin.Add(objCoinPrefab);
			objCoinPrefab.transform.parent = m_objCasherSpacePrefab.transform;
			exSprite objSprite = objCoinPrefab.GetComponent<exSprite>();
			objSprite.renderCamera = m_GameCamera;

			if (CoinType == 2)
			{
				objSprite.SetSprite(objSprite.atlas, objSprite.atlas.GetIndexByName("reckoning_9"), false);
			}
			else if (CoinType == 1)
			{
				objSprite.SetSprite(objSprite.atlas, objSprite.atlas.GetIndexByName("reckoning_10"), false);
			}

			objCoinPrefab.transform.position = m_ButtonPos[Index];

			// A three-point iTween path runs from the button to a random spot near the bottom. The
			// middle point sits halfway along x from the start and 100 units above the end, except
			// for button 3, where it is level with the end.
			Vector3[] arrPos = new Vector3[3];
			arrPos[0] = objCoinPrefab.transform.position;
			arrPos[0].z = 200f;
			arrPos[2].x = Random.Range(-150, 150);
			arrPos[2].y = Random.Range(-100, -150);
			// Each later coin gets a slightly smaller z, so the coins do not share one depth; for
			// example, the 50th coin in the list gets 199.5.
			arrPos[2].z = 200f - m_listCoin.Count / 100f;
			arrPos[1].x = arrPos[0].x / 2f;

			if (Index == 3)
				arrPos[1].y = arrPos[2].y;
			else
				arrPos[1].y = arrPos[2].y + 100f;

			arrPos[1].z = arrPos[0].z;

			Hashtable hKey = new Hashtable();
			hKey.Add("path", arrPos);
			hKey.Add("time", 0.5f);
			hKey.Add("easetype", iTween.EaseType.linear);
			iTween.MoveTo(objCoinPrefab, hKey);
		}

		Sound.Play(Sound.SND.COINBUTTON);
	}

	private void StartFlyIcon(Vector3 Position)
	{
		GameObject ui_Root = GameObject.Find("UI Root");
		GameObject RewardIcon = (GameObject)Instantiate(Resources.Load("Devil/Prefabs/Effect/RewardIcon"));
		RewardIcon.transform.parent = ui_Root.transform; 
		RewardIcon.transform.localScale = new Vector3(1f, 1f, 1f);
		
		Camera uiCamera = ui_Root.GetComponentInChildren<Camera>();
		// Maps the world point to the UI camera through viewport space, so the icon starts at the
		// matching spot on screen.
		Vector3 vPos = m_GameCamera.WorldToViewportPoint(Position);
		Vector3 worldPosition = uiCamera.ViewportToWorldPoint(vPos);
		RewardIcon.transform.position = new Vector3(worldPosition.x, worldPosition.y, 0f);
		
		UITexture uiTexture = RewardIcon.GetComponentInChildren<UITexture>();
		Extern.ChangeUITextures(uiTexture, "Devil/Textures/ProductIcon/icon_gold", 1f);

		UILabel uiLabel = RewardIcon.GetComponentInChildren<UILabel>();
		uiLabel.text = string.Empty;
		
		TweenPosition Tween = RewardIcon.AddComponent<TweenPosition>();
		Tween.from = RewardIcon.transform.localPosition;
		// Aims at the icon of the question just answered, which is why this runs only after
		// m_CurQuestionCount has been raised.
		Tween.to = m_spQuestion[m_CurQuestionCount - 1].transform.localPosition;
		Tween.delay = 0.1f;
		Tween.duration = 0.5f;
		Tween.style = UITweener.Style.Once;
		Tween.method = UITweener.Method.Linear;
		Tween.eventReceiver = gameObject;
		Tween.callWhenFinished = "EndFlyIcon";
		
		m_FlyIcon = RewardIcon;
	}

	private void EndFlyIcon()
	{
		Destroy(m_FlyIcon);

		// Lights up the answered question icon once the icon lands.
		m_spQuestion[m_CurQuestionCount - 1].color = new Color(1f, 1f, 1f);
	}

	private void InitGameResult(bool IsSuccess)
	{
		// Setting game over stops Update's timer and customer logic and turns Escape into closing
		// the result popup.
		m_IsGameOver = true;

		// Shows the ready-go animation again, since StopReady hid it, to play the clear or
		// gameover clip; the popup method hides it again once the clip's duration has passed.
		m_baReadyGo.renderer.enabled = true;

		if(IsSuccess)
		{
			SetCustomerAction(CUSTOMER_ACTION.Success);
			
			Sound.Play(Sound.SND.GAMEWIN);
			m_baReadyGo.Play("clear");

			float fTime = 1.0f / m_baReadyGo.animation["clear"].speed * m_baReadyGo.animation["clear"].length;
			Invoke("SuccessPopup", fTime);

			// Log an event with a string parameter.
			GoogleAnalyticsManager.GetPtr().LogEvent("미니게임", "계산", "성공" ,(long)1);
		}
		else
		{
			SetCustomerAction(CUSTOMER_ACTION.Fail);

			Sound.Play(Sound.SND.GAMEFAIL);
			m_baReadyGo.Play("gameover");

			float fTime = 1.0f / m_baReadyGo.animation["gameover"].speed * m_baReadyGo.animation["gameover"].length;
			Invoke("FailPopup", fTime);

			// Log an event with a string parameter.
			GoogleAnalyticsManager.GetPtr().LogEvent("미니게임", "계산", "실패" ,(long)1);
		}
	}

	/*******************************************
	 * Success Popup
	 */
	void SuccessPopup()
	{
		m_baReadyGo.renderer.enabled = false;

		GameObject objSuccessPopup = new GameObject("ResultSuccessRewardTypePopup");
		// The popup is created on a new GameObject and kept, so that Escape in Update can dismiss
		// it.
		m_SuccessPopup = (ResultSuccessRewardTypePopup)objSuccessPopup.AddComponent("ResultSuccessRewardTypePopup");
		m_SuccessPopup.Init();
	}

	/*******************************************
	 * Fail Popup
	 */
	void FailPopup()
	{
		m_baReadyGo.renderer.enabled = false;

		GameObject objFailPopup = new GameObject("ResultFailPopup");
		m_FailPopup = (ResultFailPopup)objFailPopup.AddComponent("ResultFailPopup");
		// The fail popup receives how many times Continue has already been used.
		m_FailPopup.Init(m_ContinueCount);
	}

	private void ClickPause()
	{
		m_IsPause = true;
		// Freezes the customer animation; CancelExit resumes it, and m_IsPause holds Update's game
		// logic.
		m_baCustomer.Stop();
		Extern.ConfirmBox(Extern.GetMsg("MINIGAME_PAUSE"), OkExit, CancelExit);
	}

	private void OkExit()
	{
		// Tears the scene down before reporting the result and ending the mini game through
		// WorldManager.
		Release();
		WorldManager.GetPtr().SendMartGameResultPacket();
		WorldManager.GetPtr().EndMiniGame();
	}

	private void CancelExit()
	{
		m_IsPause = false;
		m_baCustomer.Play();
	}

	/*
	 * Continue
	 */
	public void Continue()
	{
		// Restarts the countdown from the full limit and clears the game-over flag. The question
		// progress, sum, bonus state and bonus count are left as they were.
		m_IsGameOver = false;
		++m_ContinueCount;

		m_CurTime = m_MaxTime + 0.99f;
		m_IsTimeWarningSound = false;
		SetTimeText();

		SetCustomerAction(CUSTOMER_ACTION.Wait_0);
	}
}
