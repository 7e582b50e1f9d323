using UnityEngine;

/// <summary>
/// A place for the engine camera, named by a menu; CameraManager puts the camera at the current
/// one's position and rotation.
/// </summary>
public class BaseCamera : MonoBehaviour
{
}
