// Google Play and WeChat sign-in, the Facebook box, the options, the local push and the ads.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class ServicesTests
{
	// what the game writes to the log while it is open (Debug.Log goes to standard output)
	sealed class Log : IDisposable
	{
		/// <summary>
		/// Console.Out as it was when the log opened; Dispose puts it back, so a log must be
		/// disposed before anything expects the console again.
		/// </summary>
		readonly TextWriter m_Out = Console.Out;
		/// <summary>
		/// Collects everything written while this log is the console's writer; Text reads it
		/// without clearing, so a test sees all output since the log opened.
		/// </summary>
		readonly StringWriter m_Text = new StringWriter();
		/// <summary>
		/// Only output after `new Log()` is caught; in AdMob the log opens before the Game, so the
		/// title's ad lines are in it.
		/// </summary>
		public Log() { Console.SetOut(m_Text); }
		public string Text { get { return m_Text.ToString(); } }
		public void Dispose() { Console.SetOut(m_Out); }
	}

	// Rex at level 3 (no level tutorial, no UFO), the day's login reward taken unless `daily`
	static Game Village(bool daily = false) { return Game.Village(a => { a["chief"]["lv"] = 3; if (daily) a.Remove("daily_date"); }); }

	/// <summary>
	/// The button's idle sprite; the tests read the sign-in state from it, "g_login" when signed
	/// out and "g_logout" when signed in.
	/// </summary>
	static string Sprite(string button) { return GameObject.Find(button).GetComponent<UIButton>().normalSprite; }

	[Fact]
	public void GooglePlaySignIn()
	{
		using var game = new Game();
		// The title shows its play message once its start-up is done, so the buttons can be
		// clicked from here on.
		game.Until(() => Application.loadedLevelName == "Title" && Game.Label("Info") == Extern.GetMsg("PLAY_GAME"));
		Assert.Equal("g_login", Sprite("Login"));
		game.Run("click Login");
		Assert.Equal("g_logout", Sprite("Login"));
		Assert.Equal("g_controller", Sprite("Controller"));

		game.Restart();	// config.sav keeps the choice: the next start signs in by itself once the data is read
		game.Until(() => Application.loadedLevelName == "Title" && Game.Label("Info") == Extern.GetMsg("PLAY_GAME"));
		// m_Google is 1 after the restart, so the choice was read back from the saved config, not
		// kept in memory.
		Assert.Equal(1, Extern.m_Config.m_Google);
		Assert.Equal("g_logout", Sprite("Login"));
		using (var log = new Log())
		{
			// The achievements button only writes to the log in this run, so the test checks that
			// the call was made while signed in.
			game.Run("click Achievement");
			Assert.Contains("GooglePlay achievements: ", log.Text);
		}

		game.Run("click Login");
		Assert.Equal("g_login", Sprite("Login"));
		// Signing out also marks the controller sprite with "_x".
		Assert.Equal("g_controller_x", Sprite("Controller"));
		game.Restart();
		game.Until(() => Application.loadedLevelName == "Title" && Game.Label("Info") == Extern.GetMsg("PLAY_GAME"));
		Assert.Equal("g_login", Sprite("Login"));
		// Engine.Exceptions gathers the exceptions raised in the game's code during the run; every
		// test ends by asserting it is empty.
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void WeChatSignIn()
	{
		// The sign-in reads its id from this variable; it is set for the whole process, so the
		// finally clears it even when an assertion fails.
		Environment.SetEnvironmentVariable("WECHAT_UNIONID", "o6_bmjrPTlm6_2sgVt7hMZOPfL2M");
		try
		{
			using var game = new Game();
			// "wait 3.5" lets the title finish before its buttons are clicked.
			game.Run("wait 3.5", "click Title", "click WechatBtn");	// the first sign-in makes the account and names a chief
			game.Until(() => GameObject.Find("ProfileBoxBg") != null);
			game.Run("type InputName Wei", "click OkBtn");
			game.Until(Game.InVillage);
			// The account is stored under the id with a "wechat-" prefix.
			Assert.Equal("Wei", (string)game.Account("wechat-o6_bmjrPTlm6_2sgVt7hMZOPfL2M")["chief"]["name"]);

			game.Restart();	// the second reaches the village
			game.Run("wait 3.5", "click Title", "click WechatBtn");
			// Waiting for WorldMap before the village shows that the second sign-in went straight
			// on, without the naming box.
			game.Until(() => Application.loadedLevelName == "WorldMap");
			game.Until(Game.InVillage);
			Assert.Equal("Wei", Game.Label("Top_Interface/Name"));
			// A single JSON file in the data folder means the second sign-in reused the account
			// made the first time.
			Assert.Single(Directory.GetFiles(game.Data, "*.json"));
			Assert.Empty(Engine.Exceptions);
		}
		finally
		{
			Environment.SetEnvironmentVariable("WECHAT_UNIONID", null);
		}
	}

	[Fact]
	public void FaceBookBox()
	{
		using var game = Village();
		game.Run("click Setup", "click FaceBookBtn");
		// The options box is gone once the Facebook box opens.
		Assert.Null(GameObject.Find("OptionBoxBg"));
		// The text names the saved chief and level, here Rex at level 3 as Village() sets them.
		Assert.Equal("Load the village of Rex (level 3)?", Game.Label("FaceBookBoxBg/ExplainText"));
		Assert.Equal(Extern.GetMsg("ALERT_FACEBOOK"), Game.Label("FaceBookBoxBg/AlertText"));
		game.Run("click FaceBookBoxBg/CancelBtn");
		// The box closes over time, so the test waits instead of asserting at once.
		game.Until(() => GameObject.Find("FaceBookBoxBg") == null);
		game.Run("click Setup", "click FaceBookBtn", "click FaceBookBoxBg/SaveBtn");
		game.Until(() => GameObject.Find("FaceBookBoxBg") == null);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void Options()
	{
		using var game = Village();
		// town_SND exists only while the village music plays.
		Assert.NotNull(GameObject.Find("town_SND"));	// the village's music
		game.Run("click Setup");
		Assert.Equal("ON", Game.Label("MusicState"));
		game.Run("click MusicBtn", "click SoundBtn");
		Assert.Equal("OFF", Game.Label("MusicState"));
		Assert.Equal("OFF", Game.Label("SoundState"));
		// The alarm stays on here; LocalPush is the test that turns it off.
		Assert.Equal("ON", Game.Label("AlarmState"));

		game.Restart();	// read back from config.sav: no music in the village
		game.LogIn();
		Assert.Equal(0, Extern.m_Config.m_Music);
		Assert.Equal(0, Extern.m_Config.m_Sound);
		// With music off in the config, the village starts without its music object.
		Assert.Null(GameObject.Find("town_SND"));
		game.Run("click Setup");
		Assert.Equal("OFF", Game.Label("MusicState"));
		game.Run("click MusicBtn");
		Assert.Equal("ON", Game.Label("MusicState"));
		Assert.NotNull(GameObject.Find("town_SND"));
		// Two clicks stop the music and start it again; exactly one AudioSource shows the replay
		// added no second source.
		game.Run("click MusicBtn", "click MusicBtn");	// stopped and played again: still the one music
		Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void LocalPush()	// the gold mine's collect sets the push for when it is full; with the alarm off nothing is sent
	{
		// A mine last collected 180 seconds ago; the helper is a function so the restart below can
		// take a fresh time.
		static string Mine() { return DateTime.Now.AddSeconds(-180).ToString("yyyy-MM-dd HH:mm:ss"); }
		using var game = Game.Village(a => { a["chief"]["lv"] = 3; a["gold_mine"] = Mine();
			// Building 133 is added at level 1 with an empty finish time, as a finished building,
			// so "Building_133" can be clicked.
			a["building"]["133"] = JsonNode.Parse("{\"building_id\":133,\"level\":1,\"finish\":\"\"}"); });
		string Collect()
		{
			game.Until(() => GameObject.Find("BuildingStorage(Clone)") != null);
			// The log covers only this collect, so any push call in the returned text comes from
			// it.
			using var log = new Log();
			game.Run("click Building_133", "click NormalBtn");
			// The chief's 5,000 gold plus the mine's take shows as 5,180; waiting on the label
			// means the collect's reply has come back.
			game.Until(() => Game.Label("Top_Interface/GoldCnt") == "5,180");
			return log.Text;
		}
		// The push goes out through a static call, and its text, title and arguments are matched
		// in full.
		Assert.Contains("CallStatic SetLocalPush(The gold mine is full., Jurassic Village, The gold mine is full., 960, 0)", Collect());
		game.Run("click Setup", "click AlarmBtn");
		Assert.Equal("OFF", Game.Label("AlarmState"));
		// The edit resets the gold to 5000 and the mine's time, so the second collect again ends
		// at 5,180 and Collect's wait still holds.
		game.Restart("player1", a => { a["chief"]["gold"] = 5000; a["gold_mine"] = Mine(); });
		game.LogIn();
		// The alarm choice survived the restart, so this collect sends no push.
		Assert.DoesNotContain("SetLocalPush", Collect());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void FasterHunting()
	{
		using var game = Village();
		// GetAdjustTime(30) gives 22 without the speed-up and 14 while it lasts.
		Assert.Equal(22, Extern.GetAdjustTime(30));
		game.Run("click HuntSpeedUp");
		Assert.NotNull(GameObject.Find("SpeedUpBg/OkBtn"));
		Assert.Null(GameObject.Find("SpeedUpBg/OkBtn1"));
		game.Run("click SpeedUpBg/OkBtn");
		Assert.Null(GameObject.Find("SpeedUpBg"));
		// The label counts down from 30m0s, so either form shows the speed-up has begun.
		game.Until(() => Game.Label("Label_SpeedUp").StartsWith("29m") || Game.Label("Label_SpeedUp") == "30m0s");
		// The saved expiry lies 1790 to 1800 seconds after now: thirty minutes, less up to ten
		// seconds of run time.
		Assert.InRange((int)game.Account("player1")["adv_expiretime"] - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 1790, 1800);
		Assert.Equal(14, Extern.GetAdjustTime(30));	// hunting is shorter meanwhile

		// OkBtn1 takes the place of OkBtn.
		game.Run("click HuntSpeedUp");	// while it lasts, the box offers the other button
		Assert.Null(GameObject.Find("SpeedUpBg/OkBtn"));
		Assert.NotNull(GameObject.Find("SpeedUpBg/OkBtn1"));
		game.Run("click SpeedUpBg/CancelBtn");
		Assert.Null(GameObject.Find("SpeedUpBg"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void AdDoubledReward()
	{
		using var game = Village(daily: true);
		int gems = (int)game.Account("player1")["chief"]["dia"];
		game.Until(() => GameObject.Find("1/Back") != null);	// the calendar opens 2 s after the village
		game.Run("click 1/Back", "click DoubleBtn");
		game.Until(() => GameObject.Find("MsgBoxBg") != null);
		// The reward count comes from the parsed table, so the check holds whatever the table
		// gives; the ad doubles it.
		int reward = Extern.m_Parse.GetDailyReward(1).RewardCount;
		Assert.Equal("Day 1: Gems x" + 2 * reward, Game.Label("MsgBoxBg/Text"));
		Assert.Equal(gems + 2 * reward, (int)game.Account("player1")["chief"]["dia"]);
		// A gem reward opens no gold-type box.
		Assert.Null(GameObject.Find("RewardGoldTypeBoxBg"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void AdMob()
	{
		using var log = new Log();
		using var game = new Game();
		game.Until(() => Application.loadedLevelName == "Title" && Game.Label("Info") == Extern.GetMsg("PLAY_GAME"));
		string unit = "InterstitialAd ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX ";
		string text = log.Text;
		// The ad unit must log loaded, then shown, then released, in that order; the whole log is
		// the assertion message, so a failure shows it.
		int loaded = text.IndexOf(unit + "loaded"), shown = text.IndexOf("interstitial ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX shown");
		Assert.True(loaded >= 0 && shown > loaded && text.IndexOf(unit + "released") > shown, text);
		// m_objAdmob is true while the ad object is held on the title.
		Assert.True(Extern.m_objAdmob);
		game.Run(Game.SignUp);
		game.Until(() => GameObject.Find("ProfileBoxBg") != null);
		game.Run(Game.NameChief);
		game.Until(() => Application.loadedLevelName == "WorldMap");
		Assert.False(Extern.m_objAdmob);	// released before the village
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TvAdForGems()
	{
		using var game = Village();
		int gems = WorldManager.GetPtr().m_Chief.m_Dia.INT;
		// The offer comes only after the ad cooldown, so this wait gets a longer limit.
		game.Until(() => GameObject.Find("MsgBoxBg") != null, 75);	// after ads_cooltime
		Assert.Equal("Watch a video for 34 gems?", Game.Label("MsgBoxBg/Text"));
		game.Run("click YesBtn");
		// Waiting on the label means the reward has reached the screen before the save is checked.
		game.Until(() => Game.Label("DiaCnt") == (gems + 34).ToString());
		Assert.Equal("You got Gems x34.", Game.Label("MsgBoxBg/Text"));
		Assert.Equal(gems + 34, (int)game.Account("player1")["chief"]["dia"]);
		// m_AdsCnt counts the ads watched, 1 after this one.
		Assert.Equal(1, Extern.m_Config.m_AdsCnt);
		Assert.Empty(Engine.Exceptions);
	}
}
