/*
 * Runs two clients against one server, this process and an OtherPlayer, both stepped in real time.
 * Live.Match brings both to the lobby, waits until the other's log shows a Time: line, starts both
 * quick starts and waits for a PvP turn here. Each side's result comes from the -----winnerId line
 * it logs, so the two views can be compared.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The in-process player stepped in real time (60 fps), as the other player runs.</summary>
static class Live
{
	/// <summary>Until the other player's `show` prints the fragment (after mark).</summary>
	public static bool Shows(OtherPlayer other, string fragment, int mark, double seconds = 20)
	{
		// Each poll also makes the other player run show, so its log gets fresh text to match.
		return Harness.Until(() => other.Has(fragment, mark), seconds, true, () => other.Do("show"));
	}

	/// <summary>Both players in the lobby, both quick start, until the match has begun here.</summary>
	public static void Match(GameServer.StandInServer server, OtherPlayer other)
	{
		Harness.Player(server);
		Assert.True(Harness.Lobby(), Harness.Output);
		Assert.True(Harness.Until(() => other.Has("Time: "), 20, true), other.Output);
		other.Do("tap QuickStartButton");
		Harness.Do("tap QuickStartButton");
		Assert.True(Harness.Until(() => GameManager.gameState == GameState.MyTurn || GameManager.gameState == GameState.OppTurn, 20, true),
			Harness.Output + other.Output);
		Assert.Equal(GameType.PvP, GameManager.gameType);
	}

	/// <summary>Winner and own user id from the "-----winnerId" line of Game.OnGameOver.</summary>
	public static int[] Result(string output)
	{
		var m = Regex.Match(output, @"-----winnerId: (\d+), myUserId: (\d+)");
		Assert.True(m.Success, output);
		return new[] { int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value) };
	}
}

public class TwoPlayerTests
{
	[Fact]
	public void TwoPlayersPlayAMatchToOppositeResults()
	{
		using (var server = Harness.Server(o => o.AiWait = 60))
		using (var other = new OtherPlayer(server)) {
			Live.Match(server, other);
			// Each check taps Shoot here on my turn while the extra action taps Shoot on the other
			// side, until both have a result.
			Assert.True(Harness.Until(() => {
				if (GameManager.gameState == GameState.MyTurn) Harness.Do("tap ShootButton");
				return GameObject.Find("GameOverPopup") != null && other.Has("-----winnerId");
			}, 40, true, () => other.Do("tap ShootButton")), Harness.Output + other.Output);

			// The other side's shots were replayed here after the orbit sync.
			Assert.True(Harness.Logged("doneSyncOrbit: 0") && Harness.Logged("ShootOppSate"), Harness.Output);
			var mine = Live.Result(Harness.Output);
			var theirs = Live.Result(other.Output);
			// Both sides name the same winner, the other's own id is my opponent id, the winner is
			// one of the two, and the loser has no hearts left.
			Assert.Equal(mine[0], theirs[0]);
			Assert.Equal(GameManager.OppUserId, theirs[1]);
			Assert.Contains(mine[0], new[] { mine[1], theirs[1] });
			Assert.Equal(0, mine[0] == mine[1] ? GameManager.OppHeartCount : GameManager.MyHeartCount);
		}
	}

	[Fact]
	public void AnOpponentDroppingMidGameGivesADisconnectWin()
	{
		using (var server = Harness.Server(o => o.AiWait = 60))
		using (var other = new OtherPlayer(server)) {
			Live.Match(server, other);
			// Disposing the other player mid-match is the drop.
			other.Dispose();
			Assert.True(Harness.Until(() => Harness.Text("PopupBodyLabel") == "Your opponent left the game duto to network connection error.", 20, true),
				Harness.Output);
			Assert.True(Harness.Until(() => GameObject.Find("GameOverPopup") != null, 20, true), Harness.Output);
			var result = Live.Result(Harness.Output);
			Assert.Equal(result[1], result[0]);
			Assert.NotNull(GameObject.Find("FreeItemButton"));
		}
	}

	[Fact]
	public void AGameOverForMyNetworkProblemShowsItsNotice()
	{
		using (var server = Harness.Server()) {
			Harness.Player(server);
			Assert.True(Harness.Lobby(), Harness.Output);
			Assert.True(Harness.Match(), Harness.Output);
			Assert.True(PeldaroNetwork.GameOver(GameOverType.DisconnectMe));
			// The network notice comes first, and the game over popup appears only after it.
			Assert.True(Harness.Until(() => Harness.Text("PopupBodyLabel") == "The game is experiencing network problems."), Harness.Output);
			Assert.Null(GameObject.Find("GameOverPopup"));
			Assert.True(Harness.Until(() => GameObject.Find("GameOverPopup") != null), Harness.Output);
		}
	}
}
