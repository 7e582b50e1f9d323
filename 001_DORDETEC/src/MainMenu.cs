/*
 * Draws the title screen: a title image above two mirrored strips of three buttons on either side
 * of a central play button. The side buttons lead to other menus or to platform gaming-service
 * screens. Awake builds the zoom and startup animations. The first forward visit plays a scripted
 * title intro and runs StartupAnim on the buttons, while later visits use the base content and
 * button animations. Menu buttons set ZoomPivot and then navigate, play or the Jump input goes
 * through InGameUI.ShowGameOrAd, and a login overlay covers two buttons until the gaming service
 * has loaded.
 */
using UnityEngine;

public class MainMenu : ContentMenu
{
    public GameManager Game;
    public Image Title;
    public Texture2D LoginButtonGameCenter;
    public Texture2D LoginButtonGooglePlay;
    public Texture2D LoginLoading;
    public Texture2D OptionsButton;
    public Texture2D AchievementsButton;
    public Texture2D LeaderboardsButton;
    public Texture2D PlayButton;
    public Texture2D AnimalsButton;
    public Texture2D ThemesButton;
    public Texture2D ShopButton;
    public OptionsMenu OptionsMenu;
    public UnlockThemesMenu ThemesMenu;
    public ShopMenu ShopMenu;
    public InGameUI GameUI;
    public AnimalSelectListMenu AnimalSelectList;

    ScaleAroundPivotAnimation scaleAnimaition;
    ScaleAroundPivotAnimation invScaleAnimaition;
    StackedAnimation inAnim;
    StackedAnimation outAnim;

    public StackedAnimation StartupAnim;

    /// <summary>
    /// Setter only; it moves the pivot of both zoom animations together and does nothing until
    /// Awake has built them.
    /// </summary>
    public Vector2 ZoomPivot { set 
    { 
        if(scaleAnimaition != null)
            scaleAnimaition.Pivot = invScaleAnimaition.Pivot = value; 
    } }

    protected void Awake()
    {
        base.Awake();

        scaleAnimaition = new ScaleAroundPivotAnimation
        {
            StartScale = new Vector2(2f, 2f),
            EndScale = new Vector2(1f, 1f),
            EasingFunction = value => Easing.PowerOut(0, 1, 2, value)
        };

        invScaleAnimaition = new ScaleAroundPivotAnimation
        {
            StartScale = new Vector2(1f, 1f),
            EndScale = new Vector2(ActivateDuration, ActivateDuration),
            Inverse = true
        };

        inAnim = scaleAnimaition + new AlphaAnimation(0, 1);
        inAnim.SetChildDurations(ActivateDuration);

        outAnim = invScaleAnimaition + new AlphaAnimation(1, 0);
        outAnim.SetChildDurations(0.2f);

        // StartupAnim stacks a 2x-to-1x zoom about the centre, a 0.75 s pan from (0, 200) into
        // place, and a fade in, all starting after a 1.6 s delay.
        StartupAnim = new ScaleAroundPivotAnimation { Pivot = new Vector2(0.5f, 0.5f), StartScale = new Vector2(2f, 2f), EndScale = new Vector2(1f, 1f), EasingFunction = value => Easing.PowerOut(0, 1, 4, value) } +
            new PanAnimation(new Vector2(0,200f), new Vector2(0f, 0f))
            {
                EasingFunction = value => Easing.PowerOut(0, 1, 4, value),
                Duration = 0.75f,
                SeparationModifier = 0.1f
            } +
            new AlphaAnimation(0, 1);
        StartupAnim.Delay = 1.6f;
        StartupAnim.SetChildDurations(0.5f, ActivateDuration);
    }

