using UnityEngine;

/// <summary>
/// A sound effect with variations: each play picks one of Clips and a pitch between PitchMin and
/// PitchMax, and plays it through SoundSourcePool.
/// </summary>
public class SoundGenerator : MonoBehaviour
{
	public AudioClip[] Clips;
	public float Volume = 1;
	public float PitchMin = 1;
	public float PitchMax = 1;

	/// <summary>
	/// False when there are no clips to pick from.
	/// </summary>
	public bool GetClip(out AudioClip clip, out float pitch)
	{
		pitch = Random.Range(PitchMin, PitchMax);
		clip = Clips.Length > 0 ? Clips[Random.Range(0, Clips.Length)] : null;
		return Clips.Length > 0;
	}

	/// <summary>
	/// With no position the sound plays at the origin; pitch is added to the picked pitch.
	/// </summary>
	public void Play(Vector3? position = null, float volume = 1f, float pitch = 0f)
	{
		AudioClip clip;
		float clipPitch;
		if (GetClip(out clip, out clipPitch) && clip != null)
		{
			SoundSourcePool.Instance.Play(clip, position ?? Vector3.zero, Volume * volume, clipPitch + pitch);
		}
	}
}
