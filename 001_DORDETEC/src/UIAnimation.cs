/*
 * Base for UI animations. It turns a time and stagger offset into 0..1 progress, optionally eases
 * that progress, and lets subclasses modify an AnimationResults. The + operator and the implicit
 * conversion wrap animations in a StackedAnimation.
 */
using UIUtility;
using UnityEngine;

public class UIAnimation
{
	/// <summary>
	/// These odd defaults serve as sentinels that StackedAnimation compares against to tell unset
	/// fields apart.
	/// </summary>
	public const float DefaultDuration = 0.400011f;
	public const float DefaultSeparation = 1.0001101f;

	public float Duration = DefaultDuration;
	public float SeparationModifier = DefaultSeparation;
	public System.Func<float, float> EasingFunction;

	public float EasedValue(float lerp)
	{
		// Easing is skipped at lerp 1 or above, so finished animations end exactly at their raw
		// value.
		return EasingFunction != null && lerp < 1 ? EasingFunction(lerp) : lerp;
	}
	public float GetLerp(float time, float offset)
	{
		// Each offset step delays the start by SeparationModifier seconds. For example, time 0.3
		// and offset 0.1 with the defaults give about 0.5.
		return Mathf.Clamp01((time - offset * SeparationModifier) / Duration);
	}

	public void Animate(ref AnimationResults res, float time, float offset)
	{
		Animate(ref res, GetLerp(time, offset));
	}

	public virtual void Animate(ref AnimationResults res, float lerp)
	{

	}

	public static StackedAnimation operator +(UIAnimation a1, UIAnimation a2)
	{
		return new StackedAnimation() + a1 + a2;
	}

	public static implicit operator StackedAnimation(UIAnimation anim)
	{
	return new StackedAnimation() + anim;
	}

}
