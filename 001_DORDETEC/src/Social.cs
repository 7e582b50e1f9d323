/*
 * Tracks an all-time high score, today's high score and one score waiting to be posted, with -1
 * meaning none, and persists them under "Social.*" PlayerPrefs keys. Awake loads the values, and
 * Start logs into Gaming. Each Update posts the pending score to the "Main" leaderboard once
 * Gaming is Loaded, then clears it. PostScore raises all three values when they are beaten. The
 * static achievement helpers forward to Gaming only while it is loaded.
 */
using System;
using UnityEngine;

public class Social : MonoBehaviour
{
	public float FakeDelay;
	
	public int AllTimeHighScore;
	public int DailyHighScore;
	/// <summary>
	/// This holds a date only; the daily score is valid only while it equals today's date.
	/// </summary>
	public DateTime DailyHighScoreDate;
	public int PostPendingScore;

	public bool IsDailyHighScoreValid
	{
		get { return DateTime.Now.Date == DailyHighScoreDate; }
	}
	
	protected void Awake()
	{
		// Load
		
		AllTimeHighScore = PlayerPrefs.GetInt(
				"Social.AllTimeHighScore",
				-1);

		var dailyHighScoreDateStr = PlayerPrefs.GetString(
				"Social.DailyHighScoreDate",
				string.Empty);

		// A missing or unparsable date becomes MinValue, which fails the validity check, so
		// DailyHighScore becomes -1.
		if (!DateTime.TryParse(dailyHighScoreDateStr, out DailyHighScoreDate))
			DailyHighScoreDate = DateTime.MinValue;
		else
		{
			DailyHighScoreDate = DailyHighScoreDate.Date;
		}

		if (IsDailyHighScoreValid)
			DailyHighScore = PlayerPrefs.GetInt(
					"Social.DailyHighScore",
					-1);
		else
			DailyHighScore = -1;

		PostPendingScore = PlayerPrefs.GetInt(
				"Social.PostPendingScore",
				-1);
	}

	protected void OnEnable()
	{
		DORDETEC.Gaming.LoadStateChanged += OnGamingLoadStateChanged;
	}


	protected void OnDisable()
	{
		DORDETEC.Gaming.LoadStateChanged -= OnGamingLoadStateChanged;
	}

	private void OnGamingLoadStateChanged(DORDETEC.LoadStates loadState)
	{
		if (loadState != DORDETEC.LoadStates.Loaded)
			return;
	}
	
	protected void Start()
	{
		DORDETEC.Gaming.FakeDelay = FakeDelay;
		DORDETEC.Gaming.Login(false);
	}

	protected void Update()
	{
		// The "> 0" test means 0 and -1 are never posted. The pending score is cleared right after
		// PostScore is called, whatever the result.
		if (DORDETEC.Gaming.LoadState == DORDETEC.LoadStates.Loaded &&
				PostPendingScore > 0)
		{
			var leaderboard = DORDETEC.Gaming.GetLeaderboard("Main");
			if (leaderboard != null)
			{
				DORDETEC.Gaming.PostScore(leaderboard, PostPendingScore, string.Empty);
				PostPendingScore = -1;
				PlayerPrefs.SetInt("Social.PostPendingScore", PostPendingScore);
				PlayerPrefs.Save();
			}
		}
		
		// The in-memory value resets at midnight. The stored pref is left as is, but Awake ignores
		// it because the saved date no longer matches.
		if (!IsDailyHighScoreValid)
			DailyHighScore = -1;
	}
	
	/// <summary>
	/// Calls made while Gaming is not Loaded return silently and are not retried.
	/// </summary>
	public static void UnlockAchievement(string achievementId)
	{
		if (DORDETEC.Gaming.LoadState != DORDETEC.LoadStates.Loaded)
			return;
		
		var achievement = DORDETEC.Gaming.GetAchievement(achievementId);
		if (achievement == null)
		{
			Debug.LogError("Unknown achievement " + achievementId + ".");
			return;
		}
		
		DORDETEC.Gaming.UnlockAchievement(achievement);
	}
	
	public static void SetAchievement(string achievementId, int value)
	{
		if (DORDETEC.Gaming.LoadState != DORDETEC.LoadStates.Loaded)
			return;
		
		var achievement = DORDETEC.Gaming.GetAchievement(achievementId);
		if (achievement == null)
		{
			Debug.LogError("Unknown achievement " + achievementId + ".");
			return;
		}
		
		DORDETEC.Gaming.SetAchievement(achievement, value);
	}
	
	/// <summary>
	/// For example, with all-time 50, daily 30 today and pending -1, posting 40 gives all-time 50,
	/// daily 40 and pending 40. A stale daily score is replaced even by a lower value.
	/// </summary>
	public void PostScore(int value)
	{
		// Track All Time High Score

		if (AllTimeHighScore < value)
		{
			AllTimeHighScore = value;
			PlayerPrefs.SetInt("Social.AllTimeHighScore", AllTimeHighScore);
		}
		
		// Track Daily High Score

		if (!IsDailyHighScoreValid ||
				DailyHighScore < value)
		{
			DailyHighScore = value;
			PlayerPrefs.SetInt("Social.DailyHighScore", DailyHighScore);

			DailyHighScoreDate = DateTime.Now.Date;
			// The date is written with the current culture's ToString and read back in Awake with
			// TryParse.
			PlayerPrefs.SetString("Social.DailyHighScoreDate", DailyHighScoreDate.ToString());
		}

		// Post To Server

		if (PostPendingScore < value)
		{
			PostPendingScore = value;
			PlayerPrefs.SetInt("Social.PostPendingScore", PostPendingScore);
		}

		PlayerPrefs.Save();
	}
}
