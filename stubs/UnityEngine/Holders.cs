// Stand-in for the Unity engine: plain holders (audio, camera, 2D body and colliders, particles, animator, textures, text assets, curves).
// Of 2D physics only trigger enters run (Host.Step sends OnTriggerEnter2D when two circle colliders start to overlap); nothing moves.
using System;

namespace UnityEngine
{
	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public float volume;
		public void Play() { }
		public void Stop() { }
	}

	public static class AudioListener
	{
		public static float volume { get; set; }
	}

	public class Camera : Behaviour
	{
		public float orthographicSize;
		public Color backgroundColor;
	}

	/// <summary>Nothing moves it.</summary>
	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public bool isKinematic;
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
	}

	public class ParticleSystem : Component
	{
		public int maxParticles;
		public Color startColor;
		public void Play() { }
		public void Stop() { }
		public void Clear() { }
	}

	public class Animator : Behaviour
	{
		public void Play(string stateName) { }
	}

	public class TextAsset : Object
	{
		public string text { get; set; }
	}

	public class Texture : Object { }

	public class Texture2D : Texture
	{
		/// <summary>The encoded image it was made from (a download), if any.</summary>
		internal byte[] data;
		public Texture2D(int width, int height) { }

		/// <summary>The encoded bytes it came from, else a blank 1x1 PNG.</summary>
		public byte[] EncodeToPNG()
		{
			return data != null && data.Length > 0 ? data : Convert.FromBase64String(
				"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
		}
	}

	public struct Keyframe
	{
		public float time, value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	public class AnimationCurve
	{
		readonly Keyframe[] keys;
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		/// <summary>Cubic Hermite between the keys with flat (zero) tangents, clamped outside the keys.</summary>
		public float Evaluate(float time)
		{
			if (time <= keys[0].time) return keys[0].value;
			var last = keys[keys.Length - 1];
			if (time >= last.time) return last.value;
			int i = 0;
			while (time >= keys[i + 1].time) i++;
			Keyframe k0 = keys[i], k1 = keys[i + 1];
			float s = (time - k0.time) / (k1.time - k0.time), s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * k0.value + (-2 * s3 + 3 * s2) * k1.value;
		}
	}
}
