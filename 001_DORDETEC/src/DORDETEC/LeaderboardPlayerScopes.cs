using UnityEngine;

namespace DORDETEC {
	/// <summary>
	/// Leaderboard player scopes.
	/// </summary>
	public enum LeaderboardPlayerScopes
	{
		/// <summary>
		/// Which players a leaderboard query covers.
		/// </summary>
		Public, //!< All players.
		Friends //!< The player's friends only.
	}
}
