/*
 * Flies fruit objects toward the screen spot of this control's button, drawing a coloured line
 * trail behind each. BeginSling stores the fruit's screen start and the target last set by Draw.
 * LateUpdate re-projects both points each frame, so the arc follows the camera, and pairs each
 * flight with a pooled line renderer by list index. Interpolation runs from 0 to 2: the fruit is
 * destroyed through ManagedPool at 1, the trail finishes at 2, and then the entry is dropped.
 */
using DORDETEC;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FruitZoomer : UIControl
{
	public class FruitSling
	{
		public Color FruitColor;
		public Transform Fruit;
		public Vector3 WorldStart;
		public Vector3 ScreenStart;
		public Vector3 ScreenDest;
		public Vector3 SwingOffset;
		public float Interpolation;

		public bool IsAnimating { get { return Fruit != null; } }
	}

	public LineRenderer LineRendererPrefab;
	public List<FruitSling> Fruits = new List<FruitSling>();
	public Vector3 FruitSwing = Vector3.right * 1.5f + Vector3.up * 0.5f;
	public float TrailLength = 0.5f;
	public float SlingDuration = 0.66f;

	private List<LineRenderer> lineRenderers = new List<LineRenderer>();
	private Vector3 screenTarget;

	public override Vector2 GetDesiredSize()
	{
		return new Vector2(10, 10);
	}

	public void LateUpdate()
	{
		var camera = Camera.main;

		for (int n = 0; n < Fruits.Count; n++)
		{
			var fruitSling = Fruits[n];

			// Interpolation reaches 1 after SlingDuration seconds and 2 after twice that.
			fruitSling.Interpolation += Time.deltaTime / SlingDuration;
			if (fruitSling.Interpolation >= 1.0f && fruitSling.Fruit != null && fruitSling.Fruit != null)
			{
				ManagedPool.Destroy(fruitSling.Fruit.gameObject);
				fruitSling.Fruit = null;
			}

			var start = camera.ScreenToWorldPoint(fruitSling.ScreenStart);
			var end = camera.ScreenToWorldPoint(fruitSling.ScreenDest);

			if (fruitSling.Fruit != null)
			{
				fruitSling.Fruit.position = InterpolatePosition(fruitSling.Interpolation, start, end, FruitSwing + fruitSling.SwingOffset);

				// Over the first fifth of the flight the scale goes 1, then 1.3, then 0.7, then
				// back to 1 as the sine completes one cycle.
				var l = Mathf.Clamp01(fruitSling.Interpolation / 0.2f);
				fruitSling.Fruit.localScale = Vector3.one * (1.0f + (Mathf.Sin(l * 3.14f * 2)) * 0.3f);
			}

			while (n >= lineRenderers.Count)
			{
				var lr = Instantiate(LineRendererPrefab);
				lr.transform.parent = transform;
				lr.SetVertexCount(10);
				lineRenderers.Add(lr);
			}

			var renderer = lineRenderers[n];
			for (int i = 0; i < 10; i++)
			{
				// Point 9 is the head at Interpolation and point 0 lags by 0.9 × TrailLength.
				// Clamping lets the tail catch up at the target once Interpolation passes 1.
				var t = Mathf.Clamp01(fruitSling.Interpolation - (9 - i) / 10.0f * TrailLength);
				renderer.SetPosition(i, InterpolatePosition(t, start, end, FruitSwing + fruitSling.SwingOffset));
			}

			if (renderer != null)
			{
				lineRenderers[n].gameObject.SetActive(true);
				var color = fruitSling.FruitColor;
				var c1 = color * 0.3f;
				renderer.SetColors(c1, color);
			}

			if (fruitSling.Interpolation >= 2.0f)
			{
				Fruits.RemoveAt(n--);
				continue;
			}
		}

		// Renderers beyond the live sling count stay in the list but are hidden.
		for (int n = Fruits.Count; n < lineRenderers.Count; n++)
		{
			lineRenderers[n].gameObject.SetActive(false);
		}
	}

	public override void Draw(Rect btnRect)
	{
		screenTarget = btnRect.center;
		if (ScreenExt.Current != null)
		{
			screenTarget = ScreenExt.Current.ScaledToScreen(screenTarget);
		}
		// GUI y runs downward and screen y upward, and z 10 is the depth that ScreenToWorldPoint
		// uses for the target.
		screenTarget.y = Screen.height - screenTarget.y - 1;
		screenTarget.z = 10.0f;

		base.Draw(btnRect);
	}

	/// <summary>
	/// k1 eases from 0 to 1, while k2 is zero at both ends and 1.4 at x = 0.5, so the offset bends
	/// the path sideways mid-flight.
	/// </summary>
	public Vector3 InterpolatePosition(float lerp, Vector3 from, Vector3 to, Vector3 offset)
	{
		float x = lerp;
		double k1 = x * (x + 0.7) / 1.7;
		double k2 = x * (x + 0.2) * (1 - x) / 0.5 / 0.5 / 0.5;
		return Vector3.Lerp(from, to, (float)k1) + offset * (float)k2;
	}

	public void BeginSling(Fruit fruit)
	{
		var f = fruit.transform;

		f.transform.parent = transform;

		Fruits.Add(new FruitSling
		{
			FruitColor = fruit.FruitColor,
			Fruit = f,
			WorldStart = fruit.transform.position,
			ScreenStart = Camera.main.WorldToScreenPoint(fruit.transform.position),
			ScreenDest = screenTarget,
			SwingOffset = UnityEngine.Random.insideUnitSphere
		});
	}
}
