/*
 * Shows a bouncing "tap to break free" prompt, and on a tap or the Jump button replaces itself
 * with the in-game UI. The prompt rises into place and scales in on activation, then pulses for
 * half a second every five seconds.
 */
using UIUtility;
using UnityEngine;

public class TapToBreakMenu : ContentMenu
{
	public UIStyle TapFont;
	public InGameUI InGameUI;
	public string TapText = "Tap to break free!";

	public void Update()
	{
		if (IsActive)
		{
			bool active = false;

			// Ignores taps in the first 0.1 s after the state change, and taps while a GUI control
			// holds hotControl.
			active |= TimeSinceStateChange > 0.1f && Input.GetMouseButtonUp(0) && GUIUtility.hotControl == 0;
			active |= Input.GetButtonDown("Jump");

			if (active)
			{
				using (Manager.Hold())
				{
					// Pops one menu, then goes to the in-game UI, both inside a single
					// Manager.Hold scope.
					Manager.PopMenu(1);
					Manager.GotoMenu(InGameUI);
				}
			}
		}
	}

	public override void DrawMenu()
	{
		Rect rect;
		Rect cardinalRect;
		GetWindowRect(out rect, out cardinalRect);

		using (var group = new Group(rect))
		{
			var size = TapFont.CalcSize(TapText);

			float scale = 1f;
			float yOffset = 0f;

			if (IsActive)
			{
				var lerp = GetActivationLerp(0.8f, 0.6f);
				scale *= Easing.BackEase(0.6f, 1f, 1f, Easing.PowerInOut(0f, 1f, 3f, lerp * 1.3f - 0.3f));
				// The text rises from 100 units below into place, reaching rest once the
				// activation lerp passes 0.625.
				yOffset = Easing.PowerOut(100f, 0, 4f, Mathf.Clamp01(lerp * 1.6f));
			}
			else
			{
				var lerp = GetActivationLerp(0.3f, 0f);
				yOffset = Easing.PowerOut(100f, 0, 4f, Mathf.Clamp01(lerp * 1.6f));
			}

			var anim = AnimationTime % 5f;
			if (anim > 0f && anim < 0.5f)
			{
				// Runs two cosine cycles in 0.5 s, adding up to 20% scale. For example, at anim
				// 0.125 the scale is 1.2.
				scale *= (1f - Mathf.Cos(anim / 0.5f * Mathf.PI * 4)) * 0.1f + 1f;
			}

			var oldMatrix = Matrix4x4.identity;

			using (var textGroup = group.Anchor(size))
			using (new GUIOffset(0, yOffset))
			using (new GUIScale(textGroup.center, scale, 1f / scale))
			using (new GUITransform(oldMatrix))
			{
				TapFont.Draw(textGroup, TapText);
			}
		}

		base.DrawMenu();
	}
}
