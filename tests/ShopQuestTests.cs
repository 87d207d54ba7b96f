// The shop, VIP, UFO trader, quests, chief mission, achievements, mail, login calendar and notice.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using SmoothMoves;
using UnityEngine;
using Xunit;

public class ShopQuestTests
{
	/// <summary>
	/// Local time in the format the saved account uses; the argument moves it, for example Now(16)
	/// is sixteen seconds ahead and Now(-5) five seconds ago.
	/// </summary>
	static string Now(double seconds = 0) { return DateTime.Now.AddSeconds(seconds).ToString("yyyy-MM-dd HH:mm:ss"); }

	/// <summary>
	/// Reads an int from player1's saved chief rather than the screen, so the assertions see what
	/// the server stored.
	/// </summary>
	static int Saved(Game game, string key) { return (int)game.Account("player1")["chief"][key]; }

	// a chief of level 5 (past the level tutorials, the UFO's level), who has had today's login reward unless `calendar`;
	// the notice of the entry is closed
	static Game Enter(Action<JsonObject> edit = null, bool calendar = false)
	{
		// The edit runs after the defaults set here, so a test can override any of them.
		Game game = Game.Village(a =>
		{
			a["chief"]["lv"] = 5;
			a["chief"]["exp"] = 100;
			// Building 123 is added at level 1 with an empty finish time, as a finished building.
			a["building"]["123"] = JsonNode.Parse("{\"building_id\":123,\"level\":1,\"finish\":\"\"}");
			if (calendar) a.Remove("daily_date");
			edit?.Invoke(a);
		});
		// Both Enter and LogIn close the notice, so each test starts with no box in the way.
		CloseNotice(game);
		return game;
	}

	// the saved player logs in again
	static void LogIn(Game game)
	{
		game.LogIn();
		CloseNotice(game);
	}

	// the entry's requests are answered when the notice comes (2 s after the village opens)
	static void CloseNotice(Game game)
	{
		game.Until(() => GameObject.Find("NoticeBoxBg") != null);
		// "wait 0.5" gives the box time to go before the next click.
		game.Run("click NoticeBoxBg/CancelBtn", "wait 0.5");
	}

	// the UFO's countdown (the merchant has one too)
	static bool UfoAlert()
	{
		// Searches every UITexture for icon_ufo under a building alert; the texture name tells the
		// UFO's countdown from the merchant's.
		return UnityEngine.Object.FindObjectsOfType(typeof(UITexture)).Cast<UITexture>()
			.Any(t => t.transform.parent.name == "BuildingAlert(Clone)" && t.mainTexture != null && t.mainTexture.name == "icon_ufo");
	}

