/*
 * Draws a short wavy line that trails a tracked transform across the water surface. Once tracking
 * is lost, it grows and fades a ripple, then hands the object back to the pool.
 */
using UnityEngine;
using System;
using DORDETEC;

public class Wake : MonoBehaviour
{
	public Transform Tracking;
	public float UntrackedDuration = 2f;
	public Transform Ripple;
	public LineRenderer LineRenderer;
	public Water Water;

	float untrackedTimer = 0f;

	[NonSerialized]
	Vector3[] positions = null;

	public void Awake()
	{
		Water = FindObjectOfType<Water>();
		LineRenderer = GetComponentInChildren<LineRenderer>();
	}

	public void LateUpdate()
	{
		if (Tracking != null)
		{
			Vector3 position = Tracking.position;
			// Keeps the wake on the water surface by replacing the tracked height with the wave
			// height at the same x and z.
			position.y = Water.GetWaveHeightAt(position.x, position.z);
			this.transform.position = position;
			position.y += this.LineRenderer.transform.localPosition.y;
			// On the first tracked frame after a reset, all five points start at the current
			// position, so the line does not stretch from the origin.
			if (positions == null)
			{
				positions = new Vector3[5];
				for (int i = 0; i < positions.Length; i++)
				{
					this.positions[i] = position;
				}
				LineRenderer.SetVertexCount(positions.Length);
			}

			positions[0] = position;

			for (int i = 1; i < positions.Length; i++)
			{
				Vector3 prev = positions[i - 1];
				Vector3 pos = positions[i];

				// Each trailing point eases toward its predecessor, offset along world forward by
				// a sine whose phase shifts per index. This makes the tail lag and wiggle.
				pos = Vector3.Lerp(pos, prev + Vector3.forward * 0.2f * Mathf.Sin(Time.time * 10f - i * 0.3f), Time.deltaTime * 10f);
				positions[i] = pos;
			}

			// Points are written in reverse, so the line starts at the oldest trailing point and
			// ends at the tracked position.
			for (int i = 0; i < positions.Length; i++)
				LineRenderer.SetPosition(i, positions[positions.Length - i - 1]);
		}
		else
		{
			// Example: at half a second untracked, the ripple has scale 3 and alpha 0.5. With the
			// default 2 s duration, it stays fully transparent from 1 s until removal.
			untrackedTimer += Time.deltaTime;


			if (untrackedTimer > UntrackedDuration)
			{
				Ripple.localScale = Vector3.one * 2f;
				Ripple.renderer.material.color = Color.white;
				ManagedPool.Destroy(gameObject);
			}
			else
			{
				Ripple.localScale = Vector3.one * (2f + untrackedTimer * 2f);
				Ripple.renderer.material.color = Color.white.CloneAlpha(Mathf.Clamp01(1f - untrackedTimer));
			}
		}
	}

	/// <summary>
	/// Resets the per-use state, so the next tracked LateUpdate rebuilds the trail from the current
	/// position.
	/// </summary>
	public void OnPoolObtain()
	{
		untrackedTimer = 0f;
		positions = null;
	}
}
