using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>A second player: the player program in a child process, fed commands on its input.</summary>
sealed class OtherPlayer : IDisposable
{
	readonly Process process;
	readonly StringBuilder output = new StringBuilder();

	public OtherPlayer(GameServer.StandInServer server)
	{
		var info = new ProcessStartInfo("dotnet") {
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
		info.ArgumentList.Add(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../player/bin/Debug/net10.0/Player.dll")));
		foreach (var a in new[] { "--master", "127.0.0.1:" + server.HttpsPort, "--data", Harness.NewData() }) info.ArgumentList.Add(a);
		info.Environment["SSL_CERT_FILE"] = Harness.CertFile;
		process = Process.Start(info);
		DataReceivedEventHandler keep = (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
		process.OutputDataReceived += keep;
		process.ErrorDataReceived += keep;
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
	}

	public string Output { get { lock (output) return output.ToString(); } }

	public int Mark { get { return Output.Length; } }

	public bool Has(string fragment, int from = 0) { return Output.IndexOf(fragment, from, StringComparison.Ordinal) >= 0; }

	public void Do(string command)
	{
		if (!process.HasExited) process.StandardInput.WriteLine(command);
	}

	public void Dispose()
	{
		if (!process.HasExited) {
			Do("quit");
			if (!process.WaitForExit(5000)) process.Kill();
		}
	}
}

/// <summary>The in-process player stepped in real time (60 fps), as the other player runs.</summary>
static class Live
{
	/// <summary>Steps frames until the condition holds; every quarter second runs every (if given).</summary>
	public static bool Until(Func<bool> condition, double seconds = 20, Action every = null)
	{
		var end = DateTime.UtcNow.AddSeconds(seconds);
		var next = DateTime.UtcNow;
		while (!condition()) {
			if (DateTime.UtcNow > end) return false;
			if (every != null && DateTime.UtcNow >= next) {
				every();
				next = DateTime.UtcNow.AddSeconds(0.25);
			}
			Session.Execute("wait 0.016", true);
		}
		return true;
	}

	/// <summary>Until the other player's `show` prints the fragment (after mark).</summary>
	public static bool Shows(OtherPlayer other, string fragment, int mark, double seconds = 20)
	{
		return Until(() => other.Has(fragment, mark), seconds, () => other.Do("show"));
	}

	/// <summary>Both players in the lobby, both quick start, until the match has begun here.</summary>
	public static void Match(GameServer.StandInServer server, OtherPlayer other)
	{
		Harness.Player(server);
		Assert.True(Harness.Lobby(), Harness.Output);
		Assert.True(Until(() => other.Has("Time: ")), other.Output);
		other.Do("tap QuickStartButton");
		Harness.Do("tap QuickStartButton");
		Assert.True(Until(() => GameManager.gameState == GameState.MyTurn || GameManager.gameState == GameState.OppTurn),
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

public class TwoPlayerTests : IDisposable
{
	// The engine is static: no match is left behind for the next test's Game.Start.
	public void Dispose() { GameManager.Initialize(); }

	[Fact]
	public void TwoPlayersPlayAMatchToOppositeResults()
	{
		using (var server = Harness.Server(o => o.AiWait = 60))
		using (var other = new OtherPlayer(server)) {
			Live.Match(server, other);
			Assert.True(Live.Until(() => {
				if (GameManager.gameState == GameState.MyTurn) Harness.Do("tap ShootButton");
				return GameObject.Find("GameOverPopup") != null && other.Has("-----winnerId");
			}, 40, () => other.Do("tap ShootButton")), Harness.Output + other.Output);

			// The other side's shots were replayed here after the orbit sync.
			Assert.True(Harness.Logged("doneSyncOrbit: 0") && Harness.Logged("ShootOppSate"), Harness.Output);
			var mine = Live.Result(Harness.Output);
			var theirs = Live.Result(other.Output);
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
			other.Dispose();
			Assert.True(Live.Until(() => Harness.Text("PopupBodyLabel") == "Your opponent left the game duto to network connection error."),
				Harness.Output);
			Assert.True(Live.Until(() => GameObject.Find("GameOverPopup") != null), Harness.Output);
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
			Assert.True(Harness.Until(() => Harness.Text("PopupBodyLabel") == "The game is experiencing network problems."), Harness.Output);
			Assert.Null(GameObject.Find("GameOverPopup"));
			Assert.True(Harness.Until(() => GameObject.Find("GameOverPopup") != null), Harness.Output);
		}
	}
}
