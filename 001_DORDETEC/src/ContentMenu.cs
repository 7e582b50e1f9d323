using UnityEngine;

public class ContentMenu : Menu
{
    protected ScaleAnimation scaleInAnimation;
    protected SwingAnimation swingInAnimation;
    protected SwingAnimation swingBackInAnimation;
    protected PanAnimation panUpAnimation;
    protected PanAnimation panDownAnimation;
    protected ScaleAroundPivotAnimation scaleAroundCentreAnimation;

    /// <summary>
    /// Uses a seek value of 0 to 1.
    /// Progresses on the split of the allotted animation time.
    /// For example if the content is displayed for 1 second, and the seek value is 0.2,
    /// then the animation alpha value will be 1 at 0.2 seconds.
    /// The rest of the 1 second 20% period is animated across the rest of the 80% of the
    /// whole allocation.
    /// </summary>
    protected StackedAnimation contentSwingIn;
    protected StackedAnimation backSwingIn; // Useful for background items, not content
    protected StackedAnimation btnSwingIn;
    protected StackedAnimation allSwingOut;

    /// <summary>
    /// Time in seconds after entering this menu to start animating in.
    /// </summary>
    public float ContentInDelay
    {
        // Without a loaded content animation the delay reads 0 and writes are dropped.
        get { return contentSwingIn != null ? contentSwingIn.Delay : 0; }
        set
        {
            if (contentSwingIn != null)
                contentSwingIn.Delay = value;
        }
    }

    /// <summary>
    /// Example: with ContentInDelay 0.8, animations stop being applied 1.7 seconds after the state
    /// change.
    /// </summary>
    bool IsAnimComplete { get { return TimeSinceStateChange > ContentInDelay + 0.9f /* .9 to leave room for clean up. */; } }

    public virtual StackedAnimation ContentAnimation
    {
        // Dialog transitions skip content animation entirely; once the intro is complete null is
        // returned so content draws static.
        get { return IsToFromDialog ? null : IsActive ? (IsAnimComplete ? null : contentSwingIn) : allSwingOut; }
    }
    
    public virtual StackedAnimation ButtonAnimation
    {
        get { return IsActive ? (IsAnimComplete ? null : btnSwingIn) : allSwingOut; }
    }

    public virtual Vector2 Origin
    {
        get { return Vector2.Scale(new Vector2(0.5f, 0.5f), ScreenExt.Size); }
    }

    // Unity Events

    protected virtual void Awake()
    {
        LoadAnimations();
    }

    private void LoadAnimations()
    {
        scaleInAnimation = new ScaleAnimation
        {
            StartScale = new Vector2(0.5f, 0.5f),
            EasingFunction = value => Easing.PowerInOut(0.0f, 1.0f, 2.0f, value),
        };

        swingInAnimation = new SwingAnimation()
        {
            EasingFunction = value => Easing.PowerOut(0.0f, 1.0f, 2.0f, value),
        };

        panUpAnimation = new PanAnimation
        {
            SeparationModifier = 0.4f,
            Duration = 0.6f,
            StartOffset = new Vector2(0.0f, 200.0f),
            EndOffset = new Vector2(0.0f, 0.0f),
            EasingFunction = value => Easing.PowerOut(0.0f, 1.0f, 2.0f, value)
        };

        panDownAnimation = new PanAnimation
        {
            SeparationModifier = 0.2f,
            Duration = 0.3f,
            EndOffset = new Vector2(0.0f, 200.0f),
            EasingFunction = value => Easing.PowerIn(0.0f, 1.0f, 2.0f, value),
        };

        scaleAroundCentreAnimation = new ScaleAroundPivotAnimation
        {
            SeparationModifier = 0.2f,
            Duration = 0.3f,
            Pivot = new Vector2(0.5f, 0.5f),
            StartScale = new Vector2(1.0f, 1.0f),
            EndScale = new Vector2(0.7f, 0.7f),
            EasingFunction = value => Easing.PowerIn(0.0f, 1.0f, 2.0f, value),
        };

        // The + operator stacks the parts into one StackedAnimation; the alpha fades in over 0.3
        // seconds.
        contentSwingIn = swingInAnimation + scaleInAnimation + new AlphaAnimation(0, 1) { Duration = 0.3f };
        btnSwingIn = scaleInAnimation + panUpAnimation + new AlphaAnimation(0, 1) { Duration = 0.3f };
        // Buttons start animating at once, independent of the content delay.
        btnSwingIn.Delay = 0;
        allSwingOut = scaleAroundCentreAnimation + panDownAnimation + new AlphaAnimation(1, 0) { SeparationModifier = 0.2f, Duration = 0.3f };
    }

    // Helpers

    public void GetWindowRect(out Rect btnArea, out Rect windowRect)
    {
        var winSize = new Vector2(600, 300);
        using (var full = new UIUtility.Group(ScreenExt.Bounds))
        {
            // Extract the button area from the bottom of the screen
            using (var group = full.HeightSlice(0.22f, true)) btnArea = group;

            // Cut off 30 pixels from the bottom
            full.HeightSlice(30, false);

            // Get window rect from the lower area
            using (var group = full.Clone()) windowRect = group.Anchor(winSize);
        }
    }

    public override void DrawMenu()
    {
        // Covers instances whose Awake has not run, so the animations exist before anything is
        // drawn.
        if (contentSwingIn == null) LoadAnimations();

        // Set each frame so the swing follows screen size changes and Origin overrides.
        if (swingInAnimation != null) swingInAnimation.Origin = Origin;
        if (swingBackInAnimation != null) swingBackInAnimation.Origin = Vector2.Scale(new Vector2(0.1f, -0.1f), ScreenExt.Size);

        base.DrawMenu();
    }

    // Helpers

    /// <summary>
    /// Draw a button that animates the same was as ContentMenu by default.
    /// If you specify an animation, that animation will play instead.
    /// </summary>
    /// <param name="rect">Area to draw the button rectangle.</param>
    /// <param name="toff">Animation offset time for this button.</param>
    /// <param name="icon">Optional image icon to draw instead of background rectangle details.
    /// Pass null if you don't want an icon.</param>
    /// <param name="label">The button label text.</param>
    /// <returns>True if the button was pressed.</returns>
    public bool DrawButton(Rect rect, float toff, Texture2D icon, string label,
                           StackedAnimation anim, float iconPadding = 0, bool enabled = true,
                           float selected = 0.0f)
    {
        var pressed = false;
        using (var bx = WithAnimation(rect, anim, toff))
            if (bx.IsVisible)
            {
                pressed = UIResources.DrawButton(rect, icon, label, iconPadding, enabled, selected);
            }

        return pressed;
    }
}
