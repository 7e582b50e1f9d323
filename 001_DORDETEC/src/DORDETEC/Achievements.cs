using UnityEngine;

namespace DORDETEC {
	/// <summary>
	/// Achievement states.
	/// </summary>
	public enum AchievementStates {
	    /// <summary>
	    /// Visibility and unlock state of an achievement. Hidden and Revealed are both still
	    /// locked.
	    /// </summary>
	    Hidden, //!< The achievement is hidden, and the player has not unlocked the achievement.
	    Revealed, //!< The achievement is visible, but the player has not yet unlocked the achievement.
	    Unlocked //!< The achievement is unlocked and visible.
	}

	/// <summary>
	/// Achievement types.
	/// </summary>
	public enum AchievementTypes
	{
	    /// <summary>
	    /// Incremental achievements unlock through accumulated steps. Standard ones unlock all at
	    /// once.
	    /// </summary>
	    Standard, //!< An achievement is either locked or unlocked. The player does not make incremental progress. (Such as "Complete the tutorial", or "Place fifteen tanks in different regions of India.")
	    Incremental //!< The player may earn steps toward unlocking the achievement. (Such as "Win 100 Games of Whatever.", or "Find 64 Gold.")
	}

}
