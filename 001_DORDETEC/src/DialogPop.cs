/*
 * Builds two layered animations for a dialog, a pop-in and a zoom-out, and hands out whichever one
 * matches the menu's current state. The pop-in combines a bubbly scale around the centre, a fast
 * scale from half size and an alpha fade-in. The zoom-out shrinks around the centre and fades out.
 * Both are built once in the constructor and reused.
 */
using UnityEngine;

public class DialogPop {
    public readonly Menu Menu;
    private StackedAnimation popInAnimation, zoomOutAnimation;

    public DialogPop(Menu menu) {
        Menu = menu;

        popInAnimation = new ScaleAroundPivotAnimation {
            Duration = 0.9f,
            SeparationModifier = 0.2f,
            StartScale = new Vector2(0f, 0f),
            EndScale = new Vector2(1f, 1f),
            Pivot = new Vector2(0.5f, 0.5f),
            EasingFunction = (value) => Easing.BubbleEase(0f, 1f, 1f, 2f, Easing.PowerOut(0, 1, 1, value)),
        } + new ScaleAnimation {
            Anchor = new Vector2(0.5f, 0.5f),
            EasingFunction = (value) => Easing.PowerOut(0, 1, 10f, value),
            StartScale = new Vector2(0.5f, 0.5f),
            EndScale = new Vector2(1f, 1f),
        } + new AlphaAnimation(0f, 1f) {
            EasingFunction = (value) => Easing.PowerOut(0, 1, 5f, value),
        };
        popInAnimation.SetChildDurations(0.6f, 1);

        // inverted, as above
        zoomOutAnimation = new ScaleAroundPivotAnimation {
            Pivot = new Vector2(0.5f, 0.5f),
            StartScale = new Vector2(1f, 1f),
            EndScale = new Vector2(0f, 0f),
            EasingFunction = (value) => Easing.PowerIn(0, 1, 3f, value),
        } + new AlphaAnimation(1f, 0f) {
            EasingFunction = (value) => Easing.PowerIn(0, 1, 2f, value),
        };
        zoomOutAnimation.SetChildDurations(0.2f, 0.0001f);
    }

    /// <summary>
    /// This is chosen again on every read, so flipping Menu.IsActive switches the animation at
    /// once.
    /// </summary>
    public StackedAnimation ContentAnimation { get { return Menu.IsActive ? popInAnimation : zoomOutAnimation; } }

    /// <summary>
    /// Lets a DialogPop be passed anywhere a StackedAnimation is expected, giving the animation for
    /// the current state.
    /// </summary>
    public static implicit operator StackedAnimation(DialogPop pop) {
        return pop.ContentAnimation;
    }
}
