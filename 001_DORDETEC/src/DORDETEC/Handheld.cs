/*
 * A static entry point for vibration and haptic feedback. It picks an implementation once, in its
 * static constructor. Both implementations send Vibrate through VibrationFallback, which calls
 * Unity's own Handheld.Vibrate only above the public thresholds. Only the Android implementation
 * passes haptic flags on, to a wrapped Java object.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

namespace DORDETEC {
public static class Handheld {
	private interface IHandheldImpl {
		void Vibrate (Vibration vibration);
		void PerformHapticFeedback(HapticFeedbackFlags flags);
	}
	
	private static IHandheldImpl impl;
	
	static Handheld () {
		impl = CreateImplementation();
	}
	
	private static IHandheldImpl CreateImplementation () {
		// Every build outside the editor gets the Android implementation, and its constructor
		// creates the Java object on first use of Handheld.
		if (!Application.isEditor)
			return new AndroidHandheldImpl();
		return new FakeHandheldImpl();
	}

	public static float FakeVibrationIntensityThreshold = .5f;
	public static float FakeVibrationDurationThreshold = .1f;

	private class AndroidHandheldImpl : IDisposable, IHandheldImpl {
		AndroidJavaObject javaInstance;

		public AndroidHandheldImpl () {
			this.javaInstance = new AndroidJavaObject("com.alvelin.sjunity.Handheld");
		}
		public void Dispose () {
			if (this.javaInstance != null) {
				this.javaInstance.Dispose();
				this.javaInstance = null;
			}
		}
		public void Vibrate (Vibration vibration) {
			FakeHandheldImpl.VibrationFallback(vibration);
		}
		public void PerformHapticFeedback(HapticFeedbackFlags flags) {
			this.javaInstance.Call("performHapticFeedback", (int)flags);
		}
	}

	private class FakeHandheldImpl : IHandheldImpl {
		public FakeHandheldImpl () {
		}
		public void Vibrate (Vibration vibration) {
			VibrationFallback(vibration);
		}
		public void PerformHapticFeedback(HapticFeedbackFlags flags) {
			// Do nothing.
		}
		public static void VibrationFallback (Vibration vibration) {
			// Both tests are strict. With the default thresholds of .5 and .1 s, ButtonTap
			// (intensity 1, 0.02 s) does not vibrate, while new Vibration() (1 s, intensity 1)
			// does.
			if (vibration.Intensity > FakeVibrationIntensityThreshold && vibration.Duration > TimeSpan.FromSeconds(FakeVibrationDurationThreshold))
				UnityEngine.Handheld.Vibrate();
		}
	}
	
	#region Interface
	public static void Vibrate (Vibration vibration) { impl.Vibrate(vibration); }
	public static void PerformHapticFeedback([Optional, DefaultParameterValue(HapticFeedbackFlags.OverrideSystemSettings)] HapticFeedbackFlags flags) { impl.PerformHapticFeedback(flags); }
	#endregion
}

[Serializable]
public class Vibration {
	public TimeSpan Duration;
	public float Intensity;
	
	public Vibration () : this(TimeSpan.FromSeconds(1)) {}
	public Vibration (TimeSpan duration, float intensity = 1f) { this.Duration = duration; this.Intensity = intensity; }
	
	public static Vibration ButtonTap = new Vibration(TimeSpan.FromSeconds(0.02f));
}
}
