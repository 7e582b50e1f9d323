using UnityEngine;

#if UNITY_IPHONE || UNITY_ANDROID

#if UNITY_ANDROID
#endif

namespace DORDETEC {
	/// <summary>
	/// Share targets.
	/// </summary>
	public enum ShareTargets {
		NativeBroadcast, //!< Android
		Facebook, //!< iOS
		Twitter //!<  iOS
	}
}

#endif
