// Pets and the five mini-games: played with the host's taps on an account saved for each test.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test gets a fresh player1 village. These tests run with 10 tickets at the start, and each
/// game started or continued costs one.
/// </summary>
public class PetMiniGameTests
{
	// a new chief with the day's login reward waiting: its box holds the level tutorial back from the taps
	static Game Village(Action<JsonObject> edit) { return Game.Village(a => { a.Remove("daily_date"); edit(a); }); }

	static void Building(JsonObject a, int id, int level = 1)
	{
		a["building"][id.ToString()] = JsonNode.Parse("{\"building_id\":" + id + ",\"level\":" + level + ",\"finish\":\"\"}");
	}

	/// <summary>
	/// A single pet, id 1. A past next_time means its egg is ready, a far one means it is not.
	/// </summary>
	static void Pet(JsonObject a, string nextTime)
	{
		a["pet"] = JsonNode.Parse("{\"1\":{\"pet_id\":1,\"next_time\":\"" + nextTime + "\"}}");
	}

	// taps a building until its box opens (a walking pet or worker may stand in front of it)
	static void Open(Game game, string building, string box)
	{
		// At most five taps a second apart. The assert reports a box that never opened.
		for (int i = 0; i < 5 && GameObject.Find(box) == null; i++) game.Run("click " + building, "wait 1");
		Assert.NotNull(GameObject.Find(box));
	}

	// no level-up on the way (the rewards give exp)
	static void Exp(JsonObject a) { a["chief"]["lv"] = 3; a["chief"]["exp"] = 30; }

	/// <summary>
	/// Null entries are skipped. Matching "PetBox(" keeps names like PetBoxBg out.
	/// </summary>
	static bool Popup(string name) { return Extern.m_PopupList.Any(p => p != null && p.name.StartsWith(name)); }

