/*
 * A scene singleton that keeps a vibration mute flag in PlayerPrefs and checks it before full
 * vibration and before short haptic feedback. A second instance throws on Awake.
 */
using System;
using UnityEngine;

public class VibrationManager : MonoBehaviour
{
	const string IsMutedKey = "Vibration.IsMuted";

	bool isMuted;
	static VibrationManager instance;

	public bool IsMuted { get { return isMuted; } set { ChangeMuted(value); } }
	public static VibrationManager Instance { get { return instance; } }

	protected void Awake()
	{
		if (Instance != null)
		{
			throw new InvalidOperationException("Cannot have more than one " + GetType().ToString());
		}

		instance = this;
		isMuted = PlayerPrefs.GetInt(IsMutedKey, 0) != 0;
	}

	protected void ChangeMuted(bool isMuted)
	{
		if (this.isMuted == isMuted) { return; }

		this.isMuted = isMuted;
		PlayerPrefs.SetInt(IsMutedKey, isMuted ? 1 : 0);
		PlayerPrefs.Save();
		// Vibrates after a change, but only when unmuting, since Vibrate returns early while
		// muted.
		Vibrate();
	}

	public void Vibrate()
	{
		if (isMuted) { return; }

		Handheld.Vibrate();
	}

	public void VibrateSmall()
	{
		if (isMuted) { return; }

		DORDETEC.Handheld.PerformHapticFeedback(DORDETEC.HapticFeedbackFlags.OverrideSystemSettings);
	}
}
