using UnityEngine;

namespace DORDETEC {
	/// <summary>
	/// Leaderboard orders.
	/// </summary>
	public enum LeaderboardOrders {
	    /// <summary>
	    /// Sort direction that decides which scores rank higher.
	    /// </summary>
	    LargerIsBetter,
	    SmallerIsBetter
	}
}
