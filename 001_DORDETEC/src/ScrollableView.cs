/*
 * Drag-to-scroll with inertia for a GUI area. DrawContent runs on every GUI event, tracking a drag
 * that started inside the rect, and calls Update once per repaint. Update follows the drag
 * directly, or after release coasts on the measured velocity and eases back into the content
 * range. DrawContent reads ScreenExt.Current, so it must run inside a ScreenExt scope.
 */
using System;
using UnityEngine;

public class ScrollableView {
    public float Scroll; //Scroll position
    public float ScrollVelocity;

    public float VisibleHeight;
    public float ContentHeight;
    float dragAmount;

    Vector2 oldInput = new Vector2(-1, -1);
    /// <summary>
    /// (-1, -1) means no drag is in progress.
    /// </summary>
    Vector2 newInput = new Vector2(-1, -1);

    public void Update() {
        float dt = Time.deltaTime;

        if (newInput.x != -1) {
            var rel = newInput-oldInput;
            var deltaScroll = -rel.y;
            Scroll += deltaScroll;
            // Velocity is smoothed toward the latest per-second drag speed rather than set,
            // damping jitter between frames.
            ScrollVelocity = Mathf.Lerp(ScrollVelocity, deltaScroll/dt, Mathf.Clamp(dt*30, 0, 1));
        } else {
            Scroll += ScrollVelocity*dt;
            ScrollVelocity = Easing.PowerEase(ScrollVelocity, 0, 5, dt*10);
            // The upper limit is zero when the content fits, so short content is pulled back to
            // zero.
            var wantedScroll = Mathf.Clamp(Scroll, 0, Math.Max(ContentHeight-VisibleHeight, 0));
            if (Scroll != wantedScroll) {
                Scroll = Easing.PowerEase(Scroll, wantedScroll, 2, dt*50);
            }
        }
        dragAmount += Vector2.Distance(oldInput, newInput);
        oldInput = newInput;
    }

    public void DrawContent(Rect rect, Action<Rect> draw) {
        VisibleHeight = rect.height;
        var mouse = ScreenExt.Current.guiMouse;
        if (newInput.x != -1) {
            if (Event.current.type == EventType.MouseUp) {
                newInput = new Vector2(-1, -1);
                // A release after more than 4 units of movement consumes the event, so content
                // drawn below does not treat the drag as a click.
                if (dragAmount > 4) {
                    Event.current.Use();
                }
            } else {
                newInput = mouse;
            }
        } else if (Event.current.type == EventType.MouseDown && rect.Contains(mouse)) {
            oldInput = newInput = mouse;
            dragAmount = 0f;
        }

        if (Event.current.type == EventType.Repaint) {
            Update();
        }
        var content = new Rect(0, 0, rect.width, rect.height);
        using (var x = new UIUtility.GUITransform(content, rect)) {
            GUI.BeginGroup(content);
                draw(new Rect(0, -Scroll, content.width, content.height));
            GUI.EndGroup();
        }
    }

    public void CancelInteraction()
    {
        newInput = new Vector2(-1, -1);
    }
}
