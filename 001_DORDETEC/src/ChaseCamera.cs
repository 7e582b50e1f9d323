using UnityEngine;

/// <summary>
/// Follows the hero from its CameraDistance behind the play plane, offset by Offset, and shakes on
/// demand.
/// </summary>
public class ChaseCamera : BaseCamera
{
	public Animal Following;
	public Vector3 Offset;

	float shakeAmount;
	float shakeDuration;
	float shakeTimer;

	/// <summary>
	/// Replaces the shake under way only if that one has faded below this amount.
	/// </summary>
	public void Shake(float amount, float duration)
	{
		if (shakeTimer > 0 && shakeAmount * shakeTimer / shakeDuration > amount)
		{
			return;
		}
		shakeAmount = amount;
		shakeDuration = duration;
		shakeTimer = duration;
	}

	protected void LateUpdate()
	{
		if (Following == null)
		{
			return;
		}

		var position = Following.transform.position + Offset;
		position.z = Offset.z - Following.CameraDistance;

		shakeTimer -= Time.deltaTime;
		if (shakeTimer > 0)
		{
			// The shake fades out over its duration.
			position += Random.insideUnitSphere * shakeAmount * (shakeTimer / shakeDuration);
		}
		transform.position = position;
	}
}
