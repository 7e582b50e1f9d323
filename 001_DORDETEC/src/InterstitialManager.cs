/*
 * Decides when to show an interstitial ad and keeps the attempt count and last shown time in
 * PlayerPrefs across sessions. Awake restores both values and listens for load state changes.
 * Start requests the first load, and TryShowAd applies the gating rules before showing an ad.
 */
using System;
using UnityEngine;

public class InterstitialManager : MonoBehaviour
{
	private const string LastAdTimeKey = "LastAdTime";
	private const string AdAttemptsKey = "AdAttempts";

	public int AttemptsBeforeFirstAd;
	public int SecondsBetweenAds;
	public float LoadRetryCooldown;

	public DateTime LastAdTime;

	public int AdAttempts;

	protected void Awake()
	{
		string lastAdTimeString = PlayerPrefs.GetString(LastAdTimeKey, String.Empty);
		// A missing or unparsable stored time becomes MinValue, so the time gap check passes on
		// the next attempt.
		if (!DateTime.TryParse(lastAdTimeString, out LastAdTime))
		{
			LastAdTime = DateTime.MinValue;
		}

		AdAttempts = PlayerPrefs.GetInt(AdAttemptsKey, 0);

		DORDETEC.Ads.InterstitialLoadStateChanged += Ads_InterstitialLoadStateChanged;
	}

	protected void Start()
	{
		Load();
	}

	void Ads_InterstitialLoadStateChanged (DORDETEC.LoadStates loadState)
	{
		if (loadState == DORDETEC.LoadStates.NotLoaded)
		{
			// A failed load, or a shown ad, loads again after LoadRetryCooldown seconds, with no cap
			// on retries.
			Invoke("Load", LoadRetryCooldown);
		}
	}

	public void Load()
	{
		DORDETEC.Ads.LoadInterstitial ();
	}

	public bool TryShowAd()
	{
		// Every call counts, including refused ones. With AttemptsBeforeFirstAd 3, the fourth call
		// is the first that can show an ad.
		AdAttempts++;
		PlayerPrefs.SetInt(AdAttemptsKey, AdAttempts);
		PlayerPrefs.Save();

		if (DORDETEC.Shopping.Purchases.Length > 0)
		{
			Debug.Log("Ad not shown because a purchase has been made.", this);
			return false;
		}

		if (AdAttempts <= AttemptsBeforeFirstAd)
		{
			Debug.Log("Ad not shown because not enough attempts have been made yet (" + AdAttempts + "<=" + AttemptsBeforeFirstAd + ").", this);
			return false;
		}

		if ((DateTime.Now - LastAdTime).TotalSeconds < SecondsBetweenAds)
		{
			Debug.Log("Ad not shown because not enough time has passed since the last ad was shown.", this);
			return false;
		}

		if (DORDETEC.Ads.InterstitialLoadState != DORDETEC.LoadStates.Loaded)
		{
			Debug.Log("Ad not shown because it was not loaded.", this);
			return false;
		}

		LastAdTime = DateTime.Now;
		PlayerPrefs.SetString(LastAdTimeKey, LastAdTime.ToString());
		PlayerPrefs.Save();

		DORDETEC.Ads.ShowInterstitial ();
		// Loading of the next ad starts right after showing.
		DORDETEC.Ads.LoadInterstitial();

		return true;
	}
}
