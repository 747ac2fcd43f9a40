// Stand-in for the Unity engine: Application, PlayerPrefs, SystemInfo, Input, Resources, Debug, Screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor, IPhonePlayer, Android, LinuxPlayer }

	public static class Application
	{
		/// <summary>
		/// Always LinuxPlayer here, whatever the host; Unity reports the platform it actually runs
		/// on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string persistentDataPath { get { return Host.DataPath; } }
		/// <summary>
		/// Starts at 60 in this stub; Unity's default is -1, the platform's own rate.
		/// </summary>
		public static int targetFrameRate { get; set; } = 60;

		/// <summary>Loads the scene registered under that name at the end of the frame.</summary>
		public static void LoadLevel(string name) { Host.pendingLevel = name; }

		/// <summary>
		/// Only prints the URL; Unity opens it in the system's browser or handler.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

		public static void Quit() { Host.QuitRequested = true; }
	}

	/// <summary>Kept in a file in persistentDataPath, written on every change.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> prefs;

		static string FilePath { get { return Path.Combine(Host.DataPath, "PlayerPrefs.json"); } }

		internal static void Unload() { prefs = null; }

		static Dictionary<string, string> Prefs
		{
			get
			{
				if (prefs == null)
					prefs = File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
						: new Dictionary<string, string>();
				return prefs;
			}
		}

		// Each value is kept with a type mark: s (string), i (int), f (float).
		static string Get(string key, char type)
		{
			string v;
			return Prefs.TryGetValue(key, out v) && v.Length > 0 && v[0] == type ? v.Substring(1) : null;
		}

		/// <summary>
		/// Rewrites the whole file on every set, where Unity holds changes in memory until
		/// PlayerPrefs.Save or quit.
		/// </summary>
		static void Set(string key, char type, string value)
		{
			Prefs[key] = type + value;
			Directory.CreateDirectory(Host.DataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
		}

		public static string GetString(string key, string defaultValue = "") { return Get(key, 's') ?? defaultValue; }
		public static void SetString(string key, string value) { Set(key, 's', value); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			var v = Get(key, 'i');
			return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
		}
		public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			var v = Get(key, 'f');
			return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
		}
		public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
	}

	public static class SystemInfo
	{
		internal static string deviceId;

		/// <summary>Made once per data folder and kept there.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (deviceId != null) return deviceId;
				var file = Path.Combine(Host.DataPath, "deviceUniqueIdentifier.txt");
				if (File.Exists(file)) return deviceId = File.ReadAllText(file).Trim();
				Directory.CreateDirectory(Host.DataPath);
				deviceId = Guid.NewGuid().ToString("N");
				File.WriteAllText(file, deviceId);
				return deviceId;
			}
		}
	}

	public enum KeyCode { Escape }

	public static class Input
	{
		/// <summary>True during the frame after Host.PressKey(key).</summary>
		public static bool GetKeyDown(KeyCode key) { return Host.keysDown.Contains(key); }
	}

	public static class Resources
	{
		/// <summary>What Host.RegisterResource gave for the path, else null.</summary>
		public static Object Load(string path)
		{
			Object o;
			return Host.resources.TryGetValue(path, out o) ? o : null;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			var o = Load(path);
			return systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}
	}

	/// <summary>One line each on standard output.</summary>
	public static class Debug
	{
		static string Text(object message) { return message == null ? "Null" : message.ToString(); }

		public static void Log(object message) { Console.WriteLine(Text(message)); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + Text(message)); }
		public static void LogError(object message) { Console.WriteLine("Error: " + Text(message)); }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1080 by 1920 in this stub, unlike Unity, which reports the current screen or
		/// window size.
		/// </summary>
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static int sleepTimeout { get; set; }
	}
}
