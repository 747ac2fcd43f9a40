// Stand-in for Unity Ads (UnityEngine.Advertisements): ready once initialised, every ad "plays" at once.
using System;

namespace UnityEngine.Advertisements {

	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions {
		public bool pause;
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement {
		/// <summary>Test hook: what the next shown ads answer (only tests set it).</summary>
		public static ShowResult TestResult = ShowResult.Finished;

		public static bool allowPrecache;
		static bool initialized;

		public static bool isSupported {
			get { return true; }
		}

		public static void Initialize(string appId, bool testMode) {
			initialized = true;
		}

		public static bool isReady(string zoneId) {
			return initialized;
		}

		public static void Show(string zoneId, ShowOptions options) {
			if (options != null && options.resultCallback != null) {
				options.resultCallback(TestResult);
			}
		}
	}
}
