/*
 * Checks the reward and social features reached from the lobby and the game over popup: the free
 * item for a watched ad, sign-in moving a guest account, the rate popup's delayed store link, and
 * the share buttons. Ad outcomes are set through Advertisement.TestResult and restored in finally
 * blocks. Count escapes its fragment before matching, so URL text with '?' or '.' is counted
 * literally in the client log.
 */
using System.Text.RegularExpressions;
using Kernys.Bson;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class SocialTests
{
	static bool Shown(string name) { return GameObject.Find(name) != null; }

	static int Count(string fragment) { return Regex.Matches(Harness.Output, Regex.Escape(fragment)).Count; }

	[Fact]
	public void GameOverFreeItemGivesPlusTimeForAWatchedAd()
	{
		using (var server = Harness.Server()) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			Assert.True(Harness.Match(), Harness.Output);
			Assert.True(Harness.PlayToGameOver(), Harness.Output);
			Assert.True(Harness.Until(() => PeldaroNetwork.peldaroPeer.State == Peldaro.PeerState.Logined), Harness.Output);
			// Read once the peer is back at Logined, so the reward is measured from the settled
			// count.
			var plusTime = PeldaroNetwork.ItemPlusTimeCount;
			Harness.Do("tap FreeItemButton");
			Assert.False(Shown("FreeItemButton"));
			Assert.True(Harness.Until(() => Shown("CongratsPopup")), Harness.Output);
			Assert.True(Shown("CongratsPlusTime") && !Shown("CongratsSlowOrbit"));
			Assert.Equal(plusTime + 1, PeldaroNetwork.ItemPlusTimeCount);
		}
	}

	[Fact]
	public void GameOverFreeItemAlternatesAndAFailedAdCreditsNothing()
	{
		using (var server = Harness.Server()) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			var popups = GameObject.Find("Popups").GetComponent<LobbyPopupManager>();
			void FreeItem()
			{
				// Shows the game over popup directly from a hand-made result instead of playing a
				// match.
				popups.showGameOverPopup(new BSONObject { ["winnerId"] = 0, ["rewardCoin"] = 0 });
				Harness.Do("tap FreeItemButton");
			}
			FreeItem();
			// Rewards alternate from counts of 3: plus time to 4, then slow orbit to 4 with its
			// own congrats, then plus time to 5.
			Assert.True(Harness.Until(() => PeldaroNetwork.ItemPlusTimeCount == 4), Harness.Output);
			FreeItem();
			Assert.True(Harness.Until(() => PeldaroNetwork.ItemSlowOrbitCount == 4), Harness.Output);
			Assert.True(Shown("CongratsSlowOrbit") && !Shown("CongratsPlusTime"));
			FreeItem();
			Assert.True(Harness.Until(() => PeldaroNetwork.ItemPlusTimeCount == 5), Harness.Output);

			// A failed ad credits nothing, so both counts keep their last values.
			Advertisement.TestResult = ShowResult.Failed;
			try {
				FreeItem();
			} finally {
				Advertisement.TestResult = ShowResult.Finished;
			}
			Assert.Equal("Ad watch canceled", Harness.Text("PopupBodyLabel"));
			Harness.Do("wait 0.5");
			Assert.Equal(5, PeldaroNetwork.ItemPlusTimeCount);
			Assert.Equal(4, PeldaroNetwork.ItemSlowOrbitCount);
		}
	}

	[Fact]
	public void RankSignsInMovesTheGuestToTheAccountAndShowsTheLeaderboard()
	{
		// socialLogined is cleared before and after, and the sign-in id and name are reset in
		// finally, so other tests start signed out.
		PeldaroNetwork.socialLogined = false;
		try {
			using (var server = Harness.Server()) {
				var data = Harness.NewData();
				Harness.Player(server, data, "--signin-id", "g42", "--signin-name", "Ann");
				Assert.True(Harness.Lobby(), Harness.Output);
				var guest = PeldaroNetwork.metaKey;
				var id = PeldaroNetwork.userId;
				var game = GameObject.Find("Game");
				Harness.Do("tap RankButton");
				// Tapping Rank signs in, drops the lobby connection and logs in again; game still
				// being non-null shows the Login scene was not reloaded.
				Assert.True(Harness.Until(() => Harness.Logged("OnDisconnected: LobbyServer") && Harness.Lobby()), Harness.Output);
				Assert.True(game != null, "the migration went back to the Login scene");
				// The server log shows the guest metaKey moved to Gg42 while the user id stays the
				// same.
				Assert.True(Harness.Logged("server: account " + guest + " -> Gg42 (user " + id + ")"), Harness.Output);
				Assert.Equal("Gg42", PeldaroNetwork.metaKey);
				Assert.Equal(id, PeldaroNetwork.userId);
				Assert.Equal("g42", PlayerPrefs.GetString("GoogleID"));

				Harness.Do("tap RankButton");
				// Now signed in, a second tap logs the leaderboard with Ann first at 0.
				Assert.True(Harness.Logged("Leaderboard " + GameUtils.GetLeaderBoardId() + ":\n  1. Ann (g42) 0"), Harness.Output);

				// Restarting on the same data without sign-in arguments still logs in as Gg42.
				Harness.Player(server, data);
				Assert.True(Harness.Lobby(), Harness.Output);
				Assert.Equal("Gg42", PeldaroNetwork.metaKey);
				Assert.Equal(id, PeldaroNetwork.userId);
			}
		} finally {
			PeldaroNetwork.socialLogined = false;
			GooglePlayGames.PlayGamesPlatform.SignInId = GooglePlayGames.PlayGamesPlatform.SignInName = null;
		}
	}

	[Fact]
	public void RateOpensTheStoreAfterThreeSecondsUnlessClosedAndShareOpensFourUrls()
	{
		using (var server = Harness.Server()) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			const string store = "OpenURL: market://details?id=";
			Harness.Do("tap RateButton");
			Assert.True(Shown("MarketPopup"));
			// The store link opens between 2.9 and 3.1 s after the tap, and the popup is gone a
			// second later.
			Harness.Do("wait 2.9");
			Assert.Equal(0, Count(store));
			Harness.Do("wait 0.2");
			Assert.Equal(1, Count(store));
			Harness.Do("wait 1");
			Assert.False(Shown("MarketPopup"));

			Harness.Do("tap RateButton");
			Harness.Do("wait 1");
			// Closing after 1 s cancels the pending link, so the count stays at 1.
			Harness.Do("tap MarketCloseButton");
			Harness.Do("wait 3");
			Assert.False(Shown("MarketPopup"));
			Assert.Equal(1, Count(store));

			Harness.Do("tap ShareButton");
			foreach (var b in new[] { "ShareFacebook", "ShareTwitter", "ShareSMS", "ShareMail" })
				Harness.Do("tap " + b);
			// Five OpenURL lines: the earlier store link plus one for each share button.
			Assert.Equal(5, Count("OpenURL: "));
			Assert.True(Harness.Logged("OpenURL: http://www.facebook.com/dialog/feed?") && Harness.Logged("OpenURL: http://twitter.com/intent/tweet?")
				&& Harness.Logged("OpenURL: sms:?body=") && Harness.Logged("OpenURL: mailto:?subject="), Harness.Output);
		}
	}
}
