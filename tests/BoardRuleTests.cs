/*
 * xUnit tests that check the board rules by driving a running game: tests that need the scene
 * start a server from Harness, join the lobby through Lobby, and let frames pass with Harness.Do
 * waits before using new objects. Orbits, balls and items are then built by hand through Orbit,
 * Orbits and Ball, each of which calls GameManager.Initialize before registering orbits. Private
 * members of Game and of the server are reached by reflection, through Call or FieldInfo lookups
 * with the Private flags, so renaming them breaks these tests only at run time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Kernys.Bson;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static GameDistanceParticleType;

public class BoardRuleTests
{
	const float R = 250;
	const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

	/// <summary>
	/// Registers a player, asserts the lobby is reached (the harness output is the failure
	/// message), then waits 0.1 s so the scene exists before the Game component of the object named
	/// Game is fetched.
	/// </summary>
	static Game Lobby(GameServer.StandInServer server)
	{
		Harness.Player(server);
		Assert.True(Harness.Lobby(), Harness.Output);
		Harness.Do("wait 0.1");
		return GameObject.Find("Game").GetComponent<Game>();
	}

	/// <summary>
	/// Invokes a non-public instance method by name and returns its boxed result; the name must
	/// match exactly one such method of the runtime type, and an exception thrown inside arrives
	/// wrapped in TargetInvocationException.
	/// </summary>
	static object Call(object target, string name, params object[] args) => target.GetType().GetMethod(name, Private).Invoke(target, args);

	/// <summary>
	/// Counts whole output lines equal to the given text: Regex.Escape makes it literal, Multiline
	/// lets ^ and $ match at each line, and the optional carriage return accepts Windows line ends;
	/// a line with more text on it is not counted.
	/// </summary>
	static int Lines(string line) => Regex.Matches(Harness.Output, "^" + Regex.Escape(line) + "\r?$", RegexOptions.Multiline).Count;

	static PlanetOrbit Orbit()
	{
		var orbit = new GameObject("Center0").AddComponent<PlanetOrbit>();
		orbit.Radius = R;
		orbit.Index = 0;
		GameManager.Initialize();
		GameManager.CurrentOrbitCount = 1;
		GameManager.AddOrbitGoAndPlanetOrbit(orbit.gameObject, orbit);
		return orbit;
	}

	static Vector3 P(float angle) => GameUtils.GetPosition(angle, R);

	// Angle (degrees) at which a ball sits the given gap past a ball at 0, both of the given radius.
	static float At(float gap, float radius = 30) => (2 * radius + gap) / (2 * Mathf.PI * R) * 360;

	/// <summary>
	/// Only the Satellite tag gets a Satellite component. The parent is set before the local
	/// position because setting parent keeps the world position, so P(angle) is taken relative to
	/// the orbit rather than to the world.
	/// </summary>
	static GameObject Ball(PlanetOrbit orbit, string name, float angle, string tag = "Satellite", float radius = 30)
	{
		var go = new GameObject(name);
		go.tag = tag;
		go.AddComponent<CircleCollider2D>().radius = radius;
		if (tag == "Satellite") go.AddComponent<Satellite>();
		go.transform.parent = orbit.transform;
		go.transform.localPosition = P(angle);
		return go;
	}

	/// <summary>
	/// The second ball of radius 30 sits gap units of arc past the first, with cases half a unit
	/// either side of 5, 10 and 20, and an overlap expected to give Oops and leave one satellite.
	/// For example At(10.5) is (60 + 10.5) / (2π·250) · 360 ≈ 16.16°.
	/// </summary>
	[Fact]
	public void PlacementIsGradedByTheGapToTheNeighbours()
	{
		using (var server = Harness.Server()) {
			var game = Lobby(server);
			foreach (var (gap, grade) in new[] { (-1f, Oops), (4.5f, Incredible), (5.5f, Excellent), (9.5f, Excellent),
				(10.5f, Great), (19.5f, Great), (20.5f, Good) }) {
				var orbit = Orbit();
				Harness.Do("wait 0.02");
				orbit.AddObject(Ball(orbit, "Satellite9000", 0).name, P(0));
				Ball(orbit, "Satellite9001", At(gap));
				Assert.Equal(grade, orbit.TryAddSatellite(P(At(gap)), "Satellite9001", true));
				Assert.Equal(grade == Oops ? 1 : 2, orbit.GetObjectCount("Satellite"));
				// Destroyed and given a frame before the next pass builds another Center0, so each
				// grade is judged against one neighbour only.
				Object.Destroy(orbit.gameObject);
				Harness.Do("wait 0.02");
			}

			// An overlapped item is picked up by my ball, or by either side against the computer; a bomb reports Bomb.
			var picked = typeof(Game).GetField("_thisTurnGetOrbitItemInfo", Private);
			foreach (var (type, mine, ai, result) in new[] { (GameItemTypes.SpeedUpTime, false, false, Good),
				(GameItemTypes.SpeedUpTime, false, true, Good), (GameItemTypes.SpeedUpTime, true, false, Good), (GameItemTypes.EraseBalls, true, false, Bomb) }) {
				picked.SetValue(game, null);
				GameManager.gameType = ai ? GameType.AI : GameType.PvP;
				var orbit = Orbit();
				var item = Ball(orbit, "Item9002", 0, "Item").AddComponent<Item>();
				item.Type = type;
				Harness.Do("wait 0.02");
				orbit.AddItem(9002, P(0));
				Ball(orbit, "Satellite9003", At(-2));
				Assert.Equal(result, orbit.TryAddSatellite(P(At(-2)), "Satellite9003", mine));
				Assert.Equal(mine || ai, picked.GetValue(game) != null);
				Object.Destroy(orbit.gameObject);
				Harness.Do("wait 0.02");
			}
		}
	}

	/// <summary>
	/// A clone of game.Satellites[0] is put on the orbit at 0 and an invincible ball added 10 units
	/// into it: the add returns Oops, yet the neighbour leaves both the scene and the count and is
	/// reported destroyed once, under its name.
	/// </summary>
	[Fact]
	public void TheInvincibleBallRemovesWhatItMeetsAndObstaclesKeepTheirClearance()
	{
		using (var server = Harness.Server()) {
			var game = Lobby(server);
			var orbit = Orbit();
			var neighbour = ((GameObject)Object.Instantiate(game.Satellites[0])).GetComponent<Satellite>();
			neighbour.name = "Satellite9004";
			neighbour.SateIndex = 9004;
			neighbour.OrbitIndex = 0;
			neighbour.transform.localPosition = P(0);
			Harness.Do("wait 0.02");
			neighbour.OnOrbit(true);
			Ball(orbit, "Satellite9005", At(-10));
			Assert.Equal(Oops, orbit.AddUnbeatableSatellite(P(At(-10)), "Satellite9005", true));
			Harness.Do("wait 0.02");
			Assert.Null(GameObject.Find("Satellite9004"));
			Assert.Equal(1, orbit.GetObjectCount("Satellite"));
			var destroyed = GameManager.GetDestroyedObjects();
			Assert.Single(destroyed);
			Assert.Equal("Satellite9004", (string)destroyed[0]["objectName"]);

			// An obstacle needs the neighbour's radius plus 30 of arc; a neighbour no longer in the scene counts as 30.
			orbit = Orbit();
			// Neighbour radius 50 means 80 of arc are needed: At(-1, 40) puts the obstacle 2·40 −
			// 1 = 79 away and is refused, while At(1, 40) gives 81 and is accepted.
			orbit.AddObject(Ball(orbit, "Satellite9006", 0, "Satellite", 50).name, P(0));
			Assert.False(orbit.TryAddObstacle("Obstacle1", P(At(-1, 40))));
			Assert.Equal(0, orbit.GetObjectCount("Obstacle"));
			Assert.True(orbit.TryAddObstacle("Obstacle2", P(At(1, 40))));
			// Satellite9007 is registered by name only, with no scene object, so 30 + 30 = 60
			// applies: 59 is refused, 61 accepted.
			orbit.AddObject("Satellite9007", P(180));
			Assert.False(orbit.TryAddObstacle("Obstacle3", P(180 + At(-1))));
			Assert.True(orbit.TryAddObstacle("Obstacle4", P(180 + At(1))));
			Assert.Equal(2, orbit.GetObjectCount("Obstacle"));
		}
	}

	/// <summary>
	/// Two shots in a real level 5 match, a plain ball then one made invincible by the item button,
	/// each aimed at the inner orbit through a satellite placed on the middle one.
	/// </summary>
	[Fact]
	public void ABallCrashesOnASatelliteOfAnOrbitItCrossesAndTheInvincibleBallRemovesIt()
	{
		using (var server = Harness.Server()) {
			var game = Lobby(server);
			// Eight wins give level 5: orbits of 250, 330 and 410.
			var lobby = server.GetType().GetField("_lobby", Private).GetValue(server);
			foreach (var user in ((System.Collections.IDictionary)lobby.GetType().GetField("_users", Private).GetValue(lobby)).Values)
				user.GetType().GetField("Wins").SetValue(user, 8);
			Assert.True(Harness.Match(), Harness.Output);
			Assert.Equal(3, GameManager.CurrentOrbitCount);
			foreach (var invincible in new[] { false, true }) {
				Assert.True(Harness.Until(() => GameManager.gameState == GameState.MyTurn), Harness.Output);
				if (invincible) {
					Harness.Do("tap PItemUnbeatableBall");
					Assert.True(Harness.Until(() => GameManager.GetFirstMySateOnSlot().GetComponent<UISprite>().spriteName == "ball_power", 5), Harness.Output);
				}
				// The outer orbit turns over the waiting ball without crashing it.
				var ball = GameManager.GetFirstMySateOnSlot().GetComponent<Satellite>();
				Harness.Run(3, 1 / 60f);
				Assert.Equal(GameState.MyTurn, GameManager.gameState);
				Assert.Equal(ball.gameObject, GameManager.GetFirstMySateOnSlot());
				// My ball goes to the inner orbit through a satellite on the middle one.
				GameManager.StopOrbits();
				ball.OrbitIndex = 0;
				var sate = (GameObject)Call(game, "InitSatellite", 1, 9020, false, GameObject.Find("GamePanel").transform, GameManager.GetTargetPosition(true, 1));
				sate.GetComponent<Satellite>().OnOrbit(true);
				Harness.Do("tap ShootButton");
				var destroyed = new List<string>();
				for (int i = 0; i < 90 && GameManager.gameState == GameState.Shooting; i++) {
					Host.Step(1 / 60f);
					destroyed.AddRange(GameManager.GetDestroyedObjects().Select(o => (string)o["objectName"]));
				}
				// The turn passes either way; the plain ball ends off the orbit with the satellite
				// intact, the invincible one on it with Satellite9020 gone, which sate == null
				// sees through Unity's null check for destroyed objects.
				Assert.Equal(GameState.OppTurn, GameManager.gameState);
				Assert.Equal(invincible, ball.IsOnOrbit);
				Assert.Equal(invincible, sate == null);
				Assert.Equal(invincible, destroyed.Contains("Satellite9020"));
			}
		}
	}

	static void Orbits(params int[] radius)
	{
		GameManager.Initialize();
		GameManager.CurrentOrbitCount = radius.Length;
		for (int i = 0; i < radius.Length; i++)
			GameManager.AddOrbitInfo(new OrbitInfo { index = i, radius = radius[i], maxSateCount = 1 });
	}

	/// <summary>
	/// Order 0 picks the innermost open orbit: once orbit 0 is full both calls give 1. A request
	/// for orbit 2 is returned by the call whose first argument is false, a request for full orbit
	/// 0 falls back to 1, and with all three full both calls give 2. Each orbit holds one
	/// satellite, so one IncreaseGenSateCount fills it.
	/// </summary>
	[Fact]
	public void TheNextOrbitIsTheRequestedOneElseTheInnermostOpenOneElseOneAtRandomByOrder()
	{
		Orbits(250, 350, 450);
		GameManager.SateOrder = 0;
		Assert.Equal(0, GameManager.GetAvailableOrbitIndex(true));
		GameManager.IncreaseGenSateCount(0);
		Assert.Equal(1, GameManager.GetAvailableOrbitIndex(true));
		Assert.Equal(1, GameManager.GetAvailableOrbitIndex(false, true));
		GameManager.SetNextOrbitIndex(2);
		Assert.Equal(2, GameManager.GetAvailableOrbitIndex(false, true));
		Assert.Equal(1, GameManager.GetAvailableOrbitIndex(true, true));
		GameManager.SetNextOrbitIndex(0);
		Assert.Equal(1, GameManager.GetAvailableOrbitIndex(false, true));
		GameManager.IncreaseGenSateCount(1);
		GameManager.IncreaseGenSateCount(2);
		Assert.Equal(2, GameManager.GetAvailableOrbitIndex(false, true));
		Assert.Equal(2, GameManager.GetAvailableOrbitIndex(true));

		// Order 1: 60/25/15 among three open orbits, 60/40 among two, closed ones never.
		foreach (var (closed, share) in new[] { (-1, new[] { 0.6, 0.25, 0.15 }), (0, new[] { 0, 0.6, 0.4 }) }) {
			Orbits(250, 350, 450);
			GameManager.SateOrder = 1;
			if (closed >= 0) GameManager.IncreaseGenSateCount(closed);
			var picks = Enumerable.Range(0, 3000).Select(_ => GameManager.GetAvailableOrbitIndex(false, true)).ToList();
			for (int i = 0; i < 3; i++)
				Assert.InRange(picks.Count(p => p == i) / 3000.0, share[i] - 0.04, share[i] + 0.04);
		}
	}

	/// <summary>
	/// The expected y values fit a front slot at the front satellite's orbit radius plus 244 below
	/// centre and the next slot 75 further down: 450 gives −694 and −769, and once the 250 ball
	/// leads, −494 and −569. The opponent's second slot on orbit 0 mirrors it at 569, and a third
	/// ball is refused while two wait; the hidden second ball still takes its own orbit's colour.
	/// </summary>
	[Fact]
	public void SlotsAreLaidOutAgainstTheFrontSatellitesOrbit()
	{
		using (var server = Harness.Server()) {
			var game = Lobby(server);
			Orbits(250, 450);
			GameManager.MyPositionSouth = true;
			var panel = GameObject.Find("GamePanel");
			Func<int, int, GameObject> add = (orbit, index) => GameManager.AddSateToMySlot(panel, (GameObject)Object.Instantiate(game.Satellites[0]), orbit, index);
			var first = add(1, 9010);
			var second = add(0, 9011);
			Assert.Null(add(0, 9012));
			Assert.Equal(new Vector3(0, -694, 0), first.transform.localPosition);
			Assert.Equal(new Vector3(0, -769, 0), second.transform.localPosition);
			Assert.False(first.GetComponent<Satellite>().IsHide());
			Assert.True(second.GetComponent<Satellite>().IsHide());
			Assert.Equal(GameUtils.GetSateColor(true, 250).g, second.GetComponent<UISprite>().color.g);
			Assert.Equal("Satellite9011", second.name);
			Assert.Equal(new Vector3(0, 569, 0), GameManager.GetOppSateSlotPosition(0, 1));

			GameManager.RemoveFirstMySateOnSlot();
			GameManager.ShiftMySatesOnSlot();
			Assert.Equal(new Vector3(0, -494, 0), second.transform.localPosition);
			Assert.False(second.GetComponent<Satellite>().IsHide());
			var third = add(1, 9013);
			Assert.Equal(new Vector3(0, -569, 0), third.transform.localPosition);
			Assert.False(third.GetComponent<Satellite>().IsHide());
		}
	}

	/// <summary>
	/// CalcCoin reads the static ShootCount, so that is set before each call; the boxed result is
	/// compared with an int, so CalcCoin must return int for these assertions to pass.
	/// </summary>
	[Fact]
	public void CoinsGrowEveryTwoShotsByTheGradeAndHeartsStayFromZeroToFive()
	{
		using (var server = Harness.Server()) {
			var game = Lobby(server);
			foreach (var (shots, grade, coin) in new[] { (0, Good, 1), (1, Great, 2), (5, Excellent, 9), (4, Incredible, 12), (7, Bomb, 4) }) {
				GameManager.ShootCount = shots;
				Assert.Equal(coin, Call(game, "CalcCoin", grade));
			}

			// From 4 hearts, two increases stop at 5 with MyHeart4 lit. From 2 opponent hearts,
			// DecreaseOppHeart returns true on going to 1, false on reaching 0, and false again at
			// 0, where the count stays.
			GameManager.MyHeartCount = 4;
			Call(game, "IncreaseMyHeart");
			Call(game, "IncreaseMyHeart");
			Assert.Equal(5, GameManager.MyHeartCount);
			Assert.Equal("icon_heart_on", GameObject.Find("MyHeart4").GetComponent<UISprite>().spriteName);
			GameManager.OppHeartCount = 2;
			Assert.True((bool)Call(game, "DecreaseOppHeart"));
			Assert.False((bool)Call(game, "DecreaseOppHeart"));
			Assert.False((bool)Call(game, "DecreaseOppHeart"));
			Assert.Equal(0, GameManager.OppHeartCount);
			Assert.Equal("icon_heart_off", GameObject.Find("OppHeart0").GetComponent<UISprite>().spriteName);
		}
	}

	static BSONObject Cmd(string cmd)
	{
		var o = new BSONObject();
		o["cmd"] = cmd;
		return o;
	}

	[Fact]
	public void DelayedMessagesRunOnePerFrameOnceTheirTimeHasPassed()
	{
		using (var server = Harness.Server()) {
			var game = Lobby(server);
			Assert.True(Harness.Match(), Harness.Output);
			Assert.True(Harness.Until(() => GameManager.gameState == GameState.MyTurn), Harness.Output);
			GameManager.StopOrbits();
			float now = GameManager.GetOrbitRunningTime();
			var orbitQueue = (SortedDictionary<float, List<BSONObject>>)typeof(Game).GetField("_orbitBaseDelayedMessageDic", Private).GetValue(game);
			// Unknown commands are expected to print Error: cmd: and their name. The earlier pair
			// runs first, one message per frame, while AtNow waits with the stopped orbits until
			// SetRunningTime moves the running time past now.
			orbitQueue[now] = new List<BSONObject> { Cmd("AtNow") };
			orbitQueue[now - 1] = new List<BSONObject> { Cmd("First"), Cmd("Second") };
			Host.Step(1 / 60f);
			Assert.Equal(new[] { 1, 0 }, new[] { Lines("Error: cmd: First"), Lines("Error: cmd: Second") });
			Host.Step(1 / 60f);
			Assert.Equal(1, Lines("Error: cmd: Second"));
			Harness.Do("wait 0.1");
			Assert.Equal(0, Lines("Error: cmd: AtNow"));
			GameManager.GetPlanetOrbit(0).SetRunningTime(now + 0.01f);
			Host.Step(1 / 60f);
			Assert.Equal(1, Lines("Error: cmd: AtNow"));
			Assert.Empty(orbitQueue);

			// A DELOBJ whose object is gone is dropped; the USEITEM behind it is still applied.
			var del = Cmd("DELOBJ");
			del["objectName"] = "Gone";
			var use = Cmd("USEITEM");
			use["itemType"] = (int)GameItemTypes.PlusTime;
			use["playerId"] = PeldaroNetwork.PlayerId;
			var plusTime = typeof(Game).GetField("_itemPlusTimeCount", Private);
			var count = (int)plusTime.GetValue(game);
			orbitQueue[now - 1] = new List<BSONObject> { del, use };
			Host.Step(1 / 60f);
			Host.Step(1 / 60f);
			Assert.Empty(orbitQueue);
			Assert.Equal(count - 1, (int)plusTime.GetValue(game));
			Assert.DoesNotContain("Exception", Harness.Output);

			// The queue keyed by Time.time also runs one message per frame: CHANGETURN first,
			// STARTTURN, which prints StartTurn, only on the next frame.
			var timeQueue = (SortedDictionary<float, List<BSONObject>>)typeof(Game).GetField("_timeBaseDelayedMessageDic", Private).GetValue(game);
			timeQueue[Time.time - 1] = new List<BSONObject> { Cmd("CHANGETURN"), Cmd("STARTTURN") };
			Host.Step(1 / 60f);
			Assert.Equal(0, Lines("StartTurn"));
			Host.Step(1 / 60f);
			Assert.Equal(1, Lines("StartTurn"));
			Assert.Empty(timeQueue);
		}
	}

	/// <summary>
	/// The expected texts fit the remaining seconds rounded up: 3 − 1.5 = 1.5 shows 2, 20 − 2.5 =
	/// 17.5 shows 18, one second at SpeedUpTime(4) takes 4 off to show 14, and a normal second
	/// after the release shows 13. Reaching 0 in PvP prints Opp Timeout once, and SetTimeout(1)
	/// brings a second one.
	/// </summary>
	[Fact]
	public void TheCounterTimesOutOnceAndCountsAddedAndSpedUpTime()
	{
		using (var server = Harness.Server()) {
			Lobby(server);
			GameManager.gameType = GameType.PvP;
			var counter = GameObject.Find("GameCounter").GetComponent<GameCounter>();
			counter.StartCountDown(3);
			Harness.Do("wait 1.5");
			Assert.Equal("2", Harness.Text("GameCounter"));
			Harness.Do("wait 3");
			Assert.Equal("0", Harness.Text("GameCounter"));
			Assert.Equal(1, Lines("Opp Timeout"));
			counter.SetTimeout(1);
			Harness.Do("wait 1.5");
			Assert.Equal(2, Lines("Opp Timeout"));

			counter.StartCountDown(20);
			Harness.Do("wait 2.5");
			Assert.Equal("18", Harness.Text("GameCounter"));
			counter.SpeedUpTime(4);
			Harness.Do("wait 1");
			Assert.Equal("14", Harness.Text("GameCounter"));
			counter.ReleaseSpeedUpTime();
			Harness.Do("wait 1");
			Assert.Equal("13", Harness.Text("GameCounter"));
			counter.AddTime(20);
			Harness.Do("wait 6");
			Assert.InRange(int.Parse(Harness.Text("GameCounter")), 31, 33);
		}
	}
}
