// Drives the game as the host program does: the server stand-in on a free port with an accounts folder of its own,
// the host in-process, the typed commands of README.md.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]	// the engine's state is static

public sealed class Game : IDisposable
{
	public static readonly string[] SignUp = { "wait 3.5", "click Title", "click SignBtn", "type Sign/InputUsernameBg player1",
		"type Sign/InputPasswardBg secret1", "type Sign/InputPasswardAgainBg secret1", "click okBtn" };
	public static readonly string[] NameChief = { "type InputName Rex", "click OkBtn" };

	public readonly string Data = Directory.CreateTempSubdirectory("game-tests-").FullName;
	GameServer.Server m_Server;
	public Host Host;

	public Game()
	{
		// Without this, a tutorial or setting finished in an earlier test would carry over.
		foreach (string file in Directory.GetFiles(Engine.ResourcesRoot, "*.sav")) File.Delete(file);	// the game's own config
		Restart();
	}

	// a new start of the program: the server reads its saved accounts again (`edit` changes one first), the game starts at the logo
	public void Restart(string user = null, Action<JsonObject> edit = null)
	{
		// Stops the old server first, so its thread cannot overwrite the edited file.
		m_Server?.Stop();
		if (edit != null)
		{
			// Needs `user` and that account's saved file whenever `edit` is given.
			JsonObject account = Account(user);
			edit(account);
			File.WriteAllText(Path.Combine(Data, user + ".json"), account.ToJsonString());
		}
		m_Server = new GameServer.Server(Engine.ResourcesRoot, Data);
		// Port 0 lets the system choose a free port; the host connects to the one Start returns.
		Host = new Host(m_Server.Start(0));
		Host.Start();
	}

	// player1's village as the server saves a new account once its chief is named Rex (with `others` beside it), the day's login
	// reward taken (a test removes daily_date for it); `edit` changes it for the test, then the program starts and logs in
	public static Game Village(Action<JsonObject> edit, params JsonObject[] others) { return Village(edit, true, others); }

	// `zoomed` false: logged in while the camera's opening zoom still runs
	public static Game Village(Action<JsonObject> edit, bool zoomed, params JsonObject[] others)
	{
		var game = new Game();
		JsonObject a = NewAccount("player1", "Rex");
		edit(a);
		// Files are named after the username, the name Account reads. player1 is written last.
		foreach (JsonObject account in others.Append(a)) File.WriteAllText(Path.Combine(game.Data, account["username"] + ".json"), account.ToJsonString());
		game.Restart();
		game.LogIn(zoomed);
		return game;
	}

	// an account as the server stand-in makes it (password secret1), once its chief is named
	public static JsonObject NewAccount(string user, string chief)
	{
		var buildings = new JsonObject();
		// The five buildings a new account starts with.
		foreach (int id in new[] { 101, 102, 103, 128, 131 }) buildings[id.ToString()] = new JsonObject { ["building_id"] = id, ["level"] = 1, ["finish"] = "" };
		return new JsonObject
		{
			["username"] = user, ["password"] = "secret1", ["guid"] = Guid.NewGuid().ToString(), ["named"] = 1,
			["chief"] = new JsonObject { ["lv"] = 1, ["exp"] = 0, ["gold"] = 5000, ["dia"] = 100, ["ticket"] = 10, ["ticket_update"] = At(600),
				["name"] = chief, ["user_id"] = user, ["v_point"] = 0, ["v_count"] = 0, ["bonus_expire_date"] = "" },
			["adv_expiretime"] = 0, ["dragon_times"] = 0, ["tool_times"] = 0, ["gold_mine"] = At(0),
			["post"] = new JsonArray(new JsonObject { ["post_id"] = "1", ["msg_id"] = 0, ["expire_date"] = At(30 * 86400), ["reward_type"] = 0, ["reward_count"] = 10, ["new"] = 1 }),
			["building"] = buildings,
			["worker"] = new JsonObject { ["1"] = new JsonObject { ["worker_id"] = 1, ["hp"] = 100, ["building"] = 131, ["product"] = 0, ["tool"] = 0, ["finish_time"] = "" } },
			["quest"] = new JsonObject { ["1"] = new JsonObject { ["quest_id"] = 1, ["state"] = 0, ["count"] = 0 } },
			["quest_done"] = new JsonArray(), ["daily_date"] = At(0).Substring(0, 10),
			["buff"] = new JsonObject { ["date"] = At(0).Substring(0, 10), ["buff_id"] = 0 }	// no day's buff (a test sets one)
		};
	}

	static string At(double seconds) { return DateTime.Now.AddSeconds(seconds).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }

	// player1 logs in from the title once it is ready, into the village, and the camera's intro zoom is over (a tap stays in place;
	// `zoomed` false: it still runs)
	public void LogIn(bool zoomed = true)
	{
		Until(() => Application.loadedLevelName == "Title" && Label("Info") == Extern.GetMsg("PLAY_GAME"), 30);
		Run("click Title", "type Login/InputUsernameBg player1", "type Login/InputPasswardBg secret1", "click LoginBtn");
		Until(InVillage, 60);
		// 350 is the camera size once the opening zoom has ended.
		if (zoomed) Until(() => Camera.main.orthographicSize == 350f, 60);
	}

	public void Run(params string[] commands)
	{
		// The host answers "" for a command that ran; any other text is its error and fails the
		// test.
		foreach (string command in commands) Assert.Equal("", Host.Run(command));
	}

	// runs frames until `done` holds (at most `seconds`)
	public void Until(Func<bool> done, float seconds = 20)
	{
		var clock = Stopwatch.StartNew();
		// The condition is checked before each frame, so one that already holds runs no frame. The
		// limit is wall-clock time, not a count of frames.
		while (!done()) { Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out"); Host.Frame(); }
	}

	// the village is built and the loading clouds are gone
	public static bool InVillage()
	{
		var world = UnityEngine.Object.FindObjectOfType(typeof(WorldManager)) as WorldManager;
		return world != null && world.m_StopCloudEffect && GameObject.Find("Cloud") == null;
	}

	public static string Label(string name) { return GameObject.Find(name).GetComponent<UILabel>().text; }

	// the saved account (read again while the server's thread is still writing it)
	public JsonObject Account(string user)
	{
		// Retries 20 times, 50 ms apart (about one second); the next failure is thrown.
		for (int i = 0; ; i++)
			try { return JsonNode.Parse(File.ReadAllText(Path.Combine(Data, user + ".json"))).AsObject(); }
			catch (Exception e) when (i < 20 && (e is JsonException || e is IOException)) { Thread.Sleep(50); }
	}

	public void Dispose()
	{
		m_Server.Stop();
		// The server is stopped first, so no account file is still open when the folder is
		// deleted.
		Directory.Delete(Data, true);
	}
}
