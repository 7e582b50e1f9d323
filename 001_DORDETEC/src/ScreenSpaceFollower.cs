using UnityEngine;

public class ScreenSpaceFollower: MonoBehaviour {
    public float ScreenX; //scalar positions
    public float ScreenY;
    public float Distance; //absolute distance
    public Vector3 Offset; //offset in world space

    protected void Update() {
        var cam = Camera.main;
        // Viewport coordinates run 0 to 1, with Distance in world units from the main camera.
        transform.position = cam.ViewportToWorldPoint(new Vector3(ScreenX, ScreenY, Distance)) + Offset;
    }
}
