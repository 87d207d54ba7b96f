// The start of the game: logo, title, sign-up and log-in, a new chief, the village, the exit.
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own Game, drives it with scripted input and polling, and ends by checking
/// that Engine.Exceptions stayed empty.
/// </summary>
public class StartTests
{
	[Fact]
	public void LogoThenTitle()
	{
		// The game is disposed when the test returns, so no test reuses another's instance.
		using var game = new Game();
		// The clock starts right after the game does, so the elapsed time at Title measures how
		// long the Logo scene stayed, with slack for loading.
		var clock = Stopwatch.StartNew();
		Assert.Equal("Logo", Application.loadedLevelName);
		Assert.NotNull(Object.FindObjectOfType(typeof(LogoManager)));
		// Until keeps the game running until the condition holds.
		game.Until(() => Application.loadedLevelName == "Title");
		Assert.InRange(clock.Elapsed.TotalSeconds, 2.9, 8);	// the logo stays 3 s
		game.Until(() => Game.Label("Info") == Extern.GetMsg("PLAY_GAME"));	// the static data is parsed
		Assert.Equal("ver 1.01.00", Game.Label("Version"));
		Assert.Equal("title_en", GameObject.Find("Title").GetComponent<UISprite>().spriteName);
		// An empty list means no exception was recorded during the whole run.
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void SignUpAndLogIn()
	{
		using var game = new Game();
		game.Run(Game.SignUp);
		// A profile box with no login box means sign-up ended at the naming step.
		game.Until(() => GameObject.Find("ProfileBoxBg") != null);
		Assert.Null(GameObject.Find("LoginBoxBg"));
		game.Run(Game.NameChief);
		game.Until(Game.InVillage);
		Assert.Empty(Engine.Exceptions);

		// The second half relies on the account made above outliving Restart, because the log-in
		// below uses secret1 and expects the chief Rex.
		game.Restart();
		// The 3.5 s wait outlasts the 3 s logo before Title can be tapped, and only the password
		// is typed because the user name is already filled in.
		game.Run("wait 3.5", "click Title", "type Login/InputPasswardBg wrong12", "click LoginBtn");
		game.Until(() => GameObject.Find("MsgBoxBg") != null);
		Assert.Equal("用户名或者密码错误", Game.Label("MsgBoxBg/Text"));
		// A failed log-in leaves the game on Title.
		Assert.Equal("Title", Application.loadedLevelName);

		game.Run("click OkBtn", "type Login/InputPasswardBg secret1", "click LoginBtn");
		Assert.Equal("player1", GameObject.Find("Login/InputUsernameBg").GetComponent<UIInput>().value);
		game.Until(() => Application.loadedLevelName == "WorldMap");	// no profile box on the way
		game.Until(Game.InVillage);
		Assert.Equal("Rex", Game.Label("Top_Interface/Name"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void NameNewChief()
	{
		using var game = new Game();
		game.Run(Game.SignUp);
		game.Until(() => GameObject.Find("ProfileBoxBg") != null);
		// Before naming, the stored account still has named set to 0.
		Assert.Equal(0, (int)game.Account("player1")["named"]);
		game.Run(Game.NameChief);
		game.Until(() => Application.loadedLevelName == "WorldMap");
		// The stored account holds the name by the time WorldMap loads, but the client's chief is
		// checked only once the village is shown.
		Assert.Equal("Rex", (string)game.Account("player1")["chief"]["name"]);
		game.Until(Game.InVillage);
		Assert.Equal("Rex", WorldManager.GetPtr().m_Chief.m_szName);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void EnterVillage()
	{
		using var game = new Game();
		game.Run(Game.SignUp);
		game.Until(() => GameObject.Find("ProfileBoxBg") != null);
		game.Run(Game.NameChief);
		game.Until(Game.InVillage);

		// the server's village gets gold and gems of its own, a second worker, a pet, and the mart open with a guest
		game.Restart("player1", a =>
		{
			a["chief"]["gold"] = 1234;
			a["chief"]["dia"] = 56;
			a["worker"]["2"] = JsonNode.Parse("{\"worker_id\":2,\"hp\":100,\"building\":131,\"product\":0,\"tool\":0,\"finish_time\":\"\"}");
			a["pet"] = JsonNode.Parse("{\"1\":{\"pet_id\":1,\"next_time\":\"2099-01-01 00:00:00\"}}");
			foreach (int id in new[] { 122, 123 }) a["building"][id.ToString()] = JsonNode.Parse("{\"building_id\":" + id + ",\"level\":1,\"finish\":\"\"}");
			a["mart"] = JsonNode.Parse("{\"ship\":\"2099-01-01 00:00:00\",\"gold\":0,\"exp\":0,\"guest\":{\"g1\":{\"guest_id\":\"g1\",\"step\":0," +
				"\"guest_type\":0,\"wish\":{\"resource\":[{\"item\":1002,\"count\":1}],\"tool\":[],\"treasure\":[]},\"finish\":\"\"}}}");
		});
		// Nothing is typed, since the log-in fields keep the values from the earlier sign-up.
		game.Run("wait 3.5", "click Title", "click LoginBtn");
		game.Until(Game.InVillage);
		// The show command returns the visible labels as text, and gold appears with a thousands
		// separator, so 1234 reads 1,234.
		string shown = game.Host.Run("show");
		Assert.Contains("label Name: Rex", shown);
		Assert.Contains("label LvCnt: 1", shown);
		Assert.Contains("label GoldCnt: 1,234", shown);
		Assert.Contains("label DiaCnt: 56", shown);

		WorldManager world = WorldManager.GetPtr();
		// Every building id from 101 up to, but not including, MAX has a map object named after
		// it.
		for (int id = 101; id < (int)BuildingNames.MAX; id++)
			Assert.Equal("Building_" + id, world.m_BuildingDic[(BuildingNames)id].m_Obj.name);
		Assert.Equal(1, world.m_BuildingDic[BuildingNames.HARBOR].m_Lv);
		Assert.Equal(new[] { 1, 2 }, Extern.m_WorkerList.Select(w => w.m_ID).OrderBy(i => i));
		Assert.Equal("g1", MartManager.GetPtr().m_Guest.Single().m_ID);
		Assert.Equal(1, PetManager.GetPtr().m_PetList.Single().m_ID);
		// Five dinosaurs walk the field, although the account edits above add none.
		Assert.Equal(5, DinosaurManager.GetPtr().m_FieldDino.Count);
		foreach (string unit in new[] { "Worker_1", "Worker_2", "Guest_g1", "Pet_1(Clone)", "Dinosaur" }) Assert.NotNull(GameObject.Find(unit));
		Assert.Null(GameObject.Find("Cloud_Panel(Clone)"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ExitConfirmation()
	{
		using var game = new Game();
		// Escape, once the logo has passed, opens the exit message box.
		game.Run("wait 3.5", "key escape");
		Assert.Equal(Extern.GetMsg("EXIT_GAME"), Game.Label("MsgBoxBg/Text"));
		game.Run("click NoBtn");
		Assert.Null(GameObject.Find("MsgBoxBg"));
		// No closes the box without quitting, while Yes below sets Quit.
		Assert.False(game.Host.Quit);
		game.Run("key escape", "click YesBtn");
		Assert.True(game.Host.Quit);
		Assert.Empty(Engine.Exceptions);
	}
}
