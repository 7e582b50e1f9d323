using System;
#if UNITY_ANDROID
#endif
using UnityEngine;

namespace DORDETEC {
	/// <summary>
	/// Haptic feedback flags.
	/// </summary>
	[Flags]
	public enum HapticFeedbackFlags
	{
		None = 0x00, //!< Indicates there are no flags in use.
		OverrideSystemSettings = 0x01 //!< Perform the haptic feedback action, overriding any system wide haptic feedback setting.
	}
}
