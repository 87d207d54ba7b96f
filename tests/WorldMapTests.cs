// The village map, its HUD and its events (notes/jobs.md J9-J17, J83).
using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class WorldMapTests
{
	// a chief signed up once, its account edited for the job (the day's login reward already taken), then a new start into the village
	static Game Village(Action<JsonObject> edit)
	{
		var game = new Game();
		game.Run(Game.SignUp);
		game.Until(() => GameObject.Find("ProfileBoxBg") != null);
		game.Run(Game.NameChief);
		game.Until(Game.InVillage);
		game.Restart("player1", a =>
		{
			a["daily_date"] = DateTime.Now.ToString("yyyy-MM-dd");
			edit(a);
		});
		game.Run("wait 3.5", "click Title", "click LoginBtn");
		game.Until(Game.InVillage);
		return game;
	}

	static Camera MapCamera { get { return GameObject.Find("Main Camera").GetComponent<Camera>(); } }

	[Fact]
	public void ScrollAndZoom()	// J10
	{
		using var game = Village(a => a["chief"]["lv"] = 13);	// no level tutorial at 13
		game.Until(() => MapCamera.orthographicSize == 350);	// the intro zoom is done
		Vector3 start = MapCamera.transform.position;
		game.Run("drag -200 -100", "wait 0.5");
		Vector3 moved = MapCamera.transform.position;
		Assert.Equal(start.x + 200, moved.x, 1);	// the map follows the finger: the camera goes the other way
		Assert.Equal(start.y + 100, moved.y, 1);

		game.Run("pinch 3", "wait 0.5");
		Assert.Equal(180, MapCamera.orthographicSize);	// zoomed in as far as MIN_ZOOM

		game.Run("click Building_131", "wait 2");	// a tap centres the camera on what it hits
		Vector3 fire = GameObject.Find("Building_131").transform.position;
		Assert.InRange(MapCamera.transform.position.x - fire.x, -15, 15);
		Assert.InRange(MapCamera.transform.position.y - fire.y, 85, 115);

		game.Run("pinch 0.1", "pinch 0.1", "pinch 0.1", "wait 0.5");
		Assert.Equal(540, MapCamera.orthographicSize);	// out as far as MAX_ZOOM
		game.Run("drag 3000 3000", "wait 0.5");	// far past the corner: the camera stays inside the map
		float wide = (360f - 540) * 16f / 9f;
		Assert.Equal(-(800 + wide), MapCamera.transform.position.x, 1);
		Assert.Equal(-(580 + 360f - 540), MapCamera.transform.position.y, 1);
		Assert.Empty(Engine.Exceptions);
	}
}
