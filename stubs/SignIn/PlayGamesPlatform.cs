// Stand-in for Google Play Games (GooglePlayGames.PlayGamesPlatform): sign-in settings and a leaderboard printed to stdout.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GooglePlayGames {

	public class PlayGamesPlatform {
		/// <summary>Who Social.localUser.Authenticate signs in as; the player sets them from its options.</summary>
		public static string SignInId;
		public static string SignInName;

		public static bool DebugLogEnabled;

		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

		public static void Activate() {
		}

		/// <summary>Prints the board's kept scores, best first.</summary>
		public void ShowLeaderboardUI(string leaderboardId) {
			Console.WriteLine("Leaderboard " + leaderboardId + ":");
			Dictionary<string, long> board;
			if (!UnityEngine.Social.scores.TryGetValue(leaderboardId, out board)) {
				return;
			}
			int rank = 1;
			foreach (KeyValuePair<string, long> entry in board.OrderByDescending(e => e.Value)) {
				Console.WriteLine("  " + rank++ + ". " + entry.Key + " " + entry.Value);
			}
		}
	}
}
