/*
 * Framed control drawing. ButtonFramed draws an optional rotated frame, then the control tinted
 * with the frame's text colour, and reports a click on the rect.
 */
using UnityEngine;

public class ControlContainer : MonoBehaviour {
    public virtual bool Draw(Rect rect, float rot, UIControl control) { return false; }
}

public class ButtonFramed : ControlContainer {
    public UIStyle ItemFrame;

    protected bool DrawButton(Rect rect, float rot, UIControl control, bool enableInput = true) {
        if (ItemFrame != null) {
            using (new UIUtility.GUIRotate(rect.center, rot)) {
                ItemFrame.Draw(rect);
            }

            if (control != null) {
                // The control is tinted with the frame style's normal text colour.
                using (new UIUtility.GUIColor(ItemFrame.Style.normal.textColor)) {
                    control.Draw(rect);
                }
            }
        } else if (control != null) {
            control.Draw(rect);
        }

        // Drawing happens either way; the click is tested only when input is enabled.
        return enableInput && UIControl.IsClicked(rect);
    }
}
