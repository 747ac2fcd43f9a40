// Stand-in for the Unity engine: Time (advanced only by Host.Step) and WWW (a real HTTP(S) GET or file:// read).
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Time
	{
		internal static double now;

		/// <summary>Seconds since start-up, at the beginning of this frame.</summary>
		public static float time { get { return (float)now; } }
		public static float deltaTime { get; internal set; }
		internal static int frameCount;
	}

	/// <summary>Starts downloading when constructed; a coroutine that yields it resumes once it is done.</summary>
	public class WWW
	{
		static readonly HttpClient client = new HttpClient();
		volatile bool done;
		byte[] data;
		string err;

		public WWW(string url)
		{
			if (url.StartsWith("file://"))
			{
				try { data = File.ReadAllBytes(url.Substring(7)); }
				catch (Exception e) { err = e.Message; }
				done = true;
			}
			else Task.Run(() => Fetch(url));
		}

		async Task Fetch(string url)
		{
			try
			{
				using (var resp = await client.GetAsync(url))
				{
					data = await resp.Content.ReadAsByteArrayAsync();
					if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (Exception e) { err = e.InnerException != null ? e.InnerException.Message : e.Message; }
			done = true;
		}

		public bool isDone { get { return done; } }
		/// <summary>Null on success.</summary>
		public string error { get { return done ? err : null; } }
		byte[] bytes { get { return done && data != null ? data : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture { get { return new Texture2D(2, 2) { data = bytes }; } }

		/// <summary>As Unity: UTF-8, space as '+', controls, non-ASCII and @&amp;;:&lt;&gt;=?"'/\!#%+$,{}|^[]` as lowercase %xx.</summary>
		public static string EscapeURL(string s)
		{
			const string forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
			var sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s))
			{
				if (b == ' ') sb.Append('+');
				else if (b < 32 || b > 126 || forbidden.IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("x2"));
				else sb.Append((char)b);
			}
			return sb.ToString();
		}
	}
}
