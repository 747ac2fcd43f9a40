/*
 * Plays whole matches against the computer through Harness. The first test lets a turn time out,
 * then keeps shooting on every turn until game over, checking hearts, shot grades, coins, the
 * reward and the lobby figures afterwards. The second test checks the two-step give-up button, the
 * confirmation popup and the loss penalty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class MatchTests
{
	[Fact]
	public void PlaysTheComputerToGameOverAndBackToTheLobby()
	{
		using (var server = Harness.Server()) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			Assert.True(Harness.Match(), Harness.Output);

			Assert.Equal(GameType.AI, GameManager.gameType);
			Assert.Equal(1, GameManager.CurrentOrbitCount);
			var center = GameObject.Find("Center0");
			// A match starts with one orbit holding three satellites, two slot satellites on each
			// side and three hearts.
			Assert.Equal(3, center.transform.Cast<Transform>().Count(t => t.CompareTag("Satellite")));
			Assert.Equal(2, GameManager.MySlotSateGos.Count);
			Assert.Equal(2, GameManager.OppSlotSateGos.Count);
			Assert.Equal(3, GameManager.MyHeartCount);

			// My first turn runs out without a shot: a heart is lost.
			Assert.True(Harness.Until(() => GameManager.gameState == GameState.MyTurn), Harness.Output);
			// Gives the turn up to 20 s to run out.
			Assert.True(Harness.Until(() => GameManager.gameState != GameState.MyTurn, 20), Harness.Output);
			Assert.Equal(2, GameManager.MyHeartCount);
			Assert.Equal("0", Harness.Text("GameCounter"));
			Assert.Equal("icon_heart_off", GameObject.Find("MyHeart2").GetComponent<UISprite>().spriteName);
			Assert.Equal("0", Harness.Text("MyShootCountLabel"));

			var grades = new HashSet<string>();
			// On every poll this taps Shoot if it is the player's turn, and collects each label
			// under ParticleCircle; a label with a child gets :coins appended from that child's
			// text.
			Assert.True(Harness.Until(() => {
				if (GameManager.gameState == GameState.MyTurn) Harness.Do("tap ShootButton");
				foreach (Transform t in GameObject.Find("ParticleCircle").transform) {
					var child = t.Cast<Transform>().FirstOrDefault();
					var coin = child != null ? ":" + child.GetComponentInChildren<UILabel>().text : "";
					grades.Add(t.GetComponent<UILabel>().text + coin);
				}
				return GameObject.Find("GameOverPopup") != null;
			}, 120), Harness.Output);
			Assert.True(Harness.Logged("ShootOppSate"), Harness.Output);
			Assert.NotEmpty(grades);
			// Landed shots show their grade with the coins won, crashes show Oops alone.
			Assert.All(grades, g => Assert.Matches("^(Oops|(Good|Great|Excellent|Incredible):[1-9][0-9]*)$", g));
			Assert.Equal(GameManager.Coin.ToString("#,##0"), Harness.Text("GameCoinLabel"));

			// The match ended, so at least one side must still have hearts.
			bool won = GameManager.MyHeartCount > 0;
			Assert.True(won || GameManager.OppHeartCount > 0);
			Harness.Do("wait 1");
			// The reward is the match's coins, and 10 more for a win.
			var reward = (GameManager.Coin + (won ? 10 : 0)).ToString("#,##0");
			Assert.Equal(reward, Harness.Text("GameOverCoinCountLabel"));
			// The win banner sits at −200 after a win and at 20000 otherwise.
			Assert.Equal(won ? -200f : 20000f, GameObject.Find("GameOverWin").transform.localPosition.y);
			Assert.NotNull(GameObject.Find("FreeItemButton"));

			Harness.Do("tap LobbyButton");
			Assert.True(Harness.Lobby(), Harness.Output);
			// One LOGIN comes from starting and one from returning to the lobby.
			Assert.Equal(2, Regex.Matches(Harness.Output, "^server: \\S+ LOGIN", RegexOptions.Multiline).Count);
			Assert.Equal(won ? "1" : "0", Harness.Text("WonCountLabel"));
			Assert.Equal(reward, Harness.Text("CoinCountLabel"));
			Harness.Do("wait 1");
			Assert.Null(GameObject.Find("GameOverPopup"));
		}
	}

	[Fact]
	public void GivingUpSlidesTheButtonInAsksAndResignsWithAPenalty()
	{
		using (var server = Harness.Server()) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			Assert.True(Harness.Match(), Harness.Output);
			var button = GameObject.Find("GiveUpButton").transform;
			float x = GameObject.Find("MyProfile").transform.localPosition.x;
			// The button starts 234 to the left of the profile; the first tap slides it onto the
			// profile's x.
			Assert.Equal(x - 234, button.localPosition.x);

			Harness.Do("tap GiveUpButton");
			Harness.Do("wait 0.5");
			Assert.Equal(x, button.localPosition.x);
			// The first tap only slides the button, so no popup appears yet.
			Assert.Null(GameObject.Find("GeneralPopup"));

			Harness.Do("tap GiveUpButton");
			Harness.Do("wait 0.5");
			Assert.Equal("Do you really want to give up?", Harness.Text("PopupBodyLabel"));
			Assert.Equal("Give Up", Harness.Text("PopupButton1Label"));
			Harness.Do("tap PopupButton1");
			Assert.True(Harness.Until(() => GameObject.Find("GameOverPopup") != null, 10), Harness.Output);
			Assert.True(Harness.Logged("Give up"), Harness.Output);
			Harness.Do("wait 1");
			Assert.Null(GameObject.Find("FreeItemButton"));
			Assert.Equal(-200f, GameObject.Find("GameOverLose").transform.localPosition.y);
			// Giving up pays no coins and offers no free item.
			Assert.Equal("0", Harness.Text("GameOverCoinCountLabel"));
		}
	}
}
