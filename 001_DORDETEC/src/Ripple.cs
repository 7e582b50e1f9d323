/*
 * Animates a pooled water-hit effect from a single timer. It drives two expanding, fading ripple
 * rings and two splash sprites whose curves come from SplashDatas. It hands itself back to
 * ManagedPool once Duration has passed. OnPoolRelease zeroes the timer, so a reused instance
 * restarts its animation.
 */
using UnityEngine;

public class Ripple : MonoBehaviour {

	/// <summary>
	/// Entry 0 drives Splash1 and entry 1 drives Splash2. The delays are in the sped-up splash
	/// time, not in seconds.
	/// </summary>
	public static readonly SplashData[] SplashDatas = new SplashData[] {
		new SplashData(0, 0, 0.7f, new Vector2(1.5f, 1.5f), new Vector2(0, -0.2f), 1),
		new SplashData(0.4f, 0.6f, 0.7f, new Vector2(3, 1.2f), new Vector2(0, -0.4f), 0.8f)
	};

	public struct SplashData {
		public float XDelay;
		public float YDelay;
		public float Duration;
		public Vector2 Scale;
		public Vector2 Offset;
		public float Alpha;
		public SplashData (float xdelay, float ydelay, float duration, Vector2 scale, Vector2 offset, float alpha) {
			XDelay = xdelay;
			YDelay = ydelay;
			Duration = duration;
			Scale = scale;
			Offset = offset;
			Alpha = alpha;
		}
	}

	public Water Water;
	public Transform Ripple1;
	public Transform Ripple2;
	public Transform Splash1;
	public Transform Splash2;

	public float GrowthRate = 5f;
	public float FadeRate = 1f;
	public float Duration = 2f;

	float timer;

	void Start () {
		if (Water == null)
			Water = FindObjectOfType<Water>();
	}
	
	void LateUpdate () {
		timer += Time.deltaTime;

		if (Ripple1 != null) {
			Ripple1.localScale = Vector3.one * Mathf.Max(2 + timer * 2, 0);
			// Ripple1 grows from scale 2 and is fully transparent by 0.5 s. Ripple2 starts at 0.2
			// and grows faster but fades out over 1 s.
			Ripple1.renderer.material.color = Color.white.CloneAlpha(Mathf.Clamp01(1 - timer * 2));
		}

		if (Ripple2 != null) {
			Ripple2.localScale = Vector3.one * Mathf.Max(0.2f + timer * 4, 0f);
			Ripple2.renderer.material.color = Color.white.CloneAlpha(Mathf.Clamp01(1 - timer * 1));
		}
		
		if (Splash1 != null) {
			// Splashes run at 2.5 times real time.
			UpdateWithSplashData(Splash1, timer * 2.5f, SplashDatas[0]);
		}
		
		if (Splash2 != null) {
			UpdateWithSplashData(Splash2, timer * 2.5f, SplashDatas[1]);
		}

		if (timer > Duration)
			DORDETEC.ManagedPool.Destroy(gameObject);

	}

	void UpdateWithSplashData (Transform splash, float time, SplashData data) {
		// Times are normalised by Duration. Example for Splash2: at 0.5 s, time is 1.25, xTime is
		// (1.25−0.4)/0.7 ≈ 1.21 and yTime ≈ 0.93.
		float xTime = (time - data.XDelay) / data.Duration;
		float yTime = (time - data.YDelay) / data.Duration;
		
		if (xTime < 0 || yTime < 0) {
			splash.gameObject.SetActive(false);
			return;
		}

		float yPos = -0.2f * yTime * (yTime - 0.4f) / (yTime + 1);
		float xScale = 0.1f + (xTime * xTime) / ((xTime * xTime) + 0.3f);
		float yScale = yTime * Mathf.Max(2 - yTime, 0) * (2 - yTime) + (yTime / ((yTime * yTime) * 10 + 0.05f)) / 1.5f;
		
		// Alpha reaches 0 at yTime √2. For Splash1 that is time 0.99, so about 0.4 s after the
		// hit.
		float a = Mathf.Clamp(1 - yTime * yTime / 2, 0, 1) * data.Alpha;
		
		if (a <= 0) {
			splash.gameObject.SetActive(false);
			return;
		}
		
		splash.gameObject.SetActive(true);
		
		splash.renderer.material.color = Color.white.CloneAlpha(a);
		splash.localScale = new Vector3(xScale * data.Scale.x + data.Offset.x, yScale * yScale * data.Scale.y + data.Offset.y, 1);
		// The sprite is raised by 0.4 of its height, so it grows upward from its base.
		splash.localPosition = new Vector3(0, yPos + splash.localScale.y * 0.4f, 0);
	}
	
	public void OnPoolRelease () {
		timer = 0;
	}
	
}
