using SimpleJson;
using UnityEngine;

namespace DORDETEC {
	/// <summary>
	/// Gaming errors.
	/// </summary>
	public enum GamingErrors
	{
	    /// <summary>
	    /// Result codes for gaming service calls. Cached and OutOfDate describe where the data came
	    /// from rather than a failure.
	    /// </summary>
	    None, //!< No error has occured.
	    InternalError, //!< The error cannot be determined.
	    PendingAction, //!< Another action is already executing.
	    UserCancelled, //!< The user cancelled the operation.
	    NotLoggedIn, //!< The player is not logged in.
	    NetworkError, //!< A network error has occured.
	    NotFound, //!< The requested data was not found.
	    OutOfDate, //!< Cached data is out of date.
	    Cached //!< Data has been returned from cache.
	}



	/// <summary>
	/// Gaming platforms.
	/// </summary>
	public enum GamingPlatforms {
	    /// <summary>
	    /// Fake is the platform used when no real service is present.
	    /// </summary>
	    Fake,
	    IOSGameCenter,
	    GooglePlayGames
	}

	/// <summary>
	/// Player genders.
	/// </summary>
	public enum Genders {
	    Unknown,
	    Male,
	    Female
	}

	/// <summary>
	/// Load states.
	/// </summary>
	public enum LoadStates {
	    /// <summary>
	    /// Progress of a load, in order.
	    /// </summary>
	    NotLoaded,
	    Loading,
	    Loaded
	}
}
