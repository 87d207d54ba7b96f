// Drives the game as the host program does: the server stand-in on a free port with an accounts folder of its own,
// the host in-process, the typed commands of README.md.
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json.Nodes;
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
		foreach (string file in Directory.GetFiles(Engine.ResourcesRoot, "*.sav")) File.Delete(file);	// the game's own config
		Restart();
	}

	// a new start of the program: the server reads its saved accounts again (`edit` changes one first), the game starts at the logo
	public void Restart(string user = null, Action<JsonObject> edit = null)
	{
		m_Server?.Stop();
		if (edit != null)
		{
			JsonObject account = Account(user);
			edit(account);
			File.WriteAllText(Path.Combine(Data, user + ".json"), account.ToJsonString());
		}
		m_Server = new GameServer.Server(Engine.ResourcesRoot, Data);
		Host = new Host(m_Server.Start(0));
		Host.Start();
	}

	public void Run(params string[] commands)
	{
		foreach (string command in commands) Assert.Equal("", Host.Run(command));
	}

	// runs frames until `done` holds (at most `seconds`)
	public void Until(Func<bool> done, float seconds = 20)
	{
		var clock = Stopwatch.StartNew();
		while (!done()) { Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out"); Host.Frame(); }
	}

	// the village is built and the loading clouds are gone
	public static bool InVillage()
	{
		var world = UnityEngine.Object.FindObjectOfType(typeof(WorldManager)) as WorldManager;
		return world != null && world.m_StopCloudEffect && GameObject.Find("Cloud") == null;
	}

	public static string Label(string name) { return GameObject.Find(name).GetComponent<UILabel>().text; }

	public JsonObject Account(string user) { return JsonNode.Parse(File.ReadAllText(Path.Combine(Data, user + ".json"))).AsObject(); }

	public void Dispose()
	{
		m_Server.Stop();
		Directory.Delete(Data, true);
	}
}
