// Replaces NGUI: the two NGUITools helpers the scripts call.
using UnityEngine;

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	/// <summary>There is no audio output: plays nothing.</summary>
	public static void PlaySound(AudioClip clip)
	{
	}
}
