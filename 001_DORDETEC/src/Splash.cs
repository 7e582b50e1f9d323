/*
 * Animates a single splash sprite from the time since Start, using the same scale, lift and fade
 * curves as Ripple's splashes. Time runs at twice real time. The offsets shift the x and y curves,
 * and the scale fields stretch them. Alpha reaches zero once yTime hits √2, about 0.71 s with zero
 * offsets.
 */
using UnityEngine;

public class Splash : MonoBehaviour {
	
	public float xsScale = 1.5f;
	public float ysScale = 1.5f;
	public float xsTimeOffsets = 0;
	public float ysTimeOffsets = 0;
	public float yOff = -0.2f;
	public float alpha = 1;

	Vector3 localScale;
	Vector3 localPosition;
	private float timeCreated;
	
	public float TimeSinceCreated { get { return Time.time - timeCreated; } }

	public void Start () {
		timeCreated = Time.time;
		localScale = transform.localScale;
		localPosition = transform.localPosition;
	}

	public void Update () {
		float time = TimeSinceCreated * 2;
		
		// time since start
		float xTime = Mathf.Max(time + xsTimeOffsets, 0);
		// Negative offsets delay a curve, which holds at zero until the shifted time passes 0.
		float yTime = Mathf.Max(time + ysTimeOffsets, 0);

		float yPos = -0.2f * yTime * (yTime - 0.4f) / (yTime + 1);
		float xScale = 0.1f + (xTime * xTime) / ((xTime * xTime) + 0.3f);
		float yScale = yTime * Mathf.Max(2 - yTime, 0) * (2 - yTime) + (yTime / ((yTime * yTime) * 10 + 0.05f)) / 1.5f;

		var a = Mathf.Clamp01(1 - yTime * yTime / 2) * alpha;
		
		transform.localScale = new Vector3(xScale * xsScale, yScale * yScale * ysScale + yOff, 1);
		// The lift is multiplied by the current scale, so the sprite rises in proportion to its
		// height.
		transform.localPosition = Vector3.Scale(new Vector3(0, 0.4f + yPos, 0), transform.localScale);
		renderer.material.color = new Color(1, 1, 1, a);
	}
}
