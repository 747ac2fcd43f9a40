/*
 * Coroutine that fills a UITexture from a url, checking three sources in order: an in-memory cache
 * shared by all instances, a PNG in persistent storage named by a 32-bit FNV-1a hash of the url,
 * and finally the network. Downloads are saved to disk and cached. An empty url loads the
 * defaultProfile resource instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using System.IO;


public class ImageLoader : MonoBehaviour {

	private static Dictionary<string, Texture> imageCache = new Dictionary<string, Texture>();

	public static IEnumerator loadImage(UITexture texture, string url)
	{
		uint uHashCode = 0;
		string filePath = string.Empty;

		if (string.IsNullOrEmpty (url)) {
			texture.mainTexture = (Texture)Resources.Load ("defaultProfile", typeof(Texture));
			yield return null;
		} else {
			uHashCode = 2166136261;
			// uint arithmetic wraps on overflow, so the hash always stays 32 bits.
			foreach (char c in url) uHashCode = (uHashCode ^ c) * 16777619;
			filePath = Application.persistentDataPath + "/" + uHashCode.ToString () + ".png";

			if (imageCache.ContainsKey (url)) {
				if (texture != null) {
					texture.mainTexture = imageCache [url];
				}

				yield return null;
			} else if (File.Exists (filePath)) {
				Debug.Log ("ImageLoader: Read Image From File");
				WWW www = new WWW ("file://" + filePath);
				yield return www;

				if (texture != null) {
					texture.mainTexture = www.texture;
				}

				if (!imageCache.ContainsKey (url))
					imageCache.Add (url, www.texture);
			} else {
				Debug.Log ("ImageLoader: URL Image Load");
				WWW www = new WWW (url);
				yield return www;

				Texture2D tex = www.texture;
				if (texture != null) {
					texture.mainTexture = tex;
				}

				// A failed download is neither saved nor cached, so the next load asks again.
				if (www.error != null)
					yield break;

				byte[] bytes = tex.EncodeToPNG ();
				File.WriteAllBytes (filePath, bytes);

				if (!imageCache.ContainsKey (url))
					imageCache.Add (url, www.texture);
			}
		}
	}

	/// <summary>
	/// Emptying the cache makes later loads of the same url read the saved PNG from disk.
	/// </summary>
	public void ReceivedMemoryWarning(string message)
	{
        //Image Caching Clear
		Debug.Log ("Received Memory Warning");
		imageCache.Clear();
	}
}
