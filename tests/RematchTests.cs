/*
 * Follows the play-again flow after a match: inviting the computer, an invite that times out, and
 * a two-player round of resign, invite, cancel, accept and decline. InMatch and OverInLobby serve
 * as wait conditions. A turn state means a match is running, and a game over popup with the peer
 * back at Logined means the match is over and the client is back in the lobby. The two-player test
 * drives an OtherPlayer through its own commands and checks its log only from a mark taken before
 * each step, so text from earlier steps cannot satisfy a check.
 */
using Peldaro;
using UnityEngine;
using Xunit;

public class RematchTests
{
	static bool InMatch()
	{
		return GameManager.gameState == GameState.MyTurn || GameManager.gameState == GameState.OppTurn;
	}

	static bool OverInLobby()
	{
		return GameObject.Find("GameOverPopup") != null && PeldaroNetwork.peldaroPeer.State == PeerState.Logined;
	}

	[Fact]
	public void PlayAgainInvitesTheComputerWhichAcceptsAndANewMatchStarts()
	{
		using (var server = Harness.Server()) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			Assert.True(Harness.Match(), Harness.Output);
			Assert.True(Harness.PlayToGameOver(), Harness.Output);
			Assert.True(Harness.Until(OverInLobby), Harness.Output);
			var result = Live.Result(Harness.Output);

			Harness.Do("tap PlayAgainButton");
			Assert.Equal(result[0] == result[1] ? "Let’s beat your opponent once again!" : "Time for revenge!", Harness.Text("RematchLoadingLabel"));
			// While my own invite is pending there is no Accept button.
			Assert.Null(GameObject.Find("RematchButton1"));
			// The server echoes my own invitation: Game.OnInvite must not show it as received.
			Assert.True(Harness.Until(() => Harness.Logged("OnInvite:")), Harness.Output);
			// After the echo the title stays empty and only the second button is present.
			Assert.Equal("", Harness.Text("RematchTitleLabel"));
			Assert.NotNull(GameObject.Find("RematchButton2"));

			Assert.True(Harness.Until(InMatch), Harness.Output);
			// The computer accepted and the new match is an AI game.
			Assert.True(Harness.Logged("Accepted. Connecting"), Harness.Output);
			Assert.Equal(GameType.AI, GameManager.gameType);
		}
	}

	[Fact]
	public void AnInviteTimingOutSaysNoResponseAndTurnsPlayAgainOff()
	{
		using (var server = Harness.Server()) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			Assert.True(Harness.Match(), Harness.Output);
			// Ends the match at once as a Failure instead of playing it out.
			Assert.True(PeldaroNetwork.GameOver(GameOverType.Failure));
			Assert.True(Harness.Until(OverInLobby), Harness.Output);
			var gameOver = GameObject.Find("GameOverPopup").GetComponent<GameOverPopupManager>();

			Harness.Do("tap PlayAgainButton");
			// The timeout is sent straight to the popup instead of being waited for.
			GameObject.Find("RematchPopup").SendMessage("OnInviteTimeout");
			Assert.Equal("No response.", Harness.Text("RematchBodyLabel"));
			Assert.Null(GameObject.Find("RematchLoading"));
			// Play again stays enabled while No response is shown and is disabled once the popup
			// has closed.
			Assert.True(gameOver.PlayAgainButton.isEnabled);
			Assert.True(Harness.Until(() => GameObject.Find("RematchPopup") == null), Harness.Output);
			Assert.False(gameOver.PlayAgainButton.isEnabled);
		}
	}

	static void Resign()
	{
		// After two taps the confirmation question is shown, and PopupButton1 confirms it.
		Harness.Do("tap GiveUpButton");
		Harness.Do("tap GiveUpButton");
		Assert.Equal("Do you really want to give up?", Harness.Text("PopupBodyLabel"));
		Harness.Do("tap PopupButton1");
	}

	[Fact]
	public void TwoPlayersResignInviteCancelAcceptAndDecline()
	{
		using (var server = Harness.Server(o => o.AiWait = 60))
		using (var other = new OtherPlayer(server)) {
			Live.Match(server, other);
			string opp = GameManager.OppUserName;

			// I resign: my result carries the penalty (no free item), the winner is told I left.
			int mark = other.Mark;
			Resign();
			// The longer limit and the extra flag are passed wherever the other player must
			// progress too.
			Assert.True(Harness.Until(OverInLobby, 20, true), Harness.Output);
			Assert.Null(GameObject.Find("FreeItemButton"));
			Assert.True(Live.Shows(other, "PopupBodyLabel: Your opponent left the game.", mark), other.Output);
			Assert.True(Live.Shows(other, "GameOverCoinCountLabel", mark), other.Output);

			// The winner invites me, then cancels.
			mark = other.Mark;
			other.Do("tap PlayAgainButton");
			// Waits for both the Accept label here and the other player's own log of the invite.
			Assert.True(Harness.Until(() => Harness.Text("RematchButton1Label") == "Accept" && other.Has("OnInvite:", mark), 20, true), Harness.Output + other.Output);
			Assert.Equal("Rematch", Harness.Text("RematchTitleLabel"));
			Assert.Equal("'" + opp + "' wants to play again.\nDo you accept?", Harness.Text("RematchBodyLabel"));
			other.Do("tap RematchButton2");
			// A cancel replaces the body with the cancel text, removes both buttons, and then
			// closes the popup.
			Assert.True(Harness.Until(() => Harness.Text("RematchBodyLabel") == opp + " cancelled match request", 20, true), Harness.Output);
			Assert.Null(GameObject.Find("RematchButton1"));
			Assert.Null(GameObject.Find("RematchButton2"));
			Assert.True(Harness.Until(() => GameObject.Find("RematchPopup") == null, 20, true), Harness.Output);
			Harness.Until(() => false, 1, true);   // the other side's popup finishes closing before it shows again

			// Invited again, I accept: a new match between us.
			other.Do("tap PlayAgainButton");
			Assert.True(Harness.Until(() => Harness.Text("RematchButton1Label") == "Accept", 20, true), Harness.Output + other.Output);
			Harness.Do("tap RematchButton1");
			// Accepting shows the starting text and removes the Accept button.
			Assert.Equal("Game is now starting", Harness.Text("RematchLoadingLabel"));
			Assert.Null(GameObject.Find("RematchButton1"));
			Assert.True(Harness.Until(InMatch, 20, true), Harness.Output + other.Output);
			// PvP shows the rematch is against the other player, not the computer.
			Assert.Equal(GameType.PvP, GameManager.gameType);

			// I invite after losing again; the other declines.
			mark = other.Mark;
			Resign();
			Assert.True(Harness.Until(OverInLobby, 20, true), Harness.Output);
			Assert.True(Live.Shows(other, "GameOverCoinCountLabel", mark), other.Output);
			mark = other.Mark;
			Harness.Do("tap PlayAgainButton");
			Assert.Equal("Time for revenge!", Harness.Text("RematchLoadingLabel"));
			Assert.True(Harness.Until(() => other.Has("OnInvite:", mark), 20, true), other.Output);
			other.Do("tap RematchButton2");
			Assert.True(Harness.Until(() => Harness.Text("RematchBodyLabel") == "'" + opp + "' declined", 20, true), Harness.Output);
			// After a decline, play again stays disabled.
			Assert.False(GameObject.Find("GameOverPopup").GetComponent<GameOverPopupManager>().PlayAgainButton.isEnabled);
		}
	}
}
