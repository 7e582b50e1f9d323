/*
 * Base class for a screen drawn through immediate-mode GUI and shown by a MenuManager. It works
 * out its active, dialog and expiry state by asking the manager, and it times its animations from
 * the real-time moment of its last Activate or Deactivate. Subclasses override DrawMenu and place
 * controls through the GetAnchoredBounds overloads, which all end in one anchoring call over the
 * full screen. DrawControl and WithAnimation wrap drawing in a BoundAnimationResults, which pushes
 * animated alpha and transform and must be disposed to pop them.
 */
using System;
using UnityEngine;

public class Menu : MonoBehaviour
{
    /// <summary>
    /// Filled on first access to Manager by a scene search, then reused.
    /// </summary>
    private MenuManager manager;
    [SerializeField]
    private UIResources uiResources;
    private float stateChangeTime;
    public MenuManager Manager
    {
        get
        {
            if (manager == null)
            {
                manager = FindObjectOfType<MenuManager>();
            }
            return manager;
        }
    }
    public UIResources UIResources
    {
        get
        {
            // A menu with no resources of its own falls back to the manager's defaults.
            return uiResources != null ? uiResources : Manager.DefaultResources;
        }
    }
    public Menu CurrentMenu
    {
        get
        {
            return Manager != null ? Manager.CurrentMenu : null;
        }
    }
    public bool IsActive
    {
        get
        {
            return CurrentMenu == this;
        }
    }
    public bool IsInactive
    {
        get
        {
            return Manager.GetMenuState(this) == MenuStates.Inactive;
        }
    }
    public bool IsActiveOrDialog
    {
        get
        {
            return CurrentMenu == this || Manager.IsBeforeDialog(this);
        }
    }
    public bool IsToFromDialog
    {
        get
        {
            return Manager.IsBeforeDialog(this);
        }
    }
    public float TimeSinceStateChange
    {
        get
        {
            // Counts from the state change, minus the lead-in while active or the lead-out while
            // not, so it is negative during the lead. Example: LeadInTime 0.3, activated at 10.0,
            // read at 10.5, gives 0.2.
            return Time.realtimeSinceStartup - stateChangeTime - (IsActive ? LeadInTime : LeadOutTime);
        }
    }
    public virtual float AnimationTime
    {
        get
        {
            return TimeSinceStateChange;
        }
    }
    public virtual bool Expired
    {
        get
        {
            // Becomes true once the menu is inactive and more than one second has passed after its
            // lead-out.
            return !IsActive && TimeSinceStateChange > 1f;
        }
    }
    public BaseCamera Camera;
    public Image Background;
    public float LeadInTime;
    public float LeadOutTime;
    public static readonly Vector2 BackAnchor = new Vector2(0.1f, 0.05f);
    public virtual void DrawBackground() { }
    public virtual void DrawMenu() { }
    public virtual void Activate()
    {
        stateChangeTime = Time.realtimeSinceStartup;
    }
    public virtual void Deactivate()
    {
        // A Deactivate within 0.01 s of the last state change moves the stamp 100 s back, so the
        // exit animation counts as finished and Expired is true at once; otherwise the exit
        // animates from now.
        if (Time.realtimeSinceStartup < stateChangeTime + 0.01f)
        {
            stateChangeTime -= 100f;
        }
        else
        {
            stateChangeTime = Time.realtimeSinceStartup;
        }
    }
    public virtual void Removed()
    {
    }
    public float GetActivationLerp(float duration, float offset = 0)
    {
        // Goes 0 to 1 while active and 1 to 0 while not. Example: duration 0.5, offset 0.1, time
        // 0.35, active, gives 0.5.
        return IsActive ? Mathf.Clamp01((TimeSinceStateChange - offset) / duration) : 1f - Mathf.Clamp01((TimeSinceStateChange - offset) / duration);
    }
    public float GetInActivationLerp(float duration, float offset = 0)
    {
        // Animates only on entry by forward navigation; every other case returns 1.
        if (IsActive && Manager.LastNavigationDirection == NavigationDirection.Forward)
            return GetActivationLerp(duration, offset);
        else
            return 1f;
    }
    public void SkipAnimation()
    {
        // Putting the stamp 100 s in the past makes every time-based lerp read as finished.
        stateChangeTime = Time.realtimeSinceStartup - 100f;
    }
    public Rect GetAnchoredBounds(Vector2 anchor, UIControl control)
    {
        return GetAnchoredBounds(anchor, control.GetDesiredSize());
    }
    public Rect GetAnchoredBounds(Vector2 anchor, Vector2 coontrolAnchor, UIControl control)
    {
        return GetAnchoredBounds(anchor, coontrolAnchor, control.GetDesiredSize());
    }
    public Rect GetAnchoredBounds(Vector2 anchor, Vector2 size)
    {
        return GetAnchoredBounds(anchor, anchor, size);
    }
    public Rect GetAnchoredBounds(Vector2 anchor, Vector2 controlAnchor, Vector2 size)
    {
        return GetAnchoredBounds(anchor, controlAnchor, size, UIScale.UniformOrNone);
    }
    public Rect GetAnchoredBounds(Vector2 anchor, Vector2 controlAnchor, Vector2 size, UIScale.Function fn)
    {
        return UIUtility.UIUtility.Anchor(ScreenExt.Bounds.MinMaxNormalised(0, 0, 1, 1), size, fn, anchor, controlAnchor);
    }
    protected Vector2 SizeToAnchor(Vector2 size)
    {
        // Divides the size by the free screen space left over, e.g. width 1000 and size 200 give
        // 0.25.
        return new Vector2(size.x / (ScreenExt.width - size.x), size.y / (ScreenExt.height - size.y));
    }
    protected bool DrawControl(Vector2 anchor, StackedAnimation anim, UIControl control, float toff)
    {
        // Clicks are accepted only while this menu is the current one.
        return DrawControl(anchor, anim, control, toff, IsActive);
    }
    protected bool DrawControl(Vector2 anchor, StackedAnimation anim, UIControl control, float toff, bool allowClick = false)
    {
        return DrawControl(GetAnchoredBounds(anchor, control), anim, control, toff, allowClick);
    }
    protected bool DrawControl(Rect rect, StackedAnimation anim, UIControl control, float toff, bool allowClick = false)
    {
        // A null control draws nothing and counts as not clicked.
        if (control == null)
        {
            return false;
        }
        bool clicked = false;
        using (var res = WithAnimation(rect, anim, toff))
        {
            if (res.IsVisible)
            {
                control.Draw(rect);
                // The click is tested only when the control was visible and drawn.
                clicked = allowClick && UIControl.IsClicked(rect);
            }
        }
        return clicked;
    }
    protected BoundAnimationResults WithAnimation(Rect rect, StackedAnimation anim = null, float offset = 0)
    {
        if (anim == null)
            return new BoundAnimationResults(rect);
        // Negative times during the lead-in are clamped to 0, so the animation holds its first
        // frame.
        return new BoundAnimationResults(rect, anim.Animate(rect, Mathf.Max(0, AnimationTime), offset));
    }
    public virtual bool OverrideBack() { return false; }
    /// <summary>
    /// Scope object whose constructor pushes animated GUI alpha and transform and whose Dispose
    /// pops them. Call sites loop on IsVisible and call Dispose inside the loop, which clears
    /// IsVisible, so the body runs at most once and the GUI state is popped before the loop ends.
    /// </summary>
    public struct BoundAnimationResults : System.IDisposable
    {
        public readonly AnimationResults Results;
        private bool isVisible;
        private bool hasBound;
        private UIUtility.GUIAlpha alpha;
        private UIUtility.GUITransform transform;
        public BoundAnimationResults(Rect bounds)
        {
            Results = new AnimationResults() { Rect = bounds, Alpha = 1f };
            // Without an animation nothing is pushed; visibility depends only on the current GUI
            // alpha being above 1/255.
            isVisible = GUI.color.a > 1.0 / 255f;
            hasBound = false;
            alpha = new UIUtility.GUIAlpha();
            transform = new UIUtility.GUITransform();
        }
        public BoundAnimationResults(Rect bounds, AnimationResults res)
        {
            Results = res;
            // Drawing is skipped when the animated alpha or the GUI alpha is at or below 1/255, or
            // the animated rect has no area.
            isVisible = res.Alpha > 1.0 / 255f && res.Rect.width > 0 && res.Rect.height > 0 && GUI.color.a > 1.0 / 255f;
            // Alpha and transform are pushed only when visible, so Dispose pops only what was
            // pushed.
            hasBound = isVisible;
            if (hasBound)
            {
                alpha = new UIUtility.GUIAlpha(res.Alpha);
                transform = new UIUtility.GUITransform(bounds, res.Rect);
            }
            else
            {
                alpha = new UIUtility.GUIAlpha();
                transform = new UIUtility.GUITransform();
            }
        }
        public bool IsVisible { get { return isVisible; } }
        public Rect Rect { get { return Results.Rect; } }
        public float Alpha { get { return Results.Alpha; } }
        public void Dispose()
        {
            isVisible = false;
            // hasBound is cleared after popping, so a second Dispose pops nothing.
            if (hasBound)
            {
                alpha.Dispose();
                transform.Dispose();
                hasBound = false;
            }
        }
    }
}
