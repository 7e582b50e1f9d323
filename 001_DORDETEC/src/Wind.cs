/*
 * Animates a gust as a 20-point line sweeping along a fixed curve. Negative progress counts a
 * random wait; 0 to 1 draws the gust. After each gust, Respawn moves the line to a random point in
 * SpawnBox and picks a new path offset.
 */
using System;
using UnityEngine;

/// <summary>
/// Wind that goes over the water and stuff :)
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class Wind : MonoBehaviour
{
	public float Duration = 3f;
	public float TimePower = 4;
	public float MaxWaitTime = 5f;
	public float Length = 1f;
	public float StartWidth = 0.1f;
	public float EndWidth = 0;

	public BoxCollider SpawnBox;

	public float SpawnProgVariationMin = -0.7f;
	public float SpawnProgVariationMax = 0.0f;

	public LineRenderer LineRenderer;

	float progress;
	float progVariation = 0f;

	void Start()
	{
		LineRenderer = GetComponent<LineRenderer>();
		progress = -UnityEngine.Random.Range(0, MaxWaitTime);
	}

	void LateUpdate()
	{
		// True while waiting. Frames are skipped only when the wait continues, so the frame right
		// after a respawn still draws a zero-width line.
		bool wasActive = progress < 0;
		progress += Time.deltaTime / Duration;

		if (progress > 1)
		{
			progress = -MaxWaitTime * UnityEngine.Random.value;
			Respawn();
		}

		if (wasActive && progress < 0)
			return;

		LineRenderer.SetVertexCount(20);

		// Ease-out: with TimePower 4, progress 0.5 gives 0.9375.
		float progress_t = 1f - Mathf.Pow(Mathf.Clamp01(1f - progress), TimePower);

		// The visible window, Length long, slides along path parameter 0 to 2.7. With Length 1 at
		// progress_t 1, both ends sit at 2.7.
		float p = progress_t * (2.7f / (2.7f + Length));

		float startProgress = Mathf.Clamp(p * (2.7f + Length) - Length, 0, 2.7f);
		float endProgress = Mathf.Clamp(p * (2.7f + Length), 0, 2.7f);

		startProgress += progVariation;
		endProgress += progVariation;
		startProgress = Mathf.Lerp(startProgress, endProgress, progress_t);

		for (int i = 0; i < 20; i++)
		{
			float t = Mathf.Lerp(startProgress, endProgress, (float)i / 19f);
			// The curve is in local space. x falls as t grows, and y follows a cosine that is
			// flattened where positive.
			float r = 1f - (Mathf.Sin(t * Mathf.PI) + t / 0.6f);
			float iy = Mathf.Cos(t * Mathf.PI) * 0.6f;
			if (iy > 0) iy = iy * (1f - iy * 0.5f);
			LineRenderer.SetPosition(i, transform.TransformPoint(new Vector3(r, -iy, 0f)));
		}

		float width_t = Mathf.Clamp01(progress_t);
		// SetWidth takes start then end, so the first vertex uses EndWidth and the last grows with
		// progress.
		LineRenderer.SetWidth(EndWidth, StartWidth * width_t);

		// The alpha of the end color peaks at 1 when width_t is 0.5.
		LineRenderer.SetColors(Color.clear, Color.white * ((1f - width_t) * width_t / 0.25f));
	}

	void Respawn()
	{
		if (SpawnBox != null)
		{
			// A random point is picked in the collider's local box, then moved to world space by
			// the collider's transform.
			var bounds = new Bounds(SpawnBox.center, SpawnBox.size);

			transform.position = new Vector3(UnityEngine.Random.Range(bounds.min.x, bounds.max.x),
											 UnityEngine.Random.Range(bounds.min.y, bounds.max.y),
											 UnityEngine.Random.Range(bounds.min.z, bounds.max.z));

			transform.position = SpawnBox.transform.TransformPoint(transform.position);
		}

		progVariation = UnityEngine.Random.Range(SpawnProgVariationMin, SpawnProgVariationMax);
	}
}