	[Fact]
	public void GetGems()	// the China build's free gems (an ad, then SHOP_FREE_BUY), the day's last one, then none left
	{
		// left_date set to today with left_num 1 leaves one free purchase for today.
		using var game = Enter(a => { a["left_date"] = Now().Substring(0, 10); a["left_num"] = 1; });
		game.Run("click GetDiaBtn");
		Assert.Equal("shop_3", GameObject.Find("TabBtn_0").GetComponent<UIButton>().normalSprite);
		Assert.False(GameObject.Find("ShopGrid").transform.Find("cell_0").gameObject.activeSelf);	// only the last gem offer shows
		Assert.Equal("免费钻石(今日可领取1次)", Game.Label("ShopGrid/cell_1/ShopTitle"));

		game.Run("click shop_btn_1");
		game.Until(() => GameObject.Find("MsgBoxBg") != null);
		Assert.Equal(Extern.GetMsg("SUCCESS_BUY"), Game.Label("MsgBoxBg/Text"));
		// The chief starts with 100 gems, so the free offer gives 50.
		Assert.Equal(150, Saved(game, "dia"));
		Assert.Equal(0, (int)game.Account("player1")["left_num"]);
		Assert.Equal("150", Game.Label("Top_Interface/DiaCnt"));
		Assert.Equal("免费钻石(今日可领取0次)", Game.Label("ShopGrid/cell_1/ShopTitle"));

		// The second claim is refused with the limit message, and the gems stay at 150.
		game.Run("click OkBtn", "click shop_btn_1");
		Assert.Equal("今日购买钻石次数已达上限", Game.Label("MsgBoxBg/Text"));
		Assert.Equal(150, Saved(game, "dia"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ExchangeGems()	// also too few gems
	{
		using var game = Enter(a => a["chief"]["dia"] = 1);
		game.Run("click GoldPlus");
		Assert.Equal("shop_4", GameObject.Find("TabBtn_1").GetComponent<UIButton>().normalSprite);
		game.Run("click TabBtn_2", "click shop_btn_0");
		// Tab 2 exchanges gems for tickets; this offer costs the single gem the chief has.
		Assert.Equal("Buy 5 Tickets for 1 Gems?", Game.Label("MsgBoxBg/Text"));
		int tickets = Saved(game, "ticket");
		game.Run("click YesBtn");
		game.Until(() => GameObject.Find("OkBtn") != null);
		Assert.Equal(0, Saved(game, "dia"));
		Assert.Equal(tickets + 5, Saved(game, "ticket"));
		// The gold stays at 5000; the ticket exchange does not touch it.
		Assert.Equal(5000, Saved(game, "gold"));

		game.Run("click OkBtn", "click TabBtn_1", "click shop_btn_1", "click YesBtn", "wait 1");
		// The gold offer on tab 1 costs more than the 0 gems left, so it is refused and the gold
		// is unchanged.
		Assert.Equal(Extern.GetMsg("NOTENOUGHT_DIA"), Game.Label("MsgBoxBg/Text"));
		Assert.Equal(5000, Saved(game, "gold"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void VipBenefits()
	{
		using var game = Enter();
		game.Run("click DiaPlus", "click BenefitBtn");
		// The VIP box hides the shop by setting its alpha to 0 rather than removing it; closing
		// the box brings the alpha back to 1.
		Assert.Equal(0f, GameObject.Find("ShopBox(Clone)").GetComponent<UIPanel>().alpha);
		Assert.Equal("1", Game.Label("VipBoxBg/VipLv"));
		game.Run("click RightBtn");
		Assert.Equal("2", Game.Label("VipBoxBg/VipLv"));
		Assert.Equal("x" + Extern.m_Parse.GetVIPReward(2).DailyGem, Game.Label("VipBoxBg/DiaCnt"));
		// Two LeftBtn clicks from level 2 leave level 1, so the level does not go below 1.
		game.Run("click LeftBtn", "click LeftBtn");
		Assert.Equal("1", Game.Label("VipBoxBg/VipLv"));
		game.Run("click VipBoxBg/CancelBtn", "wait 1");
		Assert.Null(GameObject.Find("VipBoxBg"));
		Assert.Equal(1f, GameObject.Find("ShopBox(Clone)").GetComponent<UIPanel>().alpha);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void UfoTrader()	// the countdown, the landing, the gem offer's icon, a gem good bought
	{
		// The UFO opens 16 s after entry and closes 300 s after; product 1 sells 10 of item type 0
		// for 5 gems, product 2 one item 2001 for 10.
		using var game = Enter(a => a["ufo"] = JsonNode.Parse("{\"open\":\"" + Now(16) + "\",\"close\":\"" + Now(300) + "\",\"products\":[" +
			"{\"no\":1,\"gem\":5,\"item_type\":0,\"item_no\":0,\"item_count\":10}," +
			"{\"no\":2,\"gem\":10,\"item_type\":3,\"item_no\":2001,\"item_count\":1}]}"));
		// Before the open time only the countdown shows.
		Assert.True(UfoAlert());	// the countdown to the open time
		game.Until(() => GameObject.Find("Ufo(Clone)") != null);
		Assert.False(UfoAlert());
		// The "wait" animation means the landing is over and the UFO can be clicked.
		game.Until(() => GameObject.Find("Ufo(Clone)").GetComponent<BoneAnimation>().IsPlaying("wait"), 40);

		game.Run("click Ufo(Clone)");
		// Item type 0 shows the gem icon, so product 1 is the gem offer.
		Assert.Equal("icon_dia", GameObject.Find("UfoCell_1/Icon").GetComponent<UITexture>().mainTexture.name);
		game.Run("click ufo_store_1");
		game.Until(() => GameObject.Find("UfoBoxBg") == null);
		// 100 gems, less the price of 5, plus the 10 bought, gives 105.
		Assert.Equal(100 - 5 + 10, Saved(game, "dia"));
		Assert.Equal("105", Game.Label("Top_Interface/DiaCnt"));
		game.Until(() => GameObject.Find("Ufo(Clone)") == null, 30);	// it departs
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void StoryQuestReward()
	{
		// Quest 1 at state 2 with its count of 2 is ready to hand in.
		using var game = Enter(a => a["quest"]["1"] = JsonNode.Parse("{\"quest_id\":1,\"state\":2,\"count\":2}"));
		// quest_5 is the icon of a quest ready to hand in.
		Assert.Equal("quest_5", GameObject.Find("Grid/cell_1/StateIcon").GetComponent<UISprite>().spriteName);
		game.Run("click cell_1");
		Assert.Equal("<Bones>", Game.Label("MainQuestBoxBg/QuestTitle"));
		Assert.Equal("2/2", Game.Label("MainQuestBoxBg/Count"));
		game.Run("click AcceptBtn");
		game.Until(() => GameObject.Find("Grid/cell_2") != null);
		JsonObject account = game.Account("player1");
		// quest_done lists only quest 1.
		Assert.Equal(new[] { 1 }, account["quest_done"].AsArray().Select(x => (int)x));
		Assert.Equal(5050, (int)account["chief"]["gold"]);
		Assert.Equal(101, (int)account["chief"]["dia"]);
		// From the starting 5000 gold, 100 gems and 100 exp, the reward adds 50, 1 and 5.
		Assert.Equal(105, (int)account["chief"]["exp"]);
		// The row and box go only after the reply, so the test waits for both.
		game.Until(() => GameObject.Find("Grid/cell_1") == null && GameObject.Find("MainQuestBoxBg") == null);
		Assert.Equal("5,050", Game.Label("Top_Interface/GoldCnt"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void StoryQuestProgress()	// a hunt's harvest counts for "hunt a Manman" once it is collected
	{
		using var game = Enter(a =>
		{
			a["quest"] = JsonNode.Parse("{\"2\":{\"quest_id\":2,\"state\":1,\"count\":0}}");
			a["quest_done"] = JsonNode.Parse("[1]");
			a["building"]["107"] = JsonNode.Parse("{\"building_id\":107,\"level\":1,\"finish\":\"\"}");
			// Worker 1 hunts at building 107 for product 301 and finishes in 25 s.
			a["worker"]["1"]["building"] = 107;
			a["worker"]["1"]["product"] = 301;
			a["worker"]["1"]["finish_time"] = Now(25);
		});
		Assert.False(GameObject.Find("Grid/cell_2/StateIcon").GetComponent<UISprite>().enabled);
		// HARVEST_WAIT means the hunt is over and the harvest waits to be collected.
		game.Until(() => Extern.m_WorkerDic[1].m_CurMotion == WorkerMotion.HARVEST_WAIT, 40);
		game.Run("click Worker_1");
		// The count reaches the save only after the click, so collecting the harvest is what
		// counts.
		game.Until(() => (int)game.Account("player1")["quest"]["2"]["state"] == 2);
		Assert.Equal(1, (int)game.Account("player1")["quest"]["2"]["count"]);
		game.Until(() => GameObject.Find("Grid/cell_2/StateIcon").GetComponent<UISprite>().enabled);
		Assert.Equal("quest_5", GameObject.Find("Grid/cell_2/StateIcon").GetComponent<UISprite>().spriteName);
		game.Run("click cell_2");
		Assert.Equal("1/1", Game.Label("MainQuestBoxBg/Count"));
		Assert.True(GameObject.Find("AcceptBtn").GetComponent<UIButton>().isEnabled);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void DailyQuests()	// buying tickets counts; the ready quest pays its gems
	{
		using var game = Enter();
		UISprite mark = GameObject.Find("QuestMark").GetComponent<UISprite>();
		Assert.False(mark.enabled);
		game.Run("click GoldPlus", "click TabBtn_2", "click shop_btn_0", "click YesBtn");
		// Buying tickets makes daily quest 6 ready; the mark follows on screen a little later.
		game.Until(() => (int)game.Account("player1")["daily"]["quest"]["6"]["state"] == 2);
		game.Until(() => mark.enabled);
		game.Run("click OkBtn", "click ShopBoxBg/CloseBtn", "wait 1", "click DailyQuest");
		Assert.Equal("1/1", Game.Label("QuestGrid/cell_5/QuestCnt"));
		Assert.Equal("0/10", Game.Label("QuestGrid/cell_6/QuestCnt"));
		// cell_0's quest is not done, so its reward button stays disabled.
		Assert.False(GameObject.Find("QuestGrid/cell_0/RewardBtn").GetComponent<UIButton>().isEnabled);
		game.Run("click QuestCell_6");
		game.Until(() => (int)game.Account("player1")["daily"]["quest"]["6"]["state"] == 3);
		// 100 gems, less 1 for the tickets, plus 1 back.
		Assert.Equal(100, Saved(game, "dia"));	// 1 gem for the tickets, 1 back
		game.Until(() => Game.Label("QuestCell_6/DiaCnt") == "");
		Assert.Equal("daily_4", GameObject.Find("QuestCell_6").GetComponent<UIButton>().normalSprite);
		// With no ready quest left the mark is hidden again.
		Assert.False(mark.enabled);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void DailyQuestsRefreshOnce()	// at the refresh time the new quests are asked for once, not every frame
	{
		// The refresh is 20 s away and no daily quest is held yet.
		using var game = Enter(a => a["daily"] = JsonNode.Parse("{\"refresh\":\"" + Now(20) + "\",\"quest\":{}}"));
		game.Until(() => Extern.GetRemainderTimeFromSecond(QuestManager.GetPtr().m_RefreshTime) <= 1, 25);	// a second before (at 0 the game asks and moves it on in the same frame)
		// A set keeps each Request object once, though the same one is seen on many frames.
		var asked = new System.Collections.Generic.HashSet<GameObject>();
		game.Until(() =>
		{
			foreach (GameObject root in Engine.Roots) if (root.name == "Request") asked.Add(root);
			// The loop ends when the refresh time has moved on to tomorrow.
			return QuestManager.GetPtr().m_RefreshTime.Date == DateTime.Today.AddDays(1);
		});
		// One distinct Request object: the quests were asked for once.
		Assert.Single(asked);
		// The refresh brings 7 daily quests.
		Assert.Equal(7, QuestManager.GetPtr().m_DailyQuest.Count);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ChiefMission()	// hand in during the drive, the list of chiefs, the gems after it
	{
		using var game = Enter(a =>
		{
			a["resource"] = JsonNode.Parse("{\"1001\":10,\"1002\":10,\"1003\":10,\"1004\":10}");
			// The drive began 5 s ago and the chief has handed in 2 of 5.
			a["mission"] = JsonNode.Parse("{\"start_date\":\"" + Now(-5) + "\",\"my_count\":2,\"rewarded\":0}");
		});
		game.Run("click ChiefMission");
		Assert.Equal("2/5", Game.Label("Me_Apply_Cnt"));
		Assert.Equal("10", Game.Label("HaveCnt"));
		game.Run("click AcceptBtn");
		game.Until(() => Game.Label("Me_Apply_Cnt") == "3/5");
		Assert.Equal("0", Game.Label("HaveCnt"));
		// The four resources held 40; the hand-in took 10.
		Assert.Equal(30, game.Account("player1")["resource"].AsObject().Sum(p => (int)p.Value));
		game.Run("click TabBtn");
		game.Until(() => GameObject.Find("MissionChiefListBoxBg") != null);
		Assert.Equal("Rex", Game.Label("ChiefName"));
		Assert.Equal("3", Game.Label("ChiefGrid/cell_0/Cnt"));
		game.Run("click CancelBtn", "wait 1");

		game.Restart("player1", a => a["mission"]["start_date"] = Now(-125));	// the drive is over
		LogIn(game);
		game.Run("click ChiefMission");
		// The gem count comes from MissionManager, so the check does not depend on how it is
		// computed.
		int gems = MissionManager.GetPtr().GetRewardGemCnt();
		Assert.True(gems > 0);
		Assert.Equal("x" + gems, Game.Label("MissionRewardBoxBg/DiaCnt"));
		game.Run("click AcceptBtn");
		game.Until(() => GameObject.Find("MsgBoxBg") != null);
		Assert.Equal(100 + gems, Saved(game, "dia"));
		// rewarded 1 marks the mission reward as taken.
		Assert.Equal(1, (int)game.Account("player1")["mission"]["rewarded"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void Achievements()	// also a level's reward taken twice
	{
		using var game = Enter(null, true);	// the day's login counts
		game.Until(() => GameObject.Find("LoginRewardBoxBg") != null);
		game.Run("click LoginRewardBoxBg/CloseBtn", "wait 1");
		// HallAlert shows a reward waiting in the hall.
		Assert.NotNull(GameObject.Find("HallAlert(Clone)"));
		game.Run("wait 2", "click Building_101", "wait 0.5");
		// One row for each achievement in the dictionary.
		Assert.Equal(AchieveManager.GetPtr().m_AchieveDic.Count, GameObject.Find("AchieveGrid").transform.childCount);
		Assert.Equal("Daily login", Game.Label("AchieveGrid/cell_0/AchieveTitle"));
		int tickets = Saved(game, "ticket");
		game.Run("click AchieveCell_0");
		game.Until(() => GameObject.Find("MsgBoxBg") != null);
		Assert.Equal(tickets + 1, Saved(game, "ticket"));
		// Achievement 5 reaches level 1, and its button is disabled once taken.
		Assert.Equal(1, (int)game.Account("player1")["achievement"]["5"]["level"]);
		Assert.False(GameObject.Find("AchieveCell_0").GetComponent<UIButton>().isEnabled);
		game.Run("click OkBtn", "click AchieveBoxBg/CancelBtn", "wait 1");
		Assert.Null(GameObject.Find("HallAlert(Clone)"));

		// another device that has not seen the reward asks for it again
		foreach (string file in Directory.GetFiles(Engine.ResourcesRoot, "achieve_*.sav")) File.Delete(file);
		game.Restart();
		LogIn(game);
		game.Until(() => GameObject.Find("LoginRewardBoxBg") != null);
		game.Run("click LoginRewardBoxBg/CloseBtn", "wait 2", "click Building_101", "wait 0.5");
		// With the local files gone the button is enabled again, though the server has the reward
		// as taken.
		Assert.True(GameObject.Find("AchieveCell_0").GetComponent<UIButton>().isEnabled);
		game.Run("click AchieveCell_0");
		game.Until(() => GameObject.Find("MsgBoxBg") != null);	// the server's refusal
		// The tickets and level are unchanged, so the server refused the second claim.
		Assert.Equal(tickets + 1, Saved(game, "ticket"));
		Assert.Equal(1, (int)game.Account("player1")["achievement"]["5"]["level"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void Mail()	// a mail listed, not taken, is still in the box at the next start and taken then
	{
		// The first mail is marked new, which lights the NewPost sprite.
		using var game = Enter(a => a["post"][0]["new"] = 1);
		Assert.True(GameObject.Find("NewPost").GetComponent<UISprite>().enabled);
		game.Run("click PostBtn");
		game.Until(() => GameObject.Find("PostBoxBg") != null);
		// Opening the box clears the mark even though nothing was taken.
		Assert.False(GameObject.Find("NewPost").GetComponent<UISprite>().enabled);
		game.Run("click PostBoxBg/CloseBtn");
		game.Restart();
		LogIn(game);
		game.Run("click PostBtn");
		game.Until(() => GameObject.Find("PostBoxBg") != null);
		Assert.Equal("1", Game.Label("PostBoxBg/PostCnt"));
		// The mail holds 10 gems, so the chief ends with 110.
		Assert.Equal("x10", Game.Label("RewardIcon/RewardCnt"));
		game.Run("click ReceiveBtn");
		game.Until(() => GameObject.Find("MsgBoxBg") != null);
		// The account's post list is empty once the mail is taken.
		Assert.Empty(game.Account("player1")["post"].AsArray());
		Assert.Equal(110, Saved(game, "dia"));
		Assert.Equal("110", Game.Label("Top_Interface/DiaCnt"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void LoginCalendar()	// the day's reward doubled after the ad, and a second claim the same day
	{
		using var game = Enter(null, true);
		game.Until(() => GameObject.Find("LoginRewardBoxBg") != null);
		// 28 day cells; the box has two other children beside them.
		Assert.Equal(28, GameObject.Find("LoginRewardBoxBg").transform.childCount - 2);
		// Only day 1 can be claimed.
		Assert.True(GameObject.Find("1/CanRecive").GetComponent<UISprite>().enabled);
		Assert.False(GameObject.Find("2/CanRecive").GetComponent<UISprite>().enabled);
		game.Run("click 1/Back", "click DoubleBtn");
		game.Until(() => GameObject.Find("MsgBoxBg") != null, 5);
		// Day 1's single gem doubled to 2, so the chief goes from 100 to 102.
		Assert.Equal(string.Format(Extern.GetMsg("DAILY_REWARD_MSG"), 1, Extern.GetMsg("GEM"), 2), Game.Label("MsgBoxBg/Text"));
		Assert.Equal(102, Saved(game, "dia"));
		Assert.Equal("102", Game.Label("Top_Interface/DiaCnt"));
		// daily_date set to today marks the reward as taken.
		Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), (string)game.Account("player1")["daily_date"]);

		// A second claim with NormalBtn closes the box and gives nothing more.
		game.Run("click OkBtn", "click 1/Back", "click NormalBtn", "wait 1");
		Assert.Null(GameObject.Find("LoginRewardBoxBg"));
		Assert.Equal(102, Saved(game, "dia"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void Notice()
	{
		// Game.Village is used directly, so the notice is not closed for the test.
		using var game = Game.Village(a => a.Remove("daily_date"));	// a new chief's first entry
		game.Until(() => GameObject.Find("NoticeBoxBg") != null);
		// The colour tags are part of the label's text.
		Assert.Equal("[FFFF00]Welcome to the Jurassic village![-]", Game.Label("NoticeBoxBg/Notice"));
		Assert.Equal("title_notice_en", GameObject.Find("NoticeBoxBg/BoxTitle").GetComponent<UISprite>().spriteName);
		game.Run("click NoticeBoxBg/CancelBtn", "wait 1");
		Assert.Null(GameObject.Find("NoticeBoxBg"));
		Assert.Empty(Engine.Exceptions);
	}
}
