/*
 * Overlay drawn above the other menus. It shows a fruit counter in the top-right corner and a
 * top-left button that acts as home or pause. Update eases three shared values each frame:
 * inGameLerp moves the counter between the saved currency and the current game's fruit,
 * btnRotation turns the button between its home and pause icons, and buttonVisLerp fades the
 * button out while the main menu is current. DrawMenu reads these values, sends counter clicks to
 * the shop and sends button clicks to the manager according to which menu is on top.
 */
using UnityEngine;

public class Overlay : Menu
{
    public UIStyle FruitCurrencyStyle;
    public Texture2D PlusButton;
    public Texture2D InfiniteFruitIcon;
    public Texture2D FruitIcon;
    public ShopMenu ShopMenu;
    public MainMenu MainMenu;
    public InGameUI InGameMenu;
    public Texture2D HomeIcon;
    public Texture2D PauseIcon;
    public UnlocksManager UnlocksManager;
    private float inGameLerp;
    /// <summary>
    /// Shared by both counter labels; its text is overwritten before each CalcSize and Draw.
    /// </summary>
    private GUIContent fruitCurrencyContent = new GUIContent(string.Empty);
    private float btnRotation;
    private float buttonVisLerp;
    public bool ShowShopButton
    {
        get
        {
            return Manager.GetMenuState(InGameMenu) == MenuStates.Removed;
        }
    }
    public void Awake()
    {
        // Replaces any UnlocksManager set in the inspector with the one found in the scene.
        UnlocksManager = FindObjectOfType<UnlocksManager>();
    }
    public void Update()
    {
        // The in-game count shows while the game menu or a dialog over it is on top, except on the
        // end-game screen.
        bool showInGameFruit = InGameMenu.IsActiveOrDialog && !(Manager.CurrentMenu is EndGameUI_New);
        // Moves at 3 per second, so a full change takes about a third of a second.
        inGameLerp = Mathf.Clamp01(inGameLerp + (showInGameFruit ? 1 : -1) * Time.deltaTime * 3);
        if (!MainMenu.IsActive)
        {
            // While the button is fully hidden the step is a whole unit, so the icon snaps to its
            // final state before fading in; otherwise it turns at 3 per second. It does not change
            // while the main menu is current.
            btnRotation = Mathf.Clamp01(btnRotation + (showInGameFruit ? 1 : -1) * (buttonVisLerp == 0 ? 1 : Time.deltaTime * 3));
        }
        // Fades at 10 per second, about 0.1 s for a full fade.
        buttonVisLerp = Mathf.Clamp01(buttonVisLerp + (MainMenu.IsActive ? -1 : 1) * Time.deltaTime * 10);
    }
    public override void DrawMenu()
    {
        var anim = MainMenu != null ? MainMenu.StartupAnim : null;

        // Fruit score
        using (var fruitGroup = new UIUtility.Group(ScreenExt.Bounds))
        using (var counterGroup = fruitGroup.Inset(5).Anchor(new Vector2(280, 100), new Vector2(1, 0)))
        {
            // A 40 px icon column, grown 3 px on each side by the negative inset.
            using (var iconGroup = counterGroup.WidthSlice(40, true).Inset(-3).Anchor(FruitIcon.Size(), new Vector2(0.5f, 0)))
            {
                var res = WithAnimation(iconGroup, anim, 0);
                while (res.IsVisible)
                {
                    GUI.DrawTexture(iconGroup, FruitIcon);
                    res.Dispose();
                }
            }
            using (var heightGroup = counterGroup.HeightSlice(40))
            {
                // The currency label rises up to 40 px as inGameLerp goes to 1, and it is no
                // longer drawn once inGameLerp reaches 1.
                using (var labelGroup = heightGroup.Offset(0, Mathf.SmoothStep(0, -40, inGameLerp)))
                {
                    if (inGameLerp < 1)
                    {
                        // We show the added fruit as part of the value boost effect in the end game menu
                        int fruit = UnlocksManager.FruitCurrency;
                        if (Manager.CurrentMenu is EndGameUI_New)
                        {
                            var em = (EndGameUI_New)Manager.CurrentMenu;
                            // Subtracts the rounded Easing.PowerOut value of the game's fruit,
                            // driven by the end-game FruitCountLerp, from the saved total.
                            fruit -= Mathf.RoundToInt(Easing.PowerOut(em.GameFruit, 0, 2, em.FruitCountLerp));
                        }
                        fruitCurrencyContent.text = fruit.ToString();
                        var stextSize = FruitCurrencyStyle.CalcSize(fruitCurrencyContent);
                        using (var textGroup = labelGroup.WidthSlice(stextSize.x + 5, true))
                        {
                            using (new UIUtility.SkinAlignment(FruitCurrencyStyle.Style, TextAnchor.MiddleCenter))
                            {
                                var res = WithAnimation(textGroup, anim, 0);
                                while (res.IsVisible)
                                {
                                    FruitCurrencyStyle.Draw(textGroup, fruitCurrencyContent);
                                    res.Dispose();
                                }
                            }
                        }

                        using (var plusGroup = labelGroup.WidthSlice(40, true))
                        using (var btnGroup = plusGroup.Anchor(PlusButton.Size(), new Vector2(0.5f, 0)))
                        {
                            var res = WithAnimation(btnGroup, anim, 0);
                            while (res.IsVisible)
                            {
                                // With unlimited fruit, an infinity icon takes the place of the
                                // plus button.
                                if (ShopMenu.Unlocks.HasUnlimitedFruit)
                                    GUI.DrawTexture(btnGroup.Anchor(InfiniteFruitIcon.Size()), InfiniteFruitIcon);
                                else
                                    UIResources.DrawButton(btnGroup, PlusButton, 0, false);
                                res.Dispose();
                            }
                        }

                        // A click on the counter's row opens the shop, only if it is not already
                        // shown, so repeated clicks do not stack it.
                        if (UIControl.IsClicked(heightGroup) && Manager.GetMenuState<ShopMenu>() == MenuStates.Removed)
                        {
                            // Sets the main menu's zoom pivot to (1, 0), matching the counter's
                            // corner anchor, before the shop is shown.
                            MainMenu.ZoomPivot = new Vector2(1, 0);
                            ShopMenu.Show(Manager);
                        }
                    }
                }

                bool isInGameMenu = Manager.CurrentMenu is PausedMenu || Manager.CurrentMenu is InGameUI || Manager.CurrentMenu is EndGameUI_New;
                if (isInGameMenu)
                {
                    // The in-game count fades in and drops from 20 px above to its place as
                    // inGameLerp rises.
                    using (new UIUtility.GUIAlpha(inGameLerp))
                    using (var labelGroup = heightGroup.Offset(0, Mathf.SmoothStep(20, 0, inGameLerp)))
                    {
                        int fruit = InGameMenu.Game.GameFruit;
                        // Fruit still animating in the zoomer is left out of the count, which is
                        // clamped at zero.
                        for (int i = 0; i < InGameMenu.FruitZoomer.Fruits.Count; i++)
                        {
                            if (InGameMenu.FruitZoomer.Fruits[i].IsAnimating)
                                fruit--;
                        }
                        if (fruit < 0)
                            fruit = 0;
                        fruitCurrencyContent.text = fruit.ToString();
                        var textSize = FruitCurrencyStyle.CalcSize(fruitCurrencyContent);
                        using (var textGroup = labelGroup.WidthSlice(textSize.x + 5, true))
                        {
                            var res = WithAnimation(textGroup, anim, 0);
                            while (res.IsVisible)
                            {
                                FruitCurrencyStyle.Draw(textGroup, fruitCurrencyContent);
                                res.Dispose();
                            }
                        }
                    }
                }
            }
        }

        // Button in top-left corner
        if (buttonVisLerp > 0)
        {
            using (new UIUtility.GUIAlpha(buttonVisLerp))
            {
                // A fixed 64 px button 5 px from the top-left corner.
                Rect btnRect = new Rect(5, 5, 64, 64);
                // Draw two states rotated on top of each other
                float btnState = Easing.PowerInOut(0, 1, 3, btnRotation);
                // Draws the button frame with no texture; the two icons are drawn over it below.
                if (UIResources.DrawButton(btnRect, null, 0, true))
                {
                    // From the tap-to-break menu or any unlisted menu the button returns to the
                    // main menu; from the pause menu it resumes the game; during play it pauses.
                    if (Manager.CurrentMenu is TapToBreakMenu)
                    {
                        Manager.PopToMenu(MainMenu);
                    }
                    else if (Manager.CurrentMenu is PausedMenu)
                    {
                        Manager.PopToMenu(InGameMenu);
                    }
                    else if (InGameMenu.IsActive)
                    {
                        InGameMenu.Pause();
                    }
                    else
                    {
                        Manager.PopToMenu(MainMenu);
                    }
                }
                // The home icon turns from 0 to 90 degrees and fades out while the pause icon
                // turns from -90 to 0 and fades in. Example: btnState 0.5 draws both at half
                // alpha, at 45 and -45 degrees.
                if (btnState < 1f)
                {
                    using (new UIUtility.GUIRotate(btnRect.center, btnState * 90f))
                        using (new UIUtility.GUIAlpha(1 - btnState))
                            GUI.DrawTexture(btnRect, HomeIcon);
                }
                if (btnState > 0f)
                {
                    using (new UIUtility.GUIRotate(btnRect.center, (btnState - 1) * 90f))
                        using (new UIUtility.GUIAlpha(btnState))
                            GUI.DrawTexture(btnRect, PauseIcon);
                }
            }
        }

        base.DrawMenu();
    }
}
