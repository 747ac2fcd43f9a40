// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): a local player and kept scores.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms {

	public interface ILocalUser {
		string id { get; }
		string userName { get; }
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	/// <summary>Signs in as the player given by PlayGamesPlatform.SignInId/SignInName.</summary>
	class LocalUser : ILocalUser {
		public string id { get; private set; }
		public string userName { get; private set; }
		public bool authenticated { get; private set; }

		public void Authenticate(Action<bool> callback) {
			id = GooglePlayGames.PlayGamesPlatform.SignInId ?? "local-player";
			userName = GooglePlayGames.PlayGamesPlatform.SignInName ?? "Local Player";
			authenticated = true;
			callback(true);
		}
	}
}

namespace UnityEngine {

	public static class Social {
		static readonly LocalUser user = new LocalUser();

		/// <summary>Best score per board, per player ("name (id)").</summary>
		internal static readonly Dictionary<string, Dictionary<string, long>> scores = new Dictionary<string, Dictionary<string, long>>();

		public static ILocalUser localUser {
			get { return user; }
		}

		public static void ReportScore(long score, string board, Action<bool> callback) {
			if (!user.authenticated) {
				callback(false);
				return;
			}
			if (!scores.ContainsKey(board)) {
				scores[board] = new Dictionary<string, long>();
			}
			string player = user.userName + " (" + user.id + ")";
			long best;
			if (!scores[board].TryGetValue(player, out best) || score > best) {
				scores[board][player] = score;
			}
			callback(true);
		}
	}
}