	[Fact]
	public void BuyPet()
	{
		using var game = Village(a => Building(a, 129));
		Open(game, "Building_129", "PetBoxBg");
		game.Run("click CellBg/btn_1");
		Assert.Equal("Dodo", Game.Label("PetName"));
		Assert.Equal("x100", Game.Label("labelDia"));
		game.Run("click BuyBtn");
		game.Until(() => PetManager.GetPtr().m_PetList.Count == 1, 30);	// out of the door
		Assert.Null(GameObject.Find("PetBoxBg"));
		// 5000 - 100.
		Assert.Equal(4900, (int)game.Account("player1")["chief"]["gold"]);
		Assert.Equal("4,900", Game.Label("Top_Interface/GoldCnt"));
		Assert.NotNull(game.Account("player1")["pet"]["1"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void RefusedBuyShowsPetBoxAgain()	// the server refuses: too few gems
	{
		// One gem is too few for pet 2.
		using var game = Village(a => { Building(a, 129); a["chief"]["dia"] = 1; });
		Open(game, "Building_129", "PetBoxBg");
		game.Run("click CellBg/btn_2", "click BuyBtn");
		game.Until(() => GameObject.Find("MsgBoxBg") != null);
		// The box is fully shown again after the refusal.
		Assert.Equal(1f, GameObject.Find("PetBox(Clone)").GetComponent<UIPanel>().alpha);
		Assert.Null(game.Account("player1")["pet"]["2"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void PetInfoAndGoToMyPet()
	{
		using var game = Village(a => { Building(a, 129); Pet(a, "2099-01-01 00:00:00"); });
		Open(game, "Building_129", "PetBoxBg");
		game.Run("click cell_0/btn_1");	// the info button
		Assert.False(GameObject.Find("BuyBtn").GetComponent<UIButton>().isEnabled);	// owned
		game.Run("click BuyPetBoxBg/CloseBtn");
		game.Until(() => GameObject.Find("BuyPetBoxBg") == null);
		Assert.Equal(1f, GameObject.Find("PetBox(Clone)").GetComponent<UIPanel>().alpha);
		game.Run("click CellBg/btn_1");
		game.Until(() => GameObject.Find("PetStateBoxBg") != null, 30);	// the camera flew to the pet
		Assert.False(Popup("PetBox("));
		Assert.Null(GameObject.Find("PetBox(Clone)"));
		Assert.Equal(Extern.GetMsg("PLAY_PET"), Game.Label("Ment"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CollectEgg()
	{
		using var game = Village(a => { Pet(a, "2020-01-01 00:00:00"); Exp(a); });
		game.Until(() => PetManager.GetPtr().m_PetList[0].m_State == PetState.REWARD);
		game.Run("click Pet_1(Clone)");
		Assert.Equal(Extern.GetMsg("HARVEST_PET"), Game.Label("Ment"));
		game.Run("click Okbtn");
		game.Until(() => GameObject.Find("EggEffectBone") != null);
		Assert.Null(GameObject.Find("PetStateBoxBg"));
		game.Run("wait 2.5");
		Assert.StartsWith("x", Game.Label("EggEffectBox(Clone)/ItemCnt"));
		JsonObject a = game.Account("player1");
		Assert.True(DateTime.Parse((string)a["pet"]["1"]["next_time"]) > DateTime.Now);	// the timer starts again
		Pet pet = PetManager.GetPtr().m_PetList[0];
		Assert.Equal(PetState.PLAY, pet.m_State);
		Assert.True((int)a["chief"]["gold"] > 5000 || (int)a["chief"]["dia"] > 100 || (int)a["chief"]["exp"] > 0 || (int)a["chief"]["ticket"] > 10);
		Assert.Empty(Engine.Exceptions);
	}

	// ---- the building games

	// taps the building's box open and starts the game of `product` (its how-to overlay closed)
	static void StartGame(Game game, string building, int product)
	{
		Open(game, building, "MiniGameBoxBg");
		game.Run("click cell_0/btn_" + product);
		game.Until(() => GameObject.Find("StartBtn") != null);
		game.Run("click StartBtn");
	}

	// taps ore (not bombs) until `hits` have scored, at the top of their flight where a tap can't miss
	static void TapOre(Game game, int hits)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		// Each hit adds 1/20 to the gauge: three hits are 0.15. The 0.001 allows for float
		// rounding.
		while (GameObject.Find("HitGage").GetComponent<UIProgressBar>().value < hits / 20f - 0.001f)
		{
			Assert.True(clock.Elapsed.TotalSeconds < 60, "timed out");
			MineMineral ore = UnityEngine.Object.FindObjectsOfType(typeof(MineMineral)).Cast<MineMineral>().FirstOrDefault(m =>
				m.m_Kind != MineMineral.MineralKind.Bomb && m.GetComponent<Rigidbody2D>() != null && Math.Abs(m.GetComponent<Rigidbody2D>().velocity.y) < 600);
			// With no ore to tap, one frame passes and the search runs again.
			if (ore == null) game.Host.Frame();
			else game.Run("click " + ore.name);
		}
	}

	/// <summary>
	/// The hearts heart_0 to heart_2 still visible.
	/// </summary>
	static int Hearts() { return Enumerable.Range(0, 3).Count(i => GameObject.Find("heart_" + i).GetComponent<UISprite>().alpha > 0); }

	[Fact]
	public void MiningGame()
	{
		using var game = Village(a => Building(a, 105));
		StartGame(game, "Building_105", 101);
		TapOre(game, 3);
		Assert.Equal(3f / 20, GameObject.Find("HitGage").GetComponent<UIProgressBar>().value, 3);
		Assert.NotNull(GameObject.Find("nice_miss(Clone)"));
		game.Until(() => Hearts() < 3, 30);	// ore that falls back costs a heart
		// Hearts go from the end: with two left, heart_2 is the one hidden.
		Assert.Equal(0f, GameObject.Find("heart_" + Hearts()).GetComponent<UISprite>().alpha);
		game.Until(() => GameObject.Find("FailBoxBg") != null, 40);	// no hearts left, too little ore
		// 10 - 1 for the game.
		Assert.Equal(9, (int)game.Account("player1")["chief"]["ticket"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ClaimRewards()
	{
		using var game = Village(a => { Building(a, 105); Exp(a); });
		StartGame(game, "Building_105", 101);
		TapOre(game, 6);	// a third of the ore: one reward
		game.Until(() => GameObject.Find("NormalBtn") != null, 40);	// the hearts run out: won, the preview came
		Assert.Equal("cell_0", GameObject.Find("RewardGrid").transform.GetChild(0).name);
		game.Run("click NormalBtn");
		game.Until(() => GameObject.Find("OkBtn") != null && GameObject.Find("RewardGrid")?.transform.childCount > 0);
		Assert.Null(GameObject.Find("NormalBtn"));
		game.Run("click OkBtn");
		game.Until(() => UnityEngine.Object.FindObjectOfType(typeof(MineGameManager)) == null);
		Assert.Equal(MiniGameTypes.MAX, WorldManager.GetPtr().m_PlayingMiniGameType);
		Assert.NotNull(GameObject.Find("BuildingStorage(Clone)"));	// the loot waits over the building
		Assert.Equal(101, (int)game.Account("player1")["storage"]["mine"]["source"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ContinueAndGiveUp()
	{
		using var game = Village(a => Building(a, 105));
		StartGame(game, "Building_105", 101);
		game.Until(() => GameObject.Find("ContinueBtn") != null, 40);	// no ore tapped: lost
		game.Run("click ContinueBtn");
		Assert.Equal(3, Hearts());
		Assert.Equal(1, MineGameManager.GetPtr().m_CountinueCount);
		game.Until(() => GameObject.Find("CloseBtn") != null && GameObject.Find("FailBoxBg") != null, 40);
		game.Run("click FailBoxBg/CloseBtn");
		game.Until(() => WorldManager.GetPtr().m_PlayingMiniGameType == MiniGameTypes.MAX);
		Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(MineGameManager)));
		Assert.Null(GameObject.Find("BuildingStorage(Clone)"));
		// 10 - 1 to start - 1 to continue.
		game.Until(() => WorldManager.GetPtr().m_Chief.m_Ticket.INT == 8, 5);	// one to start, one to continue
		Assert.Equal(8, (int)game.Account("player1")["chief"]["ticket"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void CollectLoot()	// a storage that holds treasure only
	{
		using var game = Village(a => { Building(a, 105); Exp(a);
			a["storage"] = JsonNode.Parse("{\"mine\":{\"source\":101,\"result\":{\"exp\":5,\"gold\":0,\"resource\":[],\"treasure\":[{\"item\":2001,\"count\":1}]}}}"); });
		Assert.Equal("x1", Game.Label("BuildingStorage(Clone)/Count"));
		Open(game, "Building_105", "HarvestEffect");
		game.Until(() => GameObject.Find("BuildingStorage(Clone)") == null);
		JsonObject a = game.Account("player1");
		Assert.Equal(1, (int)a["treasure"]["2001"]);
		// 30 + 5.
		Assert.Equal(35, (int)a["chief"]["exp"]);
		Assert.Null(GameObject.Find("MiniGameBoxBg"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ChooseGame()	// the reward info, the ticket shop, and with no ticket the shop instead of a game
	{
		using var game = Village(a => { Building(a, 106); a["chief"]["ticket"] = 0; });
		Open(game, "Building_106", "MiniGameBoxBg");
		Assert.Equal("0/" + Extern.MAX_TICKET, Game.Label("TicketCnt"));
		game.Run("click Icon/btn_201");
		Assert.Equal("Tree", Game.Label("ResourceName"));
		// The game box is hidden while its info box is open.
		Assert.Equal(0f, GameObject.Find("MiniGameBox(Clone)").GetComponent<UIPanel>().alpha);
		game.Run("click MiniGameInfoBoxBg/CloseBtn");
		game.Until(() => GameObject.Find("MiniGameInfoBoxBg") == null);
		Assert.Equal(1f, GameObject.Find("MiniGameBox(Clone)").GetComponent<UIPanel>().alpha);
		Assert.Empty(Engine.Exceptions);

		game.Run("click cell_0/btn_201");
		Assert.Null(GameObject.Find("MiniGameBoxBg"));
		Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(ShopBox)));
		Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(CuttingGameManager)));
		Assert.Equal(0, (int)game.Account("player1")["chief"]["ticket"]);
		Assert.Empty(Engine.Exceptions);
		game.Run("click ShopBoxBg/CloseBtn");

		Open(game, "Building_106", "MiniGameBoxBg");
		game.Run("click MiniGameBtn");	// buy tickets
		Assert.Null(GameObject.Find("MiniGameBoxBg"));
		Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(ShopBox)));
		Assert.Empty(Engine.Exceptions);
	}

	// the lowest falling mark on the left still above the point, once its distance to the point is within [from, to]
	static void WaitMark(Game game, float from, float to)
	{
		// FirstOrDefault(-1f) gives -1 when no mark is above the point, which fails the range and
		// keeps the wait going.
		game.Until(() => Marks().Where(m => m.localPosition.y >= 0).Select(m => m.localPosition.y).FirstOrDefault(-1f) is float y && y >= from && y <= to, 20);
	}

	// the left marks still falling (not one that was hit and shrinks at the point), lowest first
	static IEnumerable<Transform> Marks()
	{
		// Only marks at full scale count. A hit mark shrinks at the point.
		return UnityEngine.Object.FindObjectsOfType(typeof(exSprite)).Cast<exSprite>().Where(m => m.name == "left_dir(Clone)" && m.transform.localScale.x == 1)
			.Select(m => m.transform).OrderBy(m => m.localPosition.y);
	}

	[Fact]
	public void WoodcuttingGame()
	{
		using var game = Village(a => Building(a, 106));
		StartGame(game, "Building_106", 201);
		UIProgressBar gauge = GameObject.Find("HitGage").GetComponent<UIProgressBar>();
		WaitMark(game, 0, 30);	// on the point: in time
		game.Run("click btn_left");
		Assert.Equal(1f / 20, gauge.value, 3);
		Assert.Equal(3, Hearts());
		WaitMark(game, 65, 95);	// too early
		game.Run("click btn_left");
		// An early tap scores nothing and costs a heart.
		Assert.Equal(1f / 20, gauge.value, 3);
		Assert.Equal(2, Hearts());

		game.Run("click btn_exit");
		Assert.Equal(Extern.GetMsg("MINIGAME_PAUSE"), Game.Label("MsgBoxBg/Text"));
		// The highest mark is still far from the point, so it moves while not paused.
		Transform mark = Marks().Last();
		float y = mark.localPosition.y;
		game.Run("wait 0.5");
		Assert.Equal(y, mark.localPosition.y);	// paused
		game.Run("click NoBtn", "wait 0.5");
		Assert.NotEqual(y, mark.localPosition.y);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void PetTraining()	// from the pet before its egg is ready
	{
		string egg = DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss");
		using var game = Village(a => Pet(a, egg));
		game.Run("click Pet_1(Clone)");
		Assert.Equal(Extern.GetMsg("PLAY_PET"), Game.Label("Ment"));	// not ready: play instead of the egg
		Assert.NotEqual("", Game.Label("FinishTime"));
		game.Run("click Okbtn");
		Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(PetTrainningGameManager)));
		Assert.Equal(2, UnityEngine.Object.FindObjectsOfType(typeof(AdmobManager)).Length);	// the banner and the interstitial
		CatchFood(game);
		int points = PointsShown();
		game.Run("click ExitBtn");
		Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(PetTrainningGameManager)));
		Assert.Equal(MiniGameTypes.MAX, WorldManager.GetPtr().m_PlayingMiniGameType);
		game.Until(() => (string)game.Account("player1")["pet"]["1"]["next_time"] != egg);
		Assert.True(points >= 3);
		// Each point eaten brings the egg one second nearer.
		Assert.Equal(DateTime.Parse(egg).AddSeconds(-points), DateTime.Parse((string)game.Account("player1")["pet"]["1"]["next_time"]));
		Assert.Empty(Engine.Exceptions);
	}

	// taps (a tap turns the pet round) to send the pet under the lowest falling food until it eats
	static void CatchFood(Game game)
	{
		Transform pet = GameObject.Find("PetSpace(Clone)/Pet_1(Clone)").transform;
		float last = pet.position.x;
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (Game.Label("EatValue") == "")
		{
			Assert.True(clock.Elapsed.TotalSeconds < 45, "timed out");
			// Food at least 60 above the pet, lowest first.
			PetFood food = UnityEngine.Object.FindObjectsOfType(typeof(PetFood)).Cast<PetFood>().Where(f => f.transform.position.y > pet.position.y + 60)
				.OrderBy(f => f.transform.position.y).FirstOrDefault();
			float moving = pet.position.x - last;
			last = pet.position.x;
			// A tap turns the pet round, so it is tapped only while the pet moves away from food
			// more than 60 to the side.
			if (food != null && moving != 0 && Math.Abs(food.transform.position.x - pet.position.x) > 60 && Math.Sign(food.transform.position.x - pet.position.x) != Math.Sign(moving))
				game.Run("click " + food.name);
			else
				game.Host.Frame();
		}
	}

	// the points the pet has eaten: the gauge shows them out of 600
	static int PointsShown() { return (int)Math.Round(GameObject.Find("Gage").GetComponent<UIProgressBar>().value * 600); }

	// ---- the cashier game

	// counts out the customer's amount with the largest coins first
	static void Pay(Game game)
	{
		// FindIndex takes the first price not above the rest. Counting largest first needs the
		// buttons listed from the largest coin down.
		int[] prices = Enumerable.Range(0, 7).Select(i => int.Parse(Game.Label("btn_gold_" + i + "/Price"))).ToArray();
		for (int rest = int.Parse(Game.Label("HowMuch")); rest > 0; )
		{
			int i = Array.FindIndex(prices, p => p <= rest);
			game.Run("click btn_gold_" + i + "/Btn");
			rest -= prices[i];
		}
		game.Run("wait 1.2");	// the stamp, then the next customer
	}

	[Fact]
	public void CashierGame()	// entered from the guest at the counter, as CounterList does, and its rewards claimed
	{
		string finish = DateTime.Now.AddMinutes(20).ToString("yyyy-MM-dd HH:mm:ss");
		using var game = Village(a =>
		{
			foreach (int id in new[] { 121, 122, 123 }) Building(a, id);
			a["mart"] = JsonNode.Parse("{\"ship\":\"2099-01-01 00:00:00\",\"gold\":0,\"exp\":0,\"guest\":{\"g1\":{\"guest_id\":\"g1\",\"step\":1," +
				"\"guest_type\":0,\"wish\":{\"resource\":[{\"item\":1002,\"count\":1}],\"tool\":[],\"treasure\":[]},\"finish\":\"" + finish + "\"}}}");
		});
		Open(game, "Guest_g1", "ServiceCompleteBoxBg");
		game.Run("click AcceptBtn");
		game.Until(() => GameObject.Find("StartBtn") != null);
		game.Run("click StartBtn");
		game.Until(() => Game.Label("HowMuch") != "", 10);
		Assert.Equal("0:30", Game.Label("timer/Time"));
		// With 20 minutes left, three of the five question marks show.
		Assert.Equal(3, Enumerable.Range(0, 5).Count(i => GameObject.Find("question_" + i).GetComponent<UITexture>().enabled));	// 20 minutes left

		game.Run("click btn_gold_0/Btn");	// 400 or more for 10 to 49: too much, the sum starts again
		Assert.Equal("0", Game.Label("Sum"));
		game.Run("wait 1.2");
		// Three customers and the bonus round make four payments.
		for (int q = 0; q < 4; q++) Pay(game);	// three customers, then a bonus round
		Assert.False(GameObject.Find("question_bg").GetComponent<UISprite>().enabled);
		Assert.Equal(1, CasherGameManager.GetPtr().m_BonusCount);

		game.Until(() => GameObject.Find("NormalBtn") != null, 40);	// time is up: won, the preview came
		Assert.StartsWith("+", Game.Label("Bonus_Count"));
		game.Run("click DoubleBtn");	// after an ad
		Assert.Equal(1, Extern.isAdv_cashier);
		game.Until(() => GameObject.Find("OkBtn") != null && GameObject.Find("RewardGrid")?.transform.childCount > 0);
		game.Run("click OkBtn");
		game.Until(() => WorldManager.GetPtr().m_PlayingMiniGameType == MiniGameTypes.MAX);
		game.Until(() => (int)game.Account("player1")["mart"]["guest"]["g1"]["step"] == 2);	// served at once: the guest paid and waits for the ship
		JsonObject a = game.Account("player1");
		// 10 - 1 for the game.
		Assert.Equal(9, (int)a["chief"]["ticket"]);
		Assert.Empty(Engine.Exceptions);
	}

	// ---- the hunting game

	// pulls the axe back from its ready place, 150 away at the angle that lands it at `x` (the throw: 0.042 x 150 x 150 a
	// second, under the axe's gravity)
	static void Throw(Game game, float x)
	{
		// The range is v²·sin(2θ)/g, so θ = asin(range·g/v²)/2. Here v = 945 and g = 392.4. A
		// range of 500 gives 0.2197, asin 0.2215, so θ is about 0.111. Min(1, …) throws beyond the
		// farthest range at 45°. The 150 is the pull back behind the ready place.
		float v = 0.042f * 150 * 150, g = 9.81f * 40, range = x - GameObject.Find("weapon_ready_pos").transform.position.x + 150;
		double angle = Math.Asin(Math.Min(1, range * g / (v * v))) / 2;
		// The drag is 200 long, opposite the throw. Invariant formatting keeps a dot as the
		// decimal separator.
		game.Run(FormattableString.Invariant($"drag {-200 * Math.Cos(angle):0.0} {-200 * Math.Sin(angle):0.0} weapon_ready_pos"));
	}

	[Fact]
	public void HuntingGame()
	{
		using var game = Village(a => Building(a, 104));
		StartGame(game, "Building_104", 301);
		game.Until(() => GameObject.Find("HuntingWeapon(Clone)") != null, 20);	// the fade, the camera's tour, ready
		// The leftmost dinosaur.
		HuntingAnimal dino = UnityEngine.Object.FindObjectsOfType(typeof(HuntingAnimal)).Cast<HuntingAnimal>().OrderBy(d => d.transform.position.x).First();
		SmoothMoves.BoneAnimation hunter = GameObject.Find("Hunter").GetComponent<SmoothMoves.BoneAnimation>();
		Throw(game, dino.transform.position.x);
		Assert.True(hunter.IsPlaying("shot"));
		game.Until(() => hunter.IsPlaying("wait"), 5);	// the hunter waits again
		game.Until(() => dino.transform.Find("Energy/energy_1").GetComponent<exSprite>().color.Equals(Color.gray), 10);	// a hit
		Assert.False(dino.m_IsDead);
		Assert.Equal(1f, GameObject.Find("axe_2").GetComponent<UISprite>().alpha);	// a hit costs no axe

		game.Run("wait 1.5");	// the next axe
		// Pulled forward, so the axe flies backwards.
		game.Run("drag 150 -150 weapon_ready_pos");	// thrown back over the hunter's head
		game.Until(() => GameObject.Find("axe_2").GetComponent<UISprite>().alpha == 0, 10);	// a miss
		Assert.Equal(1f, GameObject.Find("axe_1").GetComponent<UISprite>().alpha);

		game.Run("wait 1.5", "key escape");
		Assert.Equal(Extern.GetMsg("MINIGAME_PAUSE"), Game.Label("MsgBoxBg/Text"));
		game.Run("click YesBtn");
		game.Until(() => WorldManager.GetPtr().m_PlayingMiniGameType == MiniGameTypes.MAX);
		Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(HuntingGameManager)));
		Assert.Equal(9, (int)game.Account("player1")["chief"]["ticket"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void HowToOverlayOnce()
	{
		using var game = Village(a => Building(a, 106));
		// Shown this once, the count drops to 0 and the second start skips the overlay.
		Extern.m_Config.m_MiniGameTutorialExplain[3] = 1;	// the last time it shows
		Open(game, "Building_106", "MiniGameBoxBg");
		game.Run("click cell_0/btn_201");
		game.Until(() => GameObject.Find("Cutting_Tutorial(Clone)") != null);
		Assert.Equal(Extern.GetMsg("WOODCUTTING_GAME_TIP"), Game.Label("Tip"));
		Assert.True(Popup("Cutting_Tutorial"));
		Assert.Null(GameObject.Find("FadeInOut"));
		game.Run("click StartBtn");
		Assert.Null(GameObject.Find("Cutting_Tutorial(Clone)"));
		Assert.NotNull(GameObject.Find("FadeInOut"));	// then the game begins
		Assert.Equal(0, Extern.m_Config.m_MiniGameTutorialExplain[3]);
		game.Until(() => GameObject.Find("left_dir(Clone)") != null || GameObject.Find("right_dir(Clone)") != null, 15);
		game.Run("click btn_exit", "click YesBtn");
		game.Until(() => WorldManager.GetPtr().m_PlayingMiniGameType == MiniGameTypes.MAX);

		Open(game, "Building_106", "MiniGameBoxBg");
		game.Run("click cell_0/btn_201");
		game.Until(() => UnityEngine.Object.FindObjectOfType(typeof(CuttingGameManager)) != null);
		Assert.Null(GameObject.Find("Cutting_Tutorial(Clone)"));
		Assert.NotNull(GameObject.Find("FadeInOut"));
		Assert.Empty(Engine.Exceptions);
	}
}
