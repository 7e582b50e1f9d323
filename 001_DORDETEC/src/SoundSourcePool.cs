using System.Collections.Generic;
using DORDETEC;
using UnityEngine;

/// <summary>
/// Plays one-shot sounds on reused AudioSources. They follow the listener volume, so SoundPlayer's
/// mute silences them with the rest of the sound.
/// </summary>
public class SoundSourcePool : Singleton<SoundSourcePool>
{
	List<AudioSource> sources = new List<AudioSource>();

	public AudioSource Play(AudioClip clip, Vector3 position, float volume, float pitch)
	{
		AudioSource source = sources.Find(s => s != null && !s.isPlaying);
		if (source == null)
		{
			var sourceObject = new GameObject("SoundSource");
			sourceObject.transform.parent = transform;
			source = sourceObject.AddComponent<AudioSource>();
			sources.Add(source);
		}

		source.transform.position = position;
		source.clip = clip;
		source.volume = volume;
		source.pitch = pitch;
		source.Play();
		return source;
	}
}
