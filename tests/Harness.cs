// Test harness: the stand-in server in-process on free loopback ports, and the player's own Session
// (its scenes, options and commands) stepped frame by frame without sleeping.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using GameServer;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class Harness
{
	/// <summary>The certificate the servers share and the player trusts (tests.runsettings sets SSL_CERT_FILE).</summary>
	public static readonly string CertFile = Environment.GetEnvironmentVariable("SSL_CERT_FILE");
	static readonly LogWriter log = new LogWriter();

	static Harness()
	{
		Console.SetOut(log);
	}

	/// <summary>A server with the computer joining at once, unless configure says otherwise.</summary>
	public static StandInServer Server(Action<ServerOptions> configure = null)
	{
		var options = new ServerOptions { CertFile = CertFile, AiWait = 0 };
		if (configure != null) configure(options);
		return StandInServer.Start(options);
	}

	/// <summary>A fresh data folder: a new device.</summary>
	public static string NewData()
	{
		return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"))).FullName;
	}

	/// <summary>Starts the player (scene Login) against the server, as the start command does.</summary>
	public static void Player(StandInServer server, string data = null, params string[] args)
	{
		// The network layer is static, as in the game: the last test's connection goes first.
		PeldaroNetwork.Disconnect();
		PeldaroNetwork.Reconnecting = false;
		// So is GameManager: a match the last test left unfinished must not reach this lobby.
		GameManager.Initialize();
		var all = new List<string> { "--master", "127.0.0.1:" + server.HttpsPort, "--data", data ?? NewData() };
		all.AddRange(args);
		log.Clear();
		Session.Start(all.ToArray());
	}

	/// <summary>A player command (wait, tap, key, show), frames stepped without sleeping.</summary>
	public static void Do(string command)
	{
		Session.Execute(command, false);
	}

	/// <summary>
	/// Steps frames, giving the network a moment between them, until the condition holds; live: in
	/// real time (60 fps), as the other player runs; every quarter second runs every (if given).
	/// </summary>
	public static bool Until(Func<bool> condition, double seconds = 30, bool live = false, Action every = null)
	{
		var end = DateTime.UtcNow.AddSeconds(seconds);
		var next = DateTime.UtcNow;
		while (!condition()) {
			if (DateTime.UtcNow > end) return false;
			if (every != null && DateTime.UtcNow >= next) {
				every();
				next = DateTime.UtcNow.AddSeconds(0.25);
			}
			Session.Execute("wait 0.0167", live);
			Thread.Sleep(1);
		}
		return true;
	}

	/// <summary>A new object, under parent when given.</summary>
	public static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>Steps frames of dt for that many seconds.</summary>
	public static void Run(float seconds, float dt = 0.05f)
	{
		for (float t = 0; t < seconds - 1e-4f; t += dt) Host.Step(dt);
	}

	/// <summary>Login scene through to the lobby, logged in.</summary>
	public static bool Lobby()
	{
		// The version label is set by Game.Start: the lobby is up, not only its scene loaded.
		return Until(() => GameObject.Find("Game") != null && GameManager.gameState == GameState.InLobby
			&& PeldaroNetwork.peldaroPeer.State == Peldaro.PeerState.Logined && !string.IsNullOrEmpty(Text("VersionLabel")));
	}

	/// <summary>Quick start from the lobby until the match has begun (my turn or the opponent's).</summary>
	public static bool Match()
	{
		Do("tap QuickStartButton");
		return Until(() => GameManager.gameState == GameState.MyTurn || GameManager.gameState == GameState.OppTurn);
	}

	/// <summary>Shoots on each of my turns until the game over popup shows.</summary>
	public static bool PlayToGameOver(double seconds = 120)
	{
		return Until(() => {
			if (GameManager.gameState == GameState.MyTurn) Do("tap ShootButton");
			return GameObject.Find("GameOverPopup") != null;
		}, seconds);
	}

	public static string Text(string name)
	{
		var go = GameObject.Find(name);
		return go == null ? null : go.GetComponent<UILabel>().text;
	}

	public static bool Logged(string fragment)
	{
		return log.Text.Contains(fragment);
	}

	public static string Output { get { return log.Text; } }

	/// <summary>Keeps what the player and the server print since the player started.</summary>
	sealed class LogWriter : TextWriter
	{
		readonly StringBuilder text = new StringBuilder();
		public override Encoding Encoding { get { return Encoding.UTF8; } }
		public override void Write(char value) { lock (text) text.Append(value); }
		public override void Write(string value) { lock (text) text.Append(value); }
		public string Text { get { lock (text) return text.ToString(); } }
		public void Clear() { lock (text) text.Clear(); }
	}
}

/// <summary>Another player: the player program in a child process, fed commands on its input.</summary>
public sealed class OtherPlayer : IDisposable
{
	readonly Process process;
	readonly StringBuilder output = new StringBuilder();

	public OtherPlayer(StandInServer server, string data = null)
	{
		var info = new ProcessStartInfo("dotnet") {
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
		foreach (var a in new[] { "--master", "127.0.0.1:" + server.HttpsPort, "--data", data ?? Harness.NewData() }) info.ArgumentList.Add(a);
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

	/// <summary>Waits (not stepping this process's player) until the output holds the fragment.</summary>
	public bool Until(string fragment)
	{
		var end = DateTime.UtcNow.AddSeconds(30);
		while (!Has(fragment) && DateTime.UtcNow < end) Thread.Sleep(10);
		return Has(fragment);
	}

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
