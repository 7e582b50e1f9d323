/*
 * Chains UIAnimations over one AnimationResults. Starting from the given rect at full alpha, each
 * instance in list order modifies the results at the same delayed time and offset, so later
 * instances see earlier changes. The + operators build stacks, and an optional callback draws with
 * the final rect under the final alpha.
 */
using System.Collections.Generic;
using UIUtility;
using UnityEngine;

public class StackedAnimation
{
	public float Delay;
	public List<UIAnimation> Instances = new List<UIAnimation>();

	public AnimationResults Animate(Rect rect, float time, float offset, System.Action<Rect> with = null)
	{
		// Time before Delay clamps to zero, which keeps every instance at its starting state.
		var delayedTime = Mathf.Max(time - Delay, 0.0f);

		var results = new AnimationResults();

		{
			var res = results;
			res.Rect = rect;
			res.Alpha = 1f;
			results = res;
		}

		for (int i = 0; i < Instances.Count; ++i)
		{
			var instance = Instances[i];
			instance.Animate(ref results, delayedTime, offset);
		}

		if (with != null)
		{
			using (new GUIAlpha(results.Alpha))
			{
				with.Invoke(results.Rect);
			}
		}

		return results;
	}

	public void SetChildDurations(float duration)
	{
		for (int i = 0; i < Instances.Count; ++i)
		{
			var instance = Instances[i];
			// Only instances still holding the sentinel default are overwritten, so explicitly set
			// durations survive.
			if (instance.Duration == UIAnimation.DefaultDuration)
			{
				instance.Duration = duration;
			}
		}
	}
	public void SetChildDurations(float duration, float separation)
	{
		for (int i = 0; i < Instances.Count; ++i)
		{
			var instance = Instances[i];
			if (instance.Duration == UIAnimation.DefaultDuration)
			{
				instance.Duration = duration;
			}
			if (instance.SeparationModifier == UIAnimation.DefaultSeparation)
			{
				instance.SeparationModifier = separation;
			}
		}
	}

	public static StackedAnimation operator +(StackedAnimation stack, UIAnimation anim)
	{
		// A null stack is replaced by a new one, so anim can be added to an unset
		// StackedAnimation.
		if (stack == null)
		{
			stack = new StackedAnimation();
		}
		stack.Instances.Add(anim);

		return stack;
	}

}
