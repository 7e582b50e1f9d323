// Stands in for the engine's audio: nothing is heard; sources keep their clip, settings and play state.
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		internal const int frequency = 44100;

		public float length { get; internal set; } = 1;
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1;
	}

	/// <summary>
	/// Plays in unscaled time: isPlaying from Play until Stop, Pause or the clip's end (pitch aside).
	/// </summary>
	public class AudioSource : Behaviour
	{
		float offset;
		double startedAt = double.NaN, oneShotsUntil;

		public AudioClip clip { get; set; }
		public bool mute { get; set; }
		public float volume { get; set; } = 1;
		public float pitch { get; set; } = 1;
		public bool ignoreListenerVolume { get; set; }

		/// <summary>
		/// Seconds into the clip.
		/// </summary>
		float Position => double.IsNaN(startedAt) ? offset : offset + (float)(Time.real - startedAt);

		public bool isPlaying => (!double.IsNaN(startedAt) && clip != null && Position < clip.length) || Time.real < oneShotsUntil;

		public int timeSamples
		{
			get => (int)(Position * AudioClip.frequency);
			set
			{
				offset = (float)value / AudioClip.frequency;
				if (!double.IsNaN(startedAt))
					startedAt = Time.real;
			}
		}

		public void Play()
		{
			offset = 0;
			startedAt = clip != null ? Time.real : double.NaN;
		}

		public void Pause()
		{
			offset = Position;
			startedAt = double.NaN;
		}

		public void Stop()
		{
			offset = 0;
			startedAt = double.NaN;
			oneShotsUntil = 0;
		}

		public void PlayOneShot(AudioClip clip)
		{
			oneShotsUntil = Math.Max(oneShotsUntil, Time.real + clip.length);
		}

		/// <summary>
		/// As the engine does: a new object "One shot audio" plays the clip and is destroyed after its length.
		/// </summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			var source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.Play();
			Destroy(go, clip.length * Math.Max(Time.timeScale, 0.01f));
		}
	}
}
