using UnityEngine;

namespace DORDETEC {
	/// <summary>
	/// Leaderboard time scopes.
	/// </summary>
	public enum LeaderboardTimeScopes
	{
		/// <summary>
		/// The time window for leaderboard queries. Today is not supported on Game Center.
		/// </summary>
		AllTime, //!< From the beginning of time.
		ThisWeek, //!< From (I believe) last Monday.
		Today //!< From today. (Not supported on Game Center)
	}
}
