using UnityEngine;

/// <summary>
/// Easing curves from `from` to `to`; t runs 0 to 1 and is clamped to that range.
/// </summary>
public static class Easing
{
	public static float PowerIn(float from, float to, float power, float t)
	{
		return Mathf.Lerp(from, to, Mathf.Pow(Mathf.Clamp01(t), power));
	}

	public static float PowerOut(float from, float to, float power, float t)
	{
		return Mathf.Lerp(from, to, 1f - Mathf.Pow(1f - Mathf.Clamp01(t), power));
	}

	/// <summary>
	/// PowerIn for the first half and PowerOut for the second, meeting halfway at 0.5.
	/// </summary>
	public static float PowerInOut(float from, float to, float power, float t)
	{
		t = Mathf.Clamp01(t);
		var k = t < 0.5f ? 0.5f * Mathf.Pow(t * 2f, power) : 1f - 0.5f * Mathf.Pow((1f - t) * 2f, power);
		return Mathf.Lerp(from, to, k);
	}

	/// <summary>
	/// One frame of smoothing towards target: amount (a rate times Time.deltaTime) is the step of a
	/// PowerOut ease, so larger powers close the gap faster.
	/// </summary>
	public static float PowerEase(float current, float target, float power, float amount)
	{
		return PowerOut(current, target, power, amount);
	}

	/// <summary>
	/// Overshoots `to` by an amount set by overshoot and settles back on it at t = 1.
	/// </summary>
	public static float BackEase(float from, float to, float overshoot, float t)
	{
		var u = Mathf.Clamp01(t) - 1f;
		return from + (to - from) * (1f + (overshoot + 1f) * u * u * u + overshoot * u * u);
	}

	/// <summary>
	/// Springs from `from` to `to` with count half-wobbles that die away by t = 1; amplitude 0 gives
	/// a plain ease-out.
	/// </summary>
	public static float BubbleEase(float from, float to, float amplitude, float count, float t)
	{
		t = Mathf.Clamp01(t);
		var wobble = Mathf.Cos(t * count * Mathf.PI) * amplitude + 1f - amplitude;
		return from + (to - from) * (1f - Mathf.Pow(1f - t, 3f) * wobble);
	}

	/// <summary>
	/// A scale factor around 1 that wobbles at frequency and dies away as decay^time, as the bobble
	/// of the select menu's icons: Bubble(t, 50, 4e-5f, 0.2f).
	/// </summary>
	public static float Bubble(float time, float frequency, float decay, float amplitude)
	{
		return 1f + Mathf.Sin(time * frequency) * Mathf.Pow(decay, time) * amplitude;
	}

	/// <summary>
	/// Moves towards target by at most maxDelta.
	/// </summary>
	public static float ConstantRate(float current, float target, float maxDelta)
	{
		return Mathf.MoveTowards(current, target, maxDelta);
	}
}
