using UnityEngine;

/// <summary>
/// The hero's two actions. A touch or click on the left half of the screen, or the "Jump" button,
/// jumps; on the right half, or the "Dash" button, dashes. A press waits BufferDuration seconds
/// of real time to be consumed, so one made just before the action is possible still counts.
/// </summary>
public class HeroInputs : MonoBehaviour
{
	public class ButtonState
	{
		/// <summary>
		/// Held down.
		/// </summary>
		public bool IsActive { get; private set; }
		public bool IsWaiting { get { return pressTime != null; } }

		float? pressTime;

		public void Consume()
		{
			pressTime = null;
		}

		public void Update(bool pressed, bool held, float bufferDuration)
		{
			float now = Time.realtimeSinceStartup;
			if (pressed)
			{
				pressTime = now;
			}
			else if (pressTime != null && now - pressTime.Value > bufferDuration)
			{
				pressTime = null;
			}
			IsActive = held;
		}
	}

	public float BufferDuration = 0.2f;

	public ButtonState Jump { get; } = new ButtonState();
	public ButtonState Dash { get; } = new ButtonState();

	int jumpInput = InputEx.InvalidInput;
	int dashInput = InputEx.InvalidInput;

	protected void Update()
	{
		bool jumpPressed = Input.GetButtonDown("Jump");
		bool dashPressed = Input.GetButtonDown("Dash");
		InputEx.CheckTap(id =>
		{
			if (InputEx.GetPosition(id).x < Screen.width / 2f)
			{
				jumpInput = id;
				jumpPressed = true;
			}
			else
			{
				dashInput = id;
				dashPressed = true;
			}
		});

		Jump.Update(jumpPressed, InputEx.GetActive(jumpInput) || Input.GetAxisRaw("Jump") > 0.1f, BufferDuration);
		Dash.Update(dashPressed, InputEx.GetActive(dashInput) || Input.GetAxisRaw("Dash") > 0.1f, BufferDuration);
	}
}
