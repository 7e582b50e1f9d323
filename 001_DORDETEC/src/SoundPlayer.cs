using UnityEngine;

public class SoundPlayer : MonoBehaviour
{
	public bool IsMuted;

	protected void Awake()
	{
		// check if muted
		IsMuted = !(PlayerPrefs.GetInt(IsMutedKey, 0) == 0);

		// notify about mute changed externally
		NotifyMuteChanged();
	}

	private const string IsMutedKey = "SoundPlayer.IsMuted";

	public void ChangeMuted(bool isMuted)
	{
		// don't do anything when there's no change :)
		if (IsMuted == isMuted)
			return;

		// apply muted state
		IsMuted = isMuted;
		NotifyMuteChanged();

		// save to player prefs
		PlayerPrefs.SetInt(IsMutedKey, isMuted ? 1 : 0);
		PlayerPrefs.Save();
	}

	// change settings when mute state changes
	private void NotifyMuteChanged()
	{
		// Mute is global, through the listener volume, not per source.
		AudioListener.volume = IsMuted ? 0 : 1;
	}

	protected void Update()
	{
		var cam = Camera.main;
		if (cam != null)
		{
			// Go to where the camera is. This way the sound is always
			// playing at the right place.
			transform.position = cam.transform.position;
			transform.rotation = cam.transform.rotation;
		}
	}
}
