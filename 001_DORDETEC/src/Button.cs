/*
 * Draws its Normal sprite over the given rect before the base control drawing, and takes its
 * desired size from that sprite, or zero without one.
 */
using UnityEngine;

public class Button : UIControl {
    public Sprite Normal;

    public override Vector2 GetDesiredSize() {
        return Normal != null ? Normal.DesiredSize : Vector2.zero;
    }

    public override void Draw(Rect btnRect) {
        if (Normal != null) {
            DrawSprite(btnRect, Normal);
        }

        base.Draw(btnRect);
    }
}
