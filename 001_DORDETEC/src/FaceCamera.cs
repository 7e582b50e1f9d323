/*
 * Each LateUpdate, turns the object so its forward axis points at the main camera.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour {

	public void LateUpdate () {
		transform.LookAt(Camera.main.transform);
	}
}
