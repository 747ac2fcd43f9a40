/*
 * xUnit tests for the game's moving decorations: lobby orbit spin, spot particles, game-over
 * particle boxes, camera zoom and colour, the comet, scrolling stars, rotators, the lobby texture
 * animation, the turn-bottom frames and the snow fade. The first test plays a whole game through
 * Harness; the others reset Host, build bare objects with Harness.Child and step frames of fixed
 * length, so times and distances follow from the step sizes. Rotations are measured with Turned.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Harness;

public class DecorationTests
{
	/// <summary>
	/// Signed change of the local z angle, folded into −180..180 so a turn across 0 is not read as
	/// almost a full circle: from 10° to 350° gives (350 − 10 + 540) % 360 − 180 = −20. More than
	/// half a turn in one call would be misread.
	/// </summary>
	static float Turned(Transform t, System.Action during)
	{
		var before = t.localRotation.eulerAngles.z;
		during();
		return (t.localRotation.eulerAngles.z - before + 540) % 360 - 180;
	}

	[Fact]
	public void LobbyOrbitSpotParticlesGameOverBoxesAndGameCameraMoveInTheGameScene()
	{
		using (var server = Harness.Server(o => o.AiWait = 1)) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			var orbit = GameObject.Find("LobbyOrbit").transform;
			Assert.InRange(Turned(orbit, () => Harness.Do("wait 1")), -37f, -35f);

			// Any MenuPanel child not present now is taken as the next spot particle; from when it
			// is seen it must still exist after 4.8 s and be gone by 5.2 s, tested through Unity's
			// bool conversion for destroyed objects.
			var menu = GameObject.Find("MenuPanel").transform;
			var old = menu.Cast<Transform>().ToList();
			Assert.True(Harness.Until(() => menu.Cast<Transform>().Any(t => !old.Contains(t))));
			var spot = menu.Cast<Transform>().First(t => !old.Contains(t)).gameObject;
			Assert.StartsWith("SpotParticle", spot.name);
			Harness.Do("wait 4.8");
			Assert.True(spot);
			Harness.Do("wait 0.4");
			Assert.False(spot);

			Harness.Do("tap QuickStartButton");   // searching: a turn in 2 s instead of 10 s
			Assert.InRange(Turned(orbit, () => Harness.Do("wait 0.2")), -37f, -35f);
			Assert.True(Harness.Until(() => GameManager.gameState == GameState.MyTurn || GameManager.gameState == GameState.OppTurn), Harness.Output);
			Assert.True(Harness.PlayToGameOver(), Harness.Output);

			// A win box whose parent sits below centre marks a win; the box of the actual result
			// should then hold 4 to 7 particles after a second, the first falling over 10 units in
			// 0.5 s.
			var result = GameObject.Find("GameOverWinParticleBox").transform.parent.localPosition.y < 0 ? "Win" : "Lose";
			var box = GameObject.Find("GameOver" + result + "ParticleBox").transform;
			Harness.Do("wait 1");
			Assert.InRange(box.Cast<Transform>().Count(), 4, 7);
			var drop = box.Cast<Transform>().First();
			Assert.Equal("BoxParticle(Clone)", drop.name);
			var y = drop.localPosition.y;
			Harness.Do("wait 0.5");
			Assert.True(drop.localPosition.y < y - 10);

			var camera = GameObject.Find("GameCamera").GetComponent<Camera>();
			var zoom = camera.GetComponent<ZoomCamera>();
			// Zoom must land exactly on its target, 1 within 0.2 s out and 0.8 within 0.15 s in,
			// being partway at 0.05 s.
			zoom.ZoomOut();
			Harness.Do("wait 0.2");
			Assert.Equal(1f, camera.orthographicSize);
			zoom.ZoomIn();
			Harness.Do("wait 0.05");
			Assert.InRange(camera.orthographicSize, 0.81f, 0.99f);
			Harness.Do("wait 0.1");
			Assert.Equal(0.8f, camera.orthographicSize);
			var basic = camera.backgroundColor;
			var purple = GameUtils.GetBackgroundColor(GameBackgroundType.UseMyItem);
			// Blue must lie clearly between the start and UseMyItem colours after 0.5 s and equal
			// the target after 1.1 s, which with this Color's exact == needs the fade to finish on
			// it.
			camera.GetComponent<ChangeCameraColor>().ChangeColor(GameBackgroundType.UseMyItem);
			Harness.Do("wait 0.5");
			Assert.InRange(camera.backgroundColor.b, basic.b + 0.05f, purple.b - 0.05f);
			Harness.Do("wait 0.6");
			Assert.Equal(purple, camera.backgroundColor);
		}
	}

	[Fact]
	public void CometScrollingSpritesAndRotationsMoveEachFrame()
	{
		Host.Reset();
		var comet = Child(null, "Comet").AddComponent<MoveComet>().transform;
		Host.Step(0.1f);
		var start = comet.localPosition;
		Assert.True(Mathf.Abs(start.x) == 590 || Mathf.Abs(start.y) == 1010, "starts off screen: " + start);
		Host.Step(0.1f);
		var way = comet.localPosition - start;
		Assert.Equal(20f, way.magnitude, 2);
		Assert.True((comet.localRotation * new Vector3(0, 1, 0) - way.normalized).magnitude < 0.001f);

		// Nothing moves until running is set; then one 0.1 s step at speed 10 moves the near star
		// to x 10, and the far star at 1995 is expected at exactly −2000 with its y kept.
		var strip = Child(null, "Stars").AddComponent<ScrollSprite>();
		strip.speed = 10;
		var near = Child(strip.gameObject, "Star1").AddComponent<UISprite>().transform;
		var far = Child(strip.gameObject, "Star2").AddComponent<UISprite>().transform;
		far.localPosition = new Vector3(1995, 7, 0);
		Host.Step(0.1f);
		Assert.Equal(0f, near.localPosition.x);
		strip.running = true;
		Host.Step(0.1f);
		Assert.Equal(new Vector3(10, 0, 0), near.localPosition);
		Assert.Equal(new Vector3(-2000, 7, 0), far.localPosition);

		var spinner = Child(null, "Loading").AddComponent<Rotate>().transform;
		spinner.localPosition = new Vector3(5, 5, 0);
		var turner = Child(null, "Planet").AddComponent<RotateObject>();
		turner.x = new Vector3(0, 0, 5);
		Host.Step(0.1f);
		Assert.Equal(-40f, Turned(spinner, () => Host.Step(0.1f)), 2);
		Assert.Equal(new Vector3(5, 5, 0), spinner.localPosition);
		Assert.Equal(10f, Turned(turner.transform, () => Run(0.4f, 0.2f)), 2);
	}

	/// <summary>
	/// Only frames 0, 7, 42 and 100 have textures; the rest give null, shown as -. The list fits
	/// three 0.02 s steps per frame: frame 0 at step 2, 7 at 2 + 21 = 23, 42 at 2 + 126 = 128, 100
	/// at 302, which stays for its three steps and the 10 s rest of 500 steps until frame 0 returns
	/// at 805.
	/// </summary>
	[Fact]
	public void LobbyMotionPlaysItsHundredAndOneFramesThenRestsTenSeconds()
	{
		Host.Reset();
		var frames = new[] { 0, 7, 42, 100 }.ToDictionary(i => i, i => new Texture2D(1, 1) { name = "motion" + i });
		foreach (var f in frames) Host.RegisterResource("Motion/motion_lobby_" + f.Key.ToString("000"), f.Value);
		var motion = Child(null, "LobbyMotion").AddComponent<UITexture>();
		motion.gameObject.AddComponent<TextureAnimation>();
		var seen = new System.Collections.Generic.List<string>();
		string last = "-";
		for (int i = 0; i < 1000; i++) {
			Host.Step(0.02f);
			var name = motion.mainTexture == null ? "-" : motion.mainTexture.name;
			if (name != last) seen.Add(name + "@" + i);
			last = name;
		}
		Assert.Equal(new[] { "motion0@2", "-@5", "motion7@23", "-@26", "motion42@128", "-@131", "motion100@302", "motion0@805" }, seen.Take(8));
	}

	[Fact]
	public void TurnBottomCyclesItsFramesAndSnowRisesAndFades()
	{
		Host.Reset();
		var bottom = Child(null, "ParticleBottom");
		var sprite = bottom.AddComponent<UISprite>();
		var particles = bottom.AddComponent<ParticleBottom>();
		// Steps just over 0.1 s and keeps the sprite name without its first ten characters, so
		// each shown name must be at least that long; a null name adds an empty entry. Stop is
		// expected to hold the last frame.
		string Frames(int n)
		{
			var names = "";
			for (int i = 0; i < n; i++) {
				Host.Step(0.1001f);
				names += sprite.spriteName?.Substring(10) + " ";
			}
			return names.Trim();
		}
		Host.Step(0.1f);
		particles.MyTurn();
		Assert.Equal("turn_01 turn_02 turn_03 turn_01", Frames(4));
		particles.Attack();
		Assert.Equal("attack_01 attack_02", Frames(2));
		particles.Stop();
		Assert.Equal("attack_02 attack_02", Frames(2));

		// showAnimation activates the object; over 101 steps of 0.02 s the intensity is 50 at step
		// 50, then 100 − step: 25 at 75 and 0 at 100. maxParticles is half of it by integer
		// division (25 / 2 = 12) and start alpha intensity / 50, so 1, 0.5 and 0, and the object
		// ends inactive.
		var snow = Child(null, "SnowEffect");
		var controller = snow.AddComponent<SnowItemParticleController>();
		controller.particleSystems = Enumerable.Range(0, 3).Select(i => Child(snow, "Snow" + i).AddComponent<ParticleSystem>()).ToArray();
		snow.SetActive(false);
		controller.showAnimation();
		Assert.True(snow.activeSelf);
		for (int frame = 1; frame <= 101; frame++) {
			Host.Step(0.02f);
			if (frame == 50 || frame == 75 || frame == 100) {
				var intensity = frame == 50 ? 50 : 100 - frame;
				Assert.All(controller.particleSystems, p => Assert.Equal(intensity / 2, p.maxParticles));
				Assert.All(controller.particleSystems, p => Assert.Equal(intensity / 50f, p.startColor.a));
			}
		}
		Assert.False(snow.activeSelf);
	}
}
