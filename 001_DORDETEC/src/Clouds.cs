/*
 * Draws three cloud textures side by side behind the menu. They scroll sideways with camera x and
 * shift vertically with camera y and z.
 */
using UnityEngine;

public class Clouds : Menu
{
    public Texture2D CloudsTexture;
    public override void DrawBackground()
    {
        base.DrawBackground();

        if (!gameObject.activeInHierarchy)
            return;

        var rect = new Rect(0, 0, ScreenExt.width * 0.5f, ScreenExt.height * 0.2f);

        var cameraPos = UnityEngine.Camera.main.transform.position;

        // The large constant keeps the operand positive for negative camera x, so x stays in [-1,
        // 0).
        var x = (-cameraPos.x / 80f + 20000.7f) % 1f - 1f;
        // Lerp clamps its factor, so the clouds stay at -2 for the first second of real time and
        // then slide to their target over the next second.
        var y = Mathf.Lerp(-2f, cameraPos.y / 30f - cameraPos.z / 40f - 1.2f, Time.realtimeSinceStartup - 1f);
        for (int i = 0; i < 3; i++)
        {
            GUI.DrawTexture(rect.OffsetN((i + x) * 1.3f, y), CloudsTexture);
        }
    }
}
