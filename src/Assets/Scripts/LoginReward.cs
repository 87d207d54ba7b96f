/*
 * Shows a 28-day attendance calendar. InitLoginReward clears the popup list, builds the box from a
 * prefab and lays out one cell per DailyReward in a 4×7 grid, marking which day can be claimed.
 * Clicking the claimable cell opens a LoginReceiveTypeBox. ReceiveLoginReward records the claim in
 * Extern.m_Config, PlayReceiveReward and ScaleMark then animate that day's mark, and ShowMsgBox
 * reports the reward. Close leads to DeleteLoginRewardBox, which also clears WorldManager's
 * m_LoginRewardPopup.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoginReward : MonoBehaviour {

	private GameObject  m_BoxObj         	= null;
	private GameObject  m_BoxBgObj       	= null;
	private UISprite    m_Mark				= null;
	private UISprite    m_canReceive        =null;

	/// <summary>
	/// Set by ReceiveLoginReward and read by ShowMsgBox after the animation to look up the reward.
	/// </summary>
	private int			m_Day				= 0;

	void Start () {
		
	}

	void Update () {
		
	}
	
	//	외부 함수 호출
	public void InitLoginReward(int day)
	{
		// Existing popups are deleted before this box adds itself to the list.
		Extern.DeletePopupList();
		
		GameObject goRoot = GameObject.Find("UI Root");
		m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Event/LoginRewardBox")) as GameObject;
		m_BoxObj.name               = "LoginRewardBox";
		m_BoxObj.transform.parent 	= goRoot.transform;
		m_BoxObj.transform.localScale 	= new Vector3(1, 1, 1);
		
		m_BoxBgObj = GameObject.Find("LoginRewardBoxBg");
		Extern.AppearBox(m_BoxBgObj);
		Extern.AddPopupList(m_BoxObj);
		
		
		LocalizationImg();
		InitButton();
		
		// Maps day into 1..28 so the calendar repeats every 28 days: 0 gives 1, 27 gives 28, 28
		// gives 1, 30 gives 3.
		int posDay = (day % 28) + 1;
		
		InsertCell(posDay);
		
		// The analytics event carries the raw day, not the wrapped posDay.
		GoogleAnalyticsManager.GetPtr().LogScreen("출석체크 화면");
		GoogleAnalyticsManager.GetPtr().LogEvent("출석체크", day + "일차:", string.Empty, 1);
	}
	
	public void ReceiveLoginReward(int day)
	{
		// The date in "yyyy-MM-dd" form and the day are saved first; m_Day must be set before
		// ShowMsgBox runs at the end of the tween.
		Extern.m_Config.SetDay(Extern.GetCurTime().ToString("yyyy-MM-dd"));
        Debug.LogError("领取日常奖励的天数：" + day);
        Extern.m_Config.SetDailyRewardDay(day);
		m_Day = day;
		
		PlayReceiveReward(day);
	}
	
	void LocalizationImg()
	{
		UISprite[] spList = m_BoxObj.GetComponentsInChildren<UISprite>();
		foreach(UISprite sp in spList)
		{
			if(sp.name.Equals("BoxTitle")){
				sp.spriteName = "calendar_" + Extern.GetLanguage();
			}
		}
	}
	
	void InitButton()
	{
		// Runs before InsertCell, so the cell buttons created there are not yet present when the
		// first UIButton is taken as the close button.
		UIButton button = m_BoxObj.GetComponentInChildren<UIButton>();
		EventDelegate ed = new EventDelegate(Close);
		EventDelegate.Add(button.onClick, ed);
	}
	
	public void Close()
	{
		if(m_BoxBgObj != null){
			Extern.DisAppearBox(m_BoxBgObj, gameObject, "DeleteLoginRewardBox");
		}
	}
	
	void DeleteLoginRewardBox()
	{	
		WorldManager.GetPtr().CheckLevelTutorial();
		WorldManager.GetPtr().m_LoginRewardPopup = null;
		
		Extern.RemovePopupList(m_BoxObj);
		Destroy(m_BoxObj);
		Destroy(gameObject);
	}
	
	void InsertCell(int day)
	{
		List<DailyReward> list = Extern.m_Parse.GetDailyRewardList();
		
		// The reward list needs at least 28 entries. With index = j + i*7 and position x = -350 +
		// 115j, y = 160 - 115i, the pair i=1, j=2 takes entry 9 at (-120, 45).
		for(int i=0; i<4; i++)
		{
			for(int j=0; j<7; j++)
			{
				int index = j + (i * 7);
				DailyReward reward = list[index];

				int startPosX = -350;
				int startPosY = 160;
				
				GameObject cell = Instantiate(Resources.Load("Devil/Prefabs/Event/LoginRewardCell")) as GameObject;
				cell.transform.parent = m_BoxBgObj.transform;
				cell.transform.localScale = new Vector3(1, 1, 1);
				cell.transform.localPosition = new Vector3(startPosX + (j * 115), startPosY - (i * 115), 0);
				// Naming the cell after its day lets PlayReceiveReward find "<day>/Mark" under the
				// background.
				cell.name = reward.Day.ToString();
				
				UILabel[] lbList = cell.GetComponentsInChildren<UILabel>();
				foreach(UILabel lb in lbList){
					if(lb.name.Equals("Day")){
						lb.text = reward.Day + "[BE935C] Day[-]"; 
					}
					if(lb.name.Equals("Count")){
						lb.text = "x" + reward.RewardCount;
					}
				}
				
				UISprite[] spList = cell.GetComponentsInChildren<UISprite>();
				foreach(UISprite sp in spList)
				{
					if(sp.name.Equals("Icon")){
						switch(reward.RewardType){
						case DailyRewardItems.GEM: sp.spriteName = "icon_dia"; break;
						case DailyRewardItems.GOLD: sp.spriteName = "icon_gold"; break;
						case DailyRewardItems.TICKET: sp.spriteName = "mini_icon"; break;
						}
					}
					// Only the cell whose Day equals the passed day gets the click handler and
					// keeps its CanRecive sprite, which is stored in m_canReceive for ScaleMark to
					// hide. If no Day matches, m_canReceive stays null.
					if(sp.name.Equals("Back") && reward.Day == day){
						UIButton button = sp.transform.GetComponent<UIButton>();
						EventDelegate ed = new EventDelegate(ShowReceiveDaily);
						EventDelegate.Add(button.onClick, ed);
					}
					if(sp.name.Equals("CanRecive")){
						if(reward.Day != day)
						{
							sp.enabled = false;
						}
						else
						{
                            m_canReceive = sp;
						}
					}
					
					// Marks stay only on days before the current one: with day 5, days 1 to 4 show
					// marks.
					if(sp.name.Equals("Mark") && reward.Day >= day ){
						sp.enabled = false;
					}
				}
			}
		}
	}
	
		
	public void PlayReceiveReward(int day)
	{
		UISprite mark = m_BoxBgObj.transform.Find(day.ToString() + "/Mark").GetComponent<UISprite>();
		mark.enabled = false;
		m_Mark = mark;
		
		// The mark hidden just above reappears in ScaleMark half a second later.
		Invoke("ScaleMark", 0.5f);
		
		UIPanel panel = m_Mark.parent.gameObject.GetComponent<UIPanel>();
		// Raises by one the depth of the UIPanel on the mark's parent.
		panel.depth++;
	}
	
	void ShowReceiveDaily()
	{
        Debug.LogError("该弹领取方式面板了");
        GameObject obj = new GameObject("LoginReceiveTypeBox");
		LoginReceiveTypeBox box = (LoginReceiveTypeBox)obj.AddComponent("LoginReceiveTypeBox");
		box.InitLoginReceiveTypeBox();
    }
	
	void ScaleMark()
	{
		m_Mark.enabled = true;
		m_canReceive.enabled = false;
		// The tween runs 0.5 s with this curve as its factor from zero to full scale, so the mark
		// starts at twice its size, dips to 0.8 halfway and settles at 1; ShowMsgBox runs when it
		// finishes.
		AnimationCurve curve = new AnimationCurve(new Keyframe(0f, 2f, 2f, 2f), new Keyframe(0.5f, 0.8f, 0.8f, 1f), new Keyframe(1f, 1f, 1f, 0f));
		
		TweenScale tweenScale = m_Mark.gameObject.AddComponent<TweenScale>();
		tweenScale.from = new Vector3(0, 0, 0);
		tweenScale.to = new Vector3(1, 1, 1);
		tweenScale.duration = 0.5f;
		tweenScale.animationCurve = curve;
		tweenScale.eventReceiver = gameObject;
		tweenScale.callWhenFinished = "ShowMsgBox";
	}
	
	void ShowMsgBox()
	{
		string itemRewardType = string.Empty;
		
		DailyReward dr = Extern.m_Parse.GetDailyReward(m_Day);
		
		switch(dr.RewardType)
		{
		case DailyRewardItems.GEM: itemRewardType = Extern.GetMsg("GEM"); break;
		case DailyRewardItems.GOLD: itemRewardType = Extern.GetMsg("GOLD"); break;
		case DailyRewardItems.TICKET: itemRewardType = Extern.GetMsg("TICKET"); break;
		}
		
		int cnt = dr.RewardCount;
		
		// The reward count is doubled when WorldManager's playLoginAd is set, e.g. 50 becomes 100,
		// before the day, item name and count fill the message.
		if(WorldManager.GetPtr().playLoginAd)
		{
			cnt = cnt * 2;
		}
		string str = string.Format(Extern.GetMsg("DAILY_REWARD_MSG"), dr.Day, itemRewardType, cnt);
		
		Extern.OkBox(str);
	}
}
