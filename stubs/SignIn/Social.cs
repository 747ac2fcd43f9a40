// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): a local player and kept scores.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms {

	/// <summary>Signs in as the player given by PlayGamesPlatform.SignInId/SignInName.</summary>
	public class LocalUser {
		public string id { get; private set; }
		public string userName { get; private set; }
		public bool authenticated { get { return id != null; } }

		public void Authenticate(Action<bool> callback) {
			id = GooglePlayGames.PlayGamesPlatform.SignInId ?? "local-player";
			userName = GooglePlayGames.PlayGamesPlatform.SignInName ?? "Local Player";
			callback(true);
		}
	}
}

namespace UnityEngine {

	public static class Social {
		/// <summary>Best score per board, per player ("name (id)").</summary>
		internal static readonly Dictionary<string, Dictionary<string, long>> scores = new Dictionary<string, Dictionary<string, long>>();

		public static LocalUser localUser { get; } = new LocalUser();

		public static void ReportScore(long score, string board, Action<bool> callback) {
			if (!localUser.authenticated) {
				callback(false);
				return;
			}
			if (!scores.ContainsKey(board)) {
				scores[board] = new Dictionary<string, long>();
			}
			string player = localUser.userName + " (" + localUser.id + ")";
			long best;
			if (!scores[board].TryGetValue(player, out best) || score > best) {
				scores[board][player] = score;
			}
			callback(true);
		}
	}
}