    public override void DrawMenu()
    {
        base.DrawMenu();

        // After deactivation the menu keeps drawing for 0.5 s and then draws nothing.
        if (!IsActive && TimeSinceStateChange > 0.5f)
        {
            return;
        }

        // On a first forward visit StartupAnim is used for 2.5 s and then no animation; any other
        // visit uses the base content and button animations.
        var isFirst = IsActive && Manager.LastNavigationDirection == NavigationDirection.Forward;
        var titleAnim = isFirst ? TimeSinceStateChange < 2.5f ? StartupAnim : null : ContentAnimation;
        var btnAnim = isFirst ? TimeSinceStateChange < 2.5f ? StartupAnim : null : ButtonAnimation;

        Rect contentRect, btnRect;
        GetWindowRect(out btnRect, out contentRect);

        using (var a = new UIUtility.Group(ScreenExt.Bounds))
        {
            using (var b = a.HeightSlice(0.5f, false))
            {
                var titleSize = Title.GetDesiredSize();
                // The title is laid out at a fixed 1024x512 size, anchored in the top half of the
                // screen.
                titleSize = new Vector2(1024, 512);
                var titleRect = UIUtility.UIUtility.Anchor(b, titleSize, UIScale.UniformOrNone, new Vector2(0.5f, 0.5f), new Vector2(0.45f, 0.53f));
                if (isFirst)
                {
                    // During the first second the title squashes and stretches. p falls from 1 to
                    // 0, so the sine and cosine terms scaled by p² fade out; at 0.5 s, p² is 0.25
                    // and the height factor is about 1.18.
                    if (TimeSinceStateChange < 1f)
                    {
                        var p = 1 - TimeSinceStateChange;
                        var time = TimeSinceStateChange;
                        var amount = Easing.PowerOut(0, 1, 8, 1 - p);

                        titleRect = RectEx.ScaleAroundAnchor(titleRect, 
                            new Vector2(
                                Easing.PowerOut(0, 1, 8, 1 - p) * (1 - p * p * Mathf.Sin(time * 3.14f * 5)),
                                (1 - p * p * Mathf.Cos(time * 3.14f * 5.5f))
                            ), new Vector2(0.5f, 0.5f));
                    }

                    // Until 2.8 s, the title moves from the vertical centre of the screen to its
                    // slot as t runs from 0 at 1 s to 1 at 2.3 s. It is also scaled about the
                    // screen centre from TitleDelay (1.5x) toward 1x between 0.7 s and 2.2 s.
                    if (TimeSinceStateChange < 2.8f)
                    {
                        var t = Mathf.Clamp01((TimeSinceStateChange-1f) / 1.3f);
                        var amount = t;
                        var centered = titleRect;
                        centered.y = ScreenExt.Bounds.center.y - centered.height / 2;

                        titleRect = RectEx.Lerp(centered, titleRect, Easing.PowerInOut(0,1, 3, t)); 
                        titleRect = RectEx.ScaleAroundPivot(titleRect, Vector2.one * Easing.PowerInOut(TitleDelay,1,3, Mathf.Clamp01((TimeSinceStateChange - 0.7f) / TitleDelay)), RectEx.Lerp(ScreenExt.Bounds, 0.5f,0.5f)); 
                    }
                }

                // On a first visit the title gets no animation, because its motion is computed
                // above.
                DrawControl(titleRect, isFirst ? null : titleAnim, Title, 0);
            }
        }

        using (var b = new UIUtility.Group(btnRect))
        {
            // The play button takes the single centre slot. safeWidth is the space to its left,
            // clamped to 0..4 play-button widths, and it sets the width of both side strips.
            var interstitialBtnRect = UIResources.GetButtonRect(b, 0, 1);
            var safeWidth = Mathf.Clamp(interstitialBtnRect.xMin - b.xMin, 0, interstitialBtnRect.width * 4);

            // Trophies and scores are enabled only once the gaming service has finished loading,
            // while options always passes true.
            var isLoggedIn = DORDETEC.Gaming.LoadState == DORDETEC.LoadStates.Loaded;

            using (var f = b.WidthSlice(safeWidth, false))
            {
                // The numeric arguments 0.4, 0.22 and 0.1 in this strip mirror 0.1, 0.22 and 0.4
                // in the right strip, keeping the timing symmetric about the play button.
                using (var c = new UIUtility.Group(UIResources.GetButtonRect(f, 0, 3)))
                    if (DrawButton(c, 0.4f, OptionsButton, "options", btnAnim, 0f, true))
                    {
                        // The pivot for both zoom animations is set before GotoMenu is called.
                        ZoomPivot = new Vector2(0.05f, 0.85f);
                        Manager.GotoMenu(OptionsMenu);
                    }

                using (var c = new UIUtility.Group(UIResources.GetButtonRect(f, 1, 3)))
                if (DrawButton(c, 0.22f, AchievementsButton, "trophies", btnAnim, 0f, isLoggedIn))
                {
                    DORDETEC.Gaming.ShowAchievementsUi();
                }

                using (var c = new UIUtility.Group(UIResources.GetButtonRect(f, 2, 3)))
                    if (DrawButton(c, 0.1f, LeaderboardsButton, "scores", btnAnim, 0f, isLoggedIn))
                {
                    // The leaderboard UI opens only when a leaderboard named Main is found.
                    var lb = DORDETEC.Gaming.GetLeaderboard("Main");
                    if (lb != null)
                        DORDETEC.Gaming.ShowLeaderboardUi(lb);
                }

                if (!isLoggedIn)
                {
                    // The login overlay spans the trophies and scores slots and is drawn only
                    // while its activation lerp is above 0. After deactivation it is also pushed
                    // down by an eased normalised offset.
                    var animLerp = GetActivationLerp(0.8f, isFirst ? 2 : 0.5f);
                    if (animLerp > 0)
                    {
                        var r1 = UIResources.GetButtonRect(f, 1, 3);
                        var r2 = UIResources.GetButtonRect(f, 2, 3);
                        var containerArea = Rect.MinMaxRect(r1.xMin, r1.yMin, r2.xMax, r2.yMax);

                        if (!IsActive)
                        {
                            containerArea = RectEx.OffsetN(containerArea, 0, Easing.PowerOut(1.2f, 0, 2, GetActivationLerp(ActivateDuration, 0)));
                        }

                        DrawLoginOverlay(containerArea, animLerp);
                    }
                }
            }
                
            using (var f = b.WidthSlice(safeWidth, true))
            {
                using (var c = new UIUtility.Group(UIResources.GetButtonRect(f, 0, 3)))
                    if (DrawButton(c, 0.1f, AnimalsButton, "animals", btnAnim))
                    {
                        ZoomPivot = new Vector2(0.7f, 0.85f);
                        Manager.GotoMenu(AnimalSelectList);
                    }

                using (var c = new UIUtility.Group(UIResources.GetButtonRect(f, 1, 3)))
                    if (DrawButton(c, 0.22f, ThemesButton, "worlds", btnAnim))
                    {
                        ZoomPivot = new Vector2(0.88f, 0.85f);
                        Manager.GotoMenu(ThemesMenu);
                    }

                using (var c = new UIUtility.Group(UIResources.GetButtonRect(f, 2, 3)))
                    if (DrawButton(c, 0.4f, ShopButton, "shop", btnAnim))
                    {
                        ZoomPivot = new Vector2(0.95f, 0.85f);
                        Manager.GotoMenu(ShopMenu);
                    }
            }

            using (var c = new UIUtility.Group(interstitialBtnRect))
            {
                // While the menu is active, the Jump input starts the game just as a press on play
                // does.
                var fireJump = IsActive && (Input.GetAxisRaw("Jump") > 0.1f || Input.GetAxisRaw("Jump") > 0.1f);
                if (DrawButton(c, 0, PlayButton, "play", btnAnim) || fireJump)
                {
                    StartGame();
                }
            }
        }
    }

