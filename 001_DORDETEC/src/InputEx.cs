/*
 * Handles the left mouse button and touches through one integer id: -1 for the mouse, a touch's
 * fingerId for a finger, and -1000 for none. Callers get ids from CheckTap and then ask for
 * position, held state and phase by that id.
 */
using UnityEngine;

	public static class InputEx
	{
		public const int InvalidInput = -1000;
		public const int LMouseInput = -1;
		
		public static Vector2 GetPosition(int id)
		{
			if (id == InvalidInput)
				throw new System.Exception("Input id was not valid");

			if (id == LMouseInput)
				return Input.mousePosition;

			for (var i = 0; i < Input.touchCount; i++) {
				var touch = Input.touches[i];
				if (touch.fingerId == id)
					return touch.position;
			}
			// A finger id no longer among the current touches throws here, whereas GetActive and
			// GetPhase return a fallback.
			throw new System.Exception("Input id was not valid");
		}
		
		public static void CheckTap(System.Action<int> with)
		{
			for (var i = 0; i < Input.touchCount; i++) {
				var touch = Input.touches[i];
				if (touch.phase == TouchPhase.Began)
				{
					with(touch.fingerId);
				}
			}

			if (Input.GetMouseButtonDown(0))
			{
				// A mouse press is reported after any touches that began in the same frame.
				with(LMouseInput);
			}
		}
		
		public static bool GetActive(int id)
		{
			if (id == InvalidInput) return false;
			if (id == LMouseInput) return Input.GetMouseButton(0);
			
			for (var i = 0; i < Input.touchCount; i++) {
				var touch = Input.touches[i];
				if (touch.fingerId == id)
				{
					// A touch that is still listed but has ended or been cancelled this frame
					// counts as inactive.
					return touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
				}
			}
			return false;
		}

		public static TouchPhase GetPhase(int id)
		{
			if (id == InvalidInput) return TouchPhase.Canceled;

			if (id == LMouseInput)
			{
				// Mouse state is mapped to touch phases; a frame with the button neither down nor
				// just released reports Canceled.
				if (Input.GetMouseButtonDown(0)) return TouchPhase.Began;
				if (Input.GetMouseButton(0)) return TouchPhase.Moved;
				if (Input.GetMouseButtonUp(0)) return TouchPhase.Ended;

				return TouchPhase.Canceled;
			}
			
			for (var i = 0; i < Input.touchCount; i++) {
				var touch = Input.touches[i];
				if (touch.fingerId == id)
				{
					return touch.phase;
				}
			}
			return TouchPhase.Canceled;
		}
	}
