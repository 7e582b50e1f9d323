using UnityEngine;

/// <summary>
/// Keeps the engine camera at the current BaseCamera, following it as it moves.
/// </summary>
public class CameraManager : MonoBehaviour
{
	BaseCamera current;

	public void SetCamera(BaseCamera camera)
	{
		current = camera;
		MoveCamera();
	}

	protected void LateUpdate()
	{
		MoveCamera();
	}

	void MoveCamera()
	{
		var camera = Camera.main;
		if (current == null || camera == null)
		{
			return;
		}
		camera.transform.position = current.transform.position;
		camera.transform.rotation = current.transform.rotation;
	}

	/// <summary>
	/// The world x range the engine camera sees at depth z, across the middle of the screen.
	/// </summary>
	public void GetVisibleRange(float z, out float leftX, out float rightX)
	{
		var camera = Camera.main;
		float depth = z - camera.transform.position.z;
		leftX = camera.ViewportToWorldPoint(new Vector3(0, 0.5f, depth)).x;
		rightX = camera.ViewportToWorldPoint(new Vector3(1, 0.5f, depth)).x;
	}
}
