// Replaces the Unity player's host loop: options, scene start, frames paced at Application.targetFrameRate and typed commands.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// One running player. Start sets it up and loads "Login"; Execute runs one typed command
/// (tests call it in-process with realTime false: frames are stepped without sleeping); Run
/// reads commands from a reader between real-time frames until quit, end of input or
/// Application.Quit.
/// </summary>
public static class Session
{
	static readonly Stopwatch clock = Stopwatch.StartNew();
	static double nextFrameAt;

	/// <summary>
	/// Options: --master host:port, --data DIR (default ./player-data), --phase
	/// Local|Alpha|Production, --signin-id ID, --signin-name NAME.
	/// </summary>
	public static void Start(string[] args)
	{
		string data = "player-data";
		for (int i = 0; i < args.Length; i += 2) {
			if (i + 1 >= args.Length) throw new ArgumentException("missing value for " + args[i]);
			string value = args[i + 1];
			switch (args[i]) {
			case "--master": PeldaroSettings.MasterServerAddress = value; break;
			case "--data": data = value; break;
			case "--phase": PeldaroSettings.Phase = Enum.Parse<PeldaroSettings.PeldaroPhase>(value, true); break;
			case "--signin-id": GooglePlayGames.PlayGamesPlatform.SignInId = value; break;
			case "--signin-name": GooglePlayGames.PlayGamesPlatform.SignInName = value; break;
			default: throw new ArgumentException("unknown option " + args[i]);
			}
		}
		Host.Reset();
		Host.DataPath = Directory.CreateDirectory(Path.GetFullPath(data)).FullName;
		Scenes.Register();
		Host.LoadScene("Login");
		nextFrameAt = clock.Elapsed.TotalSeconds;
	}

	/// <summary>Runs one command; false once the player should end (quit or Application.Quit).</summary>
	public static bool Execute(string command, bool realTime)
	{
		string line = command.Trim();
		int space = line.IndexOf(' ');
		string verb = space < 0 ? line : line.Substring(0, space);
		string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
		KeyCode key;
		double seconds;
		switch (verb) {
		case "":
			break;
		case "wait":
			if (!double.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds)) {
				Console.WriteLine("wait: not a number of seconds: " + arg);
				break;
			}
			for (double t = 0; t < seconds - 1e-6 && !Host.QuitRequested; )
				t += Frame(realTime);
			break;
		case "tap":
			var go = GameObject.Find(arg);
			if (go == null)
				Console.WriteLine("tap: " + arg + " not found");
			else
				go.SendMessage("OnClick");
			break;
		case "key":
			if (Enum.TryParse(arg, true, out key))
				Host.PressKey(key);
			else
				Console.WriteLine("key: unknown key " + arg);
			break;
		case "show":
			foreach (var o in Host.SceneObjects()) {
				var label = o.activeInHierarchy ? o.GetComponent<UILabel>() : null;
				if (label != null)
					Console.WriteLine(o.name + ": " + (label.text ?? "").Replace("\n", "\\n"));
			}
			break;
		case "quit":
			return false;
		default:
			Console.WriteLine("unknown command: " + line + " (wait SECONDS, tap NAME, key escape, show, quit)");
			break;
		}
		return !Host.QuitRequested;
	}

	/// <summary>
	/// Steps one frame of 1/targetFrameRate seconds; in real time it first sleeps until that frame
	/// is due. Returns the frame's length.
	/// </summary>
	static double Frame(bool realTime)
	{
		double dt = 1.0 / Application.targetFrameRate;
		if (realTime) {
			nextFrameAt += dt;
			double ahead = nextFrameAt - clock.Elapsed.TotalSeconds;
			if (ahead > 0)
				Thread.Sleep(TimeSpan.FromSeconds(ahead));
			else if (ahead < -0.5)
				nextFrameAt = clock.Elapsed.TotalSeconds;   // far behind: do not rush to catch up
		}
		Host.Step((float)dt);
		return dt;
	}

	/// <summary>
	/// Runs frames in real time, taking a command from the input between frames (a reader thread
	/// queues the lines). Ends on quit, on Application.Quit, or at the end of the input once the
	/// queued commands (and their waits) are done.
	/// </summary>
	public static void Run(TextReader input)
	{
		var commands = new BlockingCollection<string>();
		var reader = new Thread(() => {
			string line;
			while ((line = input.ReadLine()) != null)
				commands.Add(line);
			commands.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();

		nextFrameAt = clock.Elapsed.TotalSeconds;
		while (!Host.QuitRequested) {
			string command;
			if (commands.TryTake(out command)) {
				if (!Execute(command, true))
					break;
			} else if (commands.IsCompleted) {
				break;
			} else {
				Frame(true);
			}
		}
	}
}
