/*
 * Runs a live match through Harness to check owned items and orbit items. Owned items must work
 * once per turn and only on the player's own turn. Orbit items are placed directly through Game's
 * private add-item handler, then picked up before a shot. Turn waits for a given game state while
 * removing every server item, so the only items in play are the ones the test creates with index
 * 900 and up. Start must run first, because it sets the shared game field that Turn and Place use.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Kernys.Bson;
using UnityEngine;
using Xunit;
using static GameItemTypes;

public class ItemTests
{
	/// <summary>
	/// Set by Start for each test; Turn and Place rely on it.
	/// </summary>
	static Game game;

	// Server items are taken off as they come, so only the test's own items (900 on) are ever picked up.
	static bool Turn(GameState state)
	{
		return Harness.Until(() => {
			// The sweep runs on every poll while waiting, so server items that arrive during the
			// wait are removed as well.
			foreach (var go in GameObject.FindGameObjectsWithTag("Item"))
				if (go.GetComponent<Item>().Index < 900 && !go.GetComponent<Item>().Used) game.DestroyObjectOnGame(go);
			return GameManager.gameState == state;
		});
	}

	static void Start(GameServer.StandInServer server)
	{
		Harness.Player(server);
		Assert.True(Harness.Lobby(), Harness.Output);
		Assert.True(Harness.Match(), Harness.Output);
		game = GameObject.Find("Game").GetComponent<Game>();
	}

	/// <summary>
	/// Escapes the fragment so characters such as dots are matched literally, then counts the
	/// matches in the whole player output.
	/// </summary>
	static int Count(string fragment) => Regex.Matches(Harness.Output, Regex.Escape(fragment)).Count;

	/// <summary>
	/// Reads the speed multiplier that orbit 0 reports in its sync info; 1.0 is normal speed.
	/// </summary>
	static double Multiplier() => (double)GameManager.GetPlanetOrbit(0).GetSyncInfo()["multiplier"];

	[Fact]
	public void OwnedItemsWorkOncePerTurnAndOnlyOnMyTurn()
	{
		using (var server = Harness.Server()) {
			Start(server);
			Assert.True(Turn(GameState.MyTurn), Harness.Output);
			var labels = new[] { "PItemPlusTimeCount", "PItemSlowOrbitCount", "PItemUnbeatableBallCount" };
			// The server's three of each are capped at two in a match.
			Assert.All(labels, l => Assert.Equal("2", Harness.Text(l)));
			int counter = int.Parse(Harness.Text("GameCounter"));

			foreach (var tap in new[] { "PItemPlusTime", "PItemSlowOrbit", "PItemUnbeatableBall" }) {
				// Each item is tapped twice in a row, but only one use may count, so every label
				// must drop from 2 to exactly 1.
				Harness.Do("tap " + tap);
				Harness.Do("tap " + tap);
			}
			Assert.True(Harness.Until(() => labels.All(l => Harness.Text(l) == "1"), 5), Harness.Output);
			Harness.Do("wait 4");
			// The slow-orbit item halves the multiplier.
			Assert.Equal(0.5, Multiplier());
			Assert.Equal(1, Count("OnclickItemPlusTime"));
			Assert.Equal(2, PeldaroNetwork.ItemPlusTimeCount);
			// Plus time must leave the counter between 12 and 20 above its reading before the
			// taps, even after the 4 s wait.
			Assert.InRange(int.Parse(Harness.Text("GameCounter")), counter + 12, counter + 20);
			// The unbeatable ball changes the first slot's sprite to ball_power.
			Assert.Equal("ball_power", GameManager.GetFirstMySateOnSlot().GetComponent<UISprite>().spriteName);
			Assert.Equal(GameState.MyTurn, GameManager.gameState);

			// The invincible ball lands whatever it meets; the slowed orbits run at full speed again after the shot.
			Harness.Do("tap ShootButton");
			Assert.True(Turn(GameState.OppTurn), Harness.Output);
			Assert.Equal("1", Harness.Text("MyShootCountLabel"));
			Assert.Equal(1.0, Multiplier());

			// On the opponent's turn, plus time must not be logged again or reduce its count.
			Harness.Do("tap PItemPlusTime");
			Harness.Do("wait 0.5");
			Assert.Equal(1, Count("OnclickItemPlusTime"));
			Assert.Equal("1", Harness.Text("PItemPlusTimeCount"));

			Assert.True(Turn(GameState.MyTurn), Harness.Output);
			Harness.Do("tap PItemPlusTime");
			Assert.True(Harness.Until(() => Harness.Text("PItemPlusTimeCount") == "0", 5), Harness.Output);
		}
	}

	// Placed by Game's own handler of the server's addItemInfos.
	static Item Place(GameItemTypes type, int index)
	{
		// Uses the first sorted center position on orbit 0. If there is none, it uses the point on
		// the orbit's ring at an angle equal to the index.
		var pos = GameManager.GetSortedCenterPositions(0, 1).DefaultIfEmpty(GameUtils.GetPosition(index, GameManager.GetOrbitRadius(0))).First();
		var info = new BSONObject();
		info["orbitIndex"] = 0;
		info["itemType"] = (int)type;
		info["itemIndex"] = index;
		info["x"] = (double)pos.x;
		info["y"] = (double)pos.y;
		info["z"] = 0.0;
		// Sends the same BSON fields the server would send to the private ProcessAddItem through
		// reflection, so the normal placement code builds the item.
		typeof(Game).GetMethod("ProcessAddItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, new object[] { info });
		// The handler names the object Item followed by the index.
		return GameObject.Find("Item" + index).GetComponent<Item>();
	}

	[Fact]
	public void OrbitItemsTakeEffectWhenPickedUpAndAreReleasedNextTurn()
	{
		// Speed up comes last: it runs the computer's countdown four times as fast, its turn may time out, and
		// the shot it had planned still goes off in a later turn.
		var items = new[] { (MakeObstacles, "effect_attack_block"), (SpeedUpOrbits, "effect_attack_spin"), (SizeUpBall, "effect_attack_size"),
			(PlusHeart, ""), (BlinkBalls, "effect_attack_fade"), (SpeedDownBall, "effect_attack_crawl"), (EraseBalls, ""), (SpeedUpTime, "effect_attack_speed") };
		using (var server = Harness.Server()) {
			Start(server);
			var camera = GameObject.Find("GameCamera").GetComponent<Camera>();
			var center = GameObject.Find("Center0");
			var timer = typeof(GameCounter).GetField("_timerMultiplier", BindingFlags.NonPublic | BindingFlags.Instance);
			var counter = GameObject.Find("GameCounter").GetComponent<GameCounter>();
			for (int i = 0; i < items.Length; i++) {
				var (type, image) = items[i];
				Assert.True(Turn(GameState.MyTurn), Harness.Output);
				// Each round starts with four hearts on both sides, and the PlusHeart check counts
				// from that value.
				GameManager.MyHeartCount = GameManager.OppHeartCount = 4;
				var item = Place(type, 900 + i);
				// Records which satellites are on the orbit before pickup, so the EraseBalls check
				// can count how many are left.
				var onOrbit = center.transform.Cast<Transform>().Where(t => t.CompareTag("Satellite")).Select(t => t.name).ToList();
				var opp = GameManager.GetFirstOppSateOnSlot();
				float reach = opp.GetComponent<Satellite>().GetReachOrbitTime(0);
				var shots = Harness.Text("MyShootCountLabel");
				// Picks the item up for the player (the true argument) before the shot.
				game.GetItem(true, item);
				Harness.Do("tap ShootButton");
				Assert.True(Turn(GameState.OppTurn), Harness.Output);
				// Items with an empty image name must not show the attack popup.
				bool attack = image != "";
				Assert.Equal(attack, GameObject.Find("EffectPopup") != null);
				if (attack) {
					Assert.Equal(image, GameObject.Find("EffectImage").GetComponent<UISprite>().spriteName);
					Assert.Equal(GameUtils.GetItemString(type), Harness.Text("GameStatusLabel"));
				}
				Harness.Do("wait 1.2");
				Assert.Null(GameObject.Find(item.name));
				Assert.Equal(GameUtils.GetBackgroundColor(attack ? GameBackgroundType.UseAttackItem : GameBackgroundType.Basic), camera.backgroundColor);
				// The heart count stays at 4 if the shot count is unchanged and rises to 5
				// otherwise.
				if (type == PlusHeart) Assert.Equal(Harness.Text("MyShootCountLabel") == shots ? 4 : 5, GameManager.MyHeartCount);
				// EraseBalls removes up to four satellites: 6 leave 2, and 3 leave 0.
				if (type == EraseBalls) Assert.Equal(Math.Max(0, onOrbit.Count - 4), onOrbit.Count(n => GameObject.Find(n) != null));
				if (type == SpeedUpOrbits) Assert.Equal(2.0, Multiplier());
				if (type == SpeedUpTime) Assert.Equal(4f, timer.GetValue(counter));
				if (type == SizeUpBall) Assert.Equal(1.3f, opp.transform.localScale.x, 3);
				if (type == BlinkBalls) Assert.Equal(UITweener.Style.Loop, center.GetComponent<TweenAlpha>().style);
				if (type == MakeObstacles) Assert.NotEmpty(GameObject.FindGameObjectsWithTag("Obstacle"));
				// Slowing the ball makes its reach time five times as long.
				if (type == SpeedDownBall) Assert.Equal(reach * 5, opp.GetComponent<Satellite>().GetReachOrbitTime(0), 3);

				Assert.True(Turn(GameState.MyTurn), Harness.Output);
				Assert.Equal(GameBackgroundType.Basic, GameManager.GetBackgroundType());
				Assert.Equal("", Harness.Text("GameStatusLabel"));
				Assert.Equal(1.0, Multiplier());
				Assert.Equal(1f, timer.GetValue(counter));
				Assert.Empty(GameObject.FindGameObjectsWithTag("Obstacle"));
				// TweenAlpha may be absent; a null style is not Loop, so the check still passes.
				Assert.NotEqual(UITweener.Style.Loop, center.GetComponent<TweenAlpha>()?.style);
			}
		}
	}
}
