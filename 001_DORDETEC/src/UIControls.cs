/*
 * Sprite-based controls: a fill gauge that draws a ready sprite when full or splits back and front
 * sprites by a fill fraction, and a fruit button sized by its icon.
 */
using UnityEngine;

public class FillImage : UIControl {
    public Sprite Back, Front, Ready;

    public override Vector2 GetDesiredSize() {
        // The size comes from the first sprite that is set: Back, then Front, then Ready.
        var t = Back ?? Front ?? Ready;
        return t != null ? t.DesiredSize : Vector2.zero;
    }

    public override void Draw(Rect btnRect) {
        // The plain control draw shows an empty gauge.
        Draw(btnRect, 0, false);
        base.Draw(btnRect);
    }

    public void Draw(Rect rect, float val, bool full) {
        if (full) {
            if (Ready != null) {
                DrawSprite(rect, Ready);
            }
        } else {
            if (Back != null) {
                // The fill rises from the bottom. With val 0.25 and a height of 100, Back covers
                // the top 75 and Front covers the bottom 25.
                DrawSprite(new Rect(rect.x, rect.y, rect.width, rect.height * (1 - val)), Back);
            }
            if (Front != null) {
                DrawSprite(new Rect(rect.x, rect.y + rect.height * (1 - val), rect.width, rect.height * val), Front);
            }
        }
    }
}

/**
* For the fruits
*/
public class FruitButton : UIControl {
    public Texture2D Icon;
    public int FruitAmount;

    public string Name, ShortName;
    [Multiline]
    public string Description;

    public override Vector2 GetDesiredSize() {
        // The button's size is its icon's pixel size.
        return UnityHelper.Size(Icon);
    }
}