    public const float TitleDelay = 1.5f;
    public const float ActivateDuration = 0.3f;

    public void DrawLoginOverlay(Rect btnArea, float lerp)
    {
        var loading = DORDETEC.Gaming.LoadState == DORDETEC.LoadStates.Loading;

        using (var r = new UIUtility.Group(btnArea))
        {
            // Android uses the Google Play button texture, and every other platform uses the Game
            // Center one.
            var btnTex = Application.platform == RuntimePlatform.Android ? LoginButtonGooglePlay : LoginButtonGameCenter;

            // The button and spinner scale in with a bubble ease on lerp, and the spinner turns
            // once, eased, every 2 s while login is loading.
            using (new UIUtility.GUIScale(r.center, Easing.BubbleEase(0, 1f, 1, 2, lerp)))
            {
                var c = r.Inset(5,-10,5,-20).Anchor(UnityHelper.Size(btnTex), new Vector2(0.5f,0f), UIScale.Uniform);
                GUI.DrawTexture(c, btnTex);

                if (loading)
                {
                    var d = c.MinMaxNormalised(0.2f, 0.35f, 0.7f, 0.9f).Anchor(UnityHelper.Size(LoginLoading), new Vector2(0.5f, 0f), UIScale.Uniform);
                    using(new UIUtility.GUIRotate(d.center, Easing.PowerInOut(0,360,5,(Time.time/2)%1f)))
                        GUI.DrawTexture(d, LoginLoading);
                }
            }

            // A click anywhere in the overlay area requests login.
            if (UIControl.IsClicked(r))
            {
                DORDETEC.Gaming.Login(true);
            }
        }
    }

    public void StartGame()
    {
        // Unlike the menu buttons, the play pivot is (0.5, 0.7) multiplied by ScreenExt.Size.
        // ShowGameOrAd then goes either to the ad break or straight to the HUD.
        ZoomPivot = Vector2.Scale(new Vector2(0.5f, 0.7f), ScreenExt.Size);
        GameUI.ShowGameOrAd();
    }
}
