/*
 * Checks lobby behaviour with a running player: the version and build-phase labels, a sound
 * setting that survives a restart, and a tutorial shown only on first start. It also checks that
 * QuickStart and CancelGame are each sent only in the matching peer state, and how the escape key
 * behaves in the lobby, during a search, in a match, on game over and in the quit prompt.
 */
using System.Text.RegularExpressions;
using Peldaro;
using UnityEngine;
using Xunit;

public class LobbyTests
{
	/// <summary>
	/// Shortcut to the network peer's state, which the tests poll to see whether a search is
	/// running or has ended.
	/// </summary>
	static PeerState State { get { return PeldaroNetwork.peldaroPeer.State; } }

	static string SoundSprite()
	{
		return GameObject.Find("SoundButton").GetComponent<UIButton>().normalSprite;
	}

	[Fact]
	public void ShowsVersionAndPhaseKeepsTheSoundSettingAndShowsTheTutorialOnce()
	{
		using (var server = Harness.Server()) {
			var data = Harness.NewData();
			try {
				// Both starts use the same data directory, so the sound setting and the tutorial
				// having been seen carry over to the second start.
				Harness.Player(server, data, "--phase", "Alpha");
				Assert.True(Harness.Lobby(), Harness.Output);
				Assert.Equal("v0.3.9", Harness.Text("VersionLabel"));
				Assert.Equal("Alpha", Harness.Text("BuildPhaseLabel"));
				Assert.NotNull(GameObject.Find("TutorialPopup"));
				Assert.Equal(1f, AudioListener.volume);
				Harness.Do("tap SoundButton");
				Assert.Equal(0f, AudioListener.volume);
				Assert.Equal("btn_sound_off", SoundSprite());

				Harness.Player(server, data, "--phase", "Production");
				Assert.True(Harness.Lobby(), Harness.Output);
				Assert.Equal("", Harness.Text("BuildPhaseLabel"));
				Assert.Null(GameObject.Find("TutorialPopup"));
				Assert.Equal(0f, AudioListener.volume);
				Assert.Equal("btn_sound_off", SoundSprite());
				Harness.Do("tap SoundButton");
				Assert.Equal(1f, AudioListener.volume);
				Assert.Equal("btn_sound_on", SoundSprite());
			} finally {
				// Phase is static; it is set back to Local whatever the outcome, so the --phase
				// arguments do not reach later tests.
				PeldaroSettings.Phase = PeldaroSettings.PeldaroPhase.Local;
			}
		}
	}

	[Fact]
	public void CancelsASearchAndSendsEachRequestOnlyInItsState()
	{
		using (var server = Harness.Server(o => o.AiWait = 60)) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			// There is nothing to cancel before a search starts, and a second QuickStart is
			// refused while one is already searching.
			Assert.False(PeldaroNetwork.CancelGame());
			Harness.Do("tap QuickStartButton");
			Assert.Equal("Searching...", Harness.Text("LobbyStatusLabel"));
			Assert.Equal(PeerState.QuickStarting, State);
			Assert.False(PeldaroNetwork.QuickStart());

			// A second tap on the same button cancels the search.
			Harness.Do("tap QuickStartButton");
			Assert.Equal("", Harness.Text("LobbyStatusLabel"));
			Assert.Equal(GameState.InLobby, GameManager.gameState);
			Assert.True(Harness.Until(() => State == PeerState.Logined), Harness.Output);
			Harness.Do("wait 0.5");
			// Each request must reach the server exactly once despite the extra calls above.
			Assert.Equal(1, Regex.Matches(Harness.Output, " QUICKSTART\n").Count);
			Assert.Equal(1, Regex.Matches(Harness.Output, " CANCELGAME\n").Count);
			Assert.Equal(GameState.InLobby, GameManager.gameState);
		}
	}

	[Fact]
	public void BackKeyClosesThePopupCancelsTheSearchGivesUpAndQuits()
	{
		using (var server = Harness.Server(o => o.AiWait = 1)) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			Assert.NotNull(GameObject.Find("TutorialPopup"));
			Harness.Do("key escape");
			// Waits long enough for the popup to finish closing.
			Harness.Do("wait 0.6");
			Assert.Null(GameObject.Find("TutorialPopup"));

			Harness.Do("tap QuickStartButton");
			Assert.Equal(PeerState.QuickStarting, State);
			Harness.Do("key escape");
			Harness.Do("wait 0.1");
			Assert.Equal("", Harness.Text("LobbyStatusLabel"));
			Assert.True(Harness.Until(() => State == PeerState.Logined), Harness.Output);

			Assert.True(Harness.Match(), Harness.Output);
			// On my turn the computer has nothing under way that could start a turn once the lobby is back.
			Assert.True(Harness.Until(() => GameManager.gameState == GameState.MyTurn), Harness.Output);
			// In a match, the first escape opens no popup; the second asks to give up, just like
			// the two GiveUpButton taps in the match tests.
			Harness.Do("key escape");
			Harness.Do("wait 0.1");
			Assert.Null(GameObject.Find("GeneralPopup"));
			Harness.Do("key escape");
			Harness.Do("wait 0.1");
			Assert.Equal("Do you really want to give up?", Harness.Text("PopupBodyLabel"));
			Harness.Do("tap PopupButton1");
			Assert.True(Harness.Until(() => GameObject.Find("GameOverPopup") != null), Harness.Output);

			Harness.Do("key escape");
			// Escape on the game-over popup must return to the lobby.
			Assert.True(Harness.Until(() => GameObject.Find("GameOverPopup") == null) && Harness.Lobby(), Harness.Output);
			Harness.Do("key escape");
			Harness.Do("wait 0.1");
			Assert.Equal("Do you want to quit the game?", Harness.Text("PopupBodyLabel"));
			// The quit flag is set only after the prompt is confirmed.
			Assert.False(Host.QuitRequested);
			Harness.Do("tap PopupButton1");
			Assert.True(Harness.Until(() => Host.QuitRequested, 5), Harness.Output);
		}
	}
}
