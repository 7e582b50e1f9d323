using UnityEngine;

/// <summary>
/// Horizontal drag-to-scroll over items Separation units apart; ScrollN counts items. Dragging left
/// moves to later items. When released it coasts on towards TargetScrollN, which is rounded to a
/// whole item when IsRounded, and kept within 0 to maxScroll.
/// </summary>
public class UIScrollable
{
	/// <summary>
	/// How far the release speed carries on: a flick at 5 items per second coasts one more item.
	/// </summary>
	const float CoastTime = 0.2f;

	public float Separation;
	public bool IsRounded;
	public float ScrollN;
	public float TargetScrollN;
	float velocity;
	float dragAmount;

	/// <summary>
	/// (-1,-1) marks that no drag is active.
	/// </summary>
	Vector2 oldInput = new Vector2(-1, -1);
	Vector2 newInput = new Vector2(-1, -1);

	public bool IsScrolling
	{
		get { return newInput.x != -1; }
	}

	/// <summary>
	/// Call for every GUI event, inside a ScreenExt scope. A drag starts on a press in area while
	/// enableInput; it steps once per frame, on Repaint. Returns true while the user drags it.
	/// </summary>
	public bool NotifyEvent(Rect area, float maxScroll, bool enableInput)
	{
		var wasScrolling = IsScrolling;
		var mouse = ScreenExt.Current.guiMouse;
		if (IsScrolling)
		{
			if (Event.current.type == EventType.MouseUp || !enableInput)
			{
				newInput = new Vector2(-1, -1);
				var target = ScrollN + velocity * CoastTime;
				TargetScrollN = IsRounded ? Mathf.Round(target) : target;
				// A release after more than 4 units of travel is consumed so it does not act as a
				// click.
				if (dragAmount > 4 && Event.current.type == EventType.MouseUp)
				{
					Event.current.Use();
				}
			}
			else
			{
				newInput = mouse;
			}
		}
		else if (enableInput && Event.current.type == EventType.MouseDown && area.Contains(mouse))
		{
			oldInput = newInput = mouse;
			dragAmount = 0f;
			velocity = 0f;
		}

		if (Event.current.type == EventType.Repaint)
		{
			Update(maxScroll);
		}
		return wasScrolling || IsScrolling;
	}

	/// <summary>
	/// Eases to scrollN; a drag in progress keeps following the finger.
	/// </summary>
	public void ZoomTo(float scrollN)
	{
		TargetScrollN = scrollN;
	}

	void Update(float maxScroll)
	{
		float dt = Time.deltaTime;
		if (IsScrolling)
		{
			var deltaScroll = -(newInput.x - oldInput.x) / Separation;
			ScrollN += deltaScroll;
			TargetScrollN = ScrollN;
			// Smoothed drag speed, as in ScrollableView.
			if (dt > 0)
			{
				velocity = Mathf.Lerp(velocity, deltaScroll / dt, Mathf.Clamp(dt * 30, 0, 1));
			}
		}
		else
		{
			TargetScrollN = Mathf.Clamp(TargetScrollN, 0, Mathf.Max(maxScroll, 0));
			ScrollN = Easing.PowerEase(ScrollN, TargetScrollN, 2, dt * 10);
			// Settles exactly, so ScrollN == TargetScrollN tells that it has stopped.
			if (Mathf.Abs(ScrollN - TargetScrollN) < 0.001f)
			{
				ScrollN = TargetScrollN;
			}
		}
		dragAmount += Vector2.Distance(oldInput, newInput);
		oldInput = newInput;
	}
}
