using UnityEngine;

namespace DORDETEC {
	/// <summary>
	/// Interstitial results.
	/// </summary>
	public enum InterstitialResults
	{
		/// <summary>
		/// How an interstitial ad ended.
		/// </summary>
		Error, //!< There was an unspecified error.
		Closed, //!< The ad was disaplayed and closed.
		LeftApplication //!< The application left the application.
	}

	/// <summary>
	/// Ads errors.
	/// </summary>
	public enum AdsErrors
	{
		/// <summary>
		/// Result codes for ad requests. PendingAction means another request is still running.
		/// </summary>
		None, //!< There are no errors.
		InternalError, //!< An unspecified error occurred.
		LoadError, //!< There was a problem loading the ad.
		NetworkError, //!< A network error occurred.
		ConfigurationError, //!< There was a configuration error.
		PendingAction //!< The is an action already in progress.
	}
}
