/*
 * Plays the menu or gameplay clip on the attached AudioSource, switching whenever CurrentTrack
 * changes and following IsPaused each frame. Update compares the requested track with the one
 * actually playing, restarts on a change, and otherwise pauses or resumes while keeping the sample
 * position. The mute state is loaded from PlayerPrefs in Awake and written back whenever
 * ChangeMuted alters it.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MusicPlayer : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key holding the mute flag as 0 or 1.
    /// </summary>
    const string IsMutedKey = "MusicPlayer.IsMuted";

    AudioSource source;

    public AudioClip MenuMusic, GameplayMusic;

    public Tracks CurrentTrack;
    Tracks playingTrack;

    public enum Tracks { None, Menu, Gameplay, }

    public bool IsMuted, IsPaused;

    /// <summary>
    /// Sample position saved on pause and restored on resume; cleared on a track change so a new
    /// track starts at 0.
    /// </summary>
    int? pauseTime;

    protected void Awake()
    {
        source = GetComponent<AudioSource>();
        // Music volume is not affected by AudioListener.volume.
        source.ignoreListenerVolume = true;

        IsMuted = PlayerPrefs.GetInt(IsMutedKey, 0) != 0;
        NotifyMuteChanged();
    }

    protected void Start()
    {
        PlayTrack(CurrentTrack);
    }

    protected void Update()
    {
        if (playingTrack != CurrentTrack)
        {
            pauseTime = null;
            PlayTrack(CurrentTrack);
        }

        if (IsPaused)
        {
            if (source.isPlaying)
            {
                pauseTime = source.timeSamples;
                source.Pause();
            }
        }
        else
        {
            // Also restarts a clip that has stopped on its own, not only one that was paused.
            if (!source.isPlaying)
            {
                source.Play();

                if (pauseTime != null)
                {
                    // The position is set after Play so the clip resumes where it was paused.
                    source.timeSamples = pauseTime.Value;
                    pauseTime = null;
                }
            }
        }
    }

    /// <summary>
    /// The parameter shadows the field of the same name. Playback starts from zero only when a clip
    /// exists, but playingTrack is updated even for None.
    /// </summary>
    void PlayTrack(Tracks CurrentTrack)
    {
        source.clip = GetClip(CurrentTrack);
        if (source.clip != null)
        {
            source.timeSamples = 0;
            source.Play();
        }

        playingTrack = CurrentTrack;
    }

    AudioClip GetClip(Tracks track)
    {
        if (track == Tracks.Gameplay) return GameplayMusic;
        if (track == Tracks.Menu) return MenuMusic;
        if (track == Tracks.None) return null;

        // Reached only for values outside the three declared tracks.
        throw new InvalidOperationException("Unkown track '" + track + "'");
    }

    public void ChangeMuted(bool isMuted)
    {
        // A repeated value does nothing and writes nothing to PlayerPrefs.
        if (IsMuted == isMuted) return;
        IsMuted = isMuted;
        NotifyMuteChanged();

        PlayerPrefs.SetInt(IsMutedKey, isMuted ? 1 : 0);
        PlayerPrefs.Save();
    }

    void NotifyMuteChanged()
    {
        source.mute = IsMuted;
    }
}
