/*
 * Runs the in-round HUD. Activating it on forward navigation starts a round. Each Update switches
 * the music to the gameplay track and moves to the end-game menu once the hero reports game over.
 * DrawMenu reads the hero's boost and HP every frame and draws a row of boost icons, the score,
 * the fruit zoomer, a heart grid and any tutorial UI, keeping a little smoothing state between
 * frames. IconLayout places the icons for both the boost row and the hearts, and removal resets
 * the game.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;

public class InGameUI : ContentMenu
{
    public GameManager Game;
    public MusicPlayer MusicPlayer;
    public InterstitialManager Interstitials;

    public Texture2D BoostCapacity;
    public Texture2D BoostCharging;
    public Texture2D BoostReady;
    public Material BoostProgressMaterial;
    public float BoostY;
    public float BoostHeight;
    public float BuffY;
    public float BuffSize;
    public float BuffSpacingFactor;
    public UIStyle ScoreFont;
    public UIStyle FruitFont;

    public float HealthY = 0.8f;
    public float HealthHeight = 80;
    public TapToBreakMenu TapToBreakUI;
    public EndGameUI_New EndGameUI;
    public Menu PausedUI;
    public FruitZoomer FruitZoomer;
    public WaterVisual Water;
    public float AdShowDelay;
    public bool DisableUI;
    public Texture2D HeartBackground;
    public Texture2D HeartForeground;
    public Material HeartProgressMaterial;

    /// <summary>
    /// Reports expired as soon as the menu is no longer active.
    /// </summary>
    public override bool Expired { get { return !IsActive; } }

    /// <summary>
    /// Displayed boost, eased toward the hero's real boost so a rise fills in over several frames;
    /// it is never left above the real value.
    /// </summary>
    float boostSmoothed;
    /// <summary>
    /// Whole boost count seen on the previous frame, used to detect when a new icon has filled.
    /// </summary>
    int previousBoost;
    /// <summary>
    /// Time.time at which the whole boost count last rose; drives the bubble on the newest filled
    /// icon.
    /// </summary>
    float boostGainTime;

    public void Awake()
    {
        base.Awake();

        if (BoostProgressMaterial != null)
        {
            // Both materials are copied so that setting _Progress per icon changes only this
            // menu's instances, not the shared material assets.
            BoostProgressMaterial = new Material(BoostProgressMaterial);
        }
        if (HeartProgressMaterial != null)
        {
            HeartProgressMaterial = new Material(HeartProgressMaterial);
        }
    }

    public override void Activate()
    {
        if (Manager.LastNavigationDirection == NavigationDirection.Forward)
        {
            // Only a forward arrival starts a new round; coming back from the pause menu resumes
            // the running one. The coroutine is started by name so Removed can stop it with the
            // same string.
            Game.BeginRound();
            StartCoroutine("StartShowingAd");

            // The boost display state is cleared so that a gain from the last round does not play
            // its pop or bubble again; returning from the pause menu keeps it.
            boostSmoothed = 0;
            previousBoost = 0;
            boostGainTime = 0;
        }
        // The water gradient is off while the HUD shows and is turned back on in Deactivate.
        Water.SetGradient(false);

        base.Activate();
    }

    public override void Deactivate()
    {
        Water.SetGradient(true);
        base.Deactivate();
    }

    public override void Removed()
    {
        // Leaving the menu stack ends the session: the game state is reset, the delay coroutine is
        // stopped and the music returns to the menu track.
        Game.Reset();
        StopCoroutine("StartShowingAd");
        MusicPlayer.CurrentTrack = global::MusicPlayer.Tracks.Menu;
        base.Removed();
    }

    void EndGame()
    {
        Game.EndRound();
        Manager.GotoMenu(EndGameUI);
    }

    IEnumerator StartShowingAd()
    {
        yield return new WaitForSeconds(AdShowDelay);
    }

    public void Update()
    {
        if (IsActive)
        {
            // Gameplay music is set only once 0.35 s have passed since the state change, and is
            // then set again on every frame.
            if (TimeSinceStateChange > 0.35f)
                MusicPlayer.CurrentTrack = global::MusicPlayer.Tracks.Gameplay;
            var hero = Game != null ? Game.Hero : null;
            // Game over is polled every frame; EndGame ends the round and navigates to the
            // end-game menu.
            if (hero != null && hero.IsGameOver)
            {
                EndGame();
            }
        }
    }

    public override void DrawMenu()
    {
        // DisableUI suppresses all HUD drawing, including the tutorial UI and the base menu
        // content.
        if (DisableUI)
            return;

        var hero = Game.Hero;

        if (hero != null)
        {
            // Draw boost.
            var boostSize = UnityHelper.SizeWithHeight(BoostCharging, BoostHeight);
            // Frame-rate-scaled lerp toward the real boost; at 60 fps each frame closes about a
            // sixth of the gap (10/60). A drop is applied at once by the next check, so only gains
            // animate.
            boostSmoothed = Mathf.Lerp(boostSmoothed, hero.Boost, Time.deltaTime * 10);

            if (hero.Boost < boostSmoothed)
                boostSmoothed = hero.Boost;

            var count = hero.BoostMax;
            var value = boostSmoothed;
            // index is the count of fully charged icons taken from the real boost, and progress is
            // the smoothed fraction above it; e.g. Boost 2.6 with boostSmoothed 2.3 gives index 2
            // and progress 0.3.
            var index = Mathf.Clamp(Mathf.FloorToInt(hero.Boost), 0, count);
            var progress = (boostSmoothed - index) % 1f;
            // hero.TimeSinceBoost in half-second units, with NaN counted as finished. The pop
            // lasts 1 + 0.1 per icon units, so 3 icons give 1.3 units, or 0.65 s.
            var timeSinceBoost = float.IsNaN(hero.TimeSinceBoost) ? 1 : hero.TimeSinceBoost / 0.5f;
            var isPopping = timeSinceBoost < 1 + 0.1f * count;

            // The gain time is stamped only when the whole count rises; a fall just records the
            // new count, so losing boost never triggers the bubble.
            if (previousBoost != index)
            {
                if (index > previousBoost)
                    boostGainTime = Time.time;

                previousBoost = index;
            }

            var timeSinceGained = Time.time - boostGainTime;
            // The boost row sits in the horizontal middle of the screen, from 28 % to 72 % of its
            // width.
            var area = ScreenExt.Bounds.MinMaxNormalised(0.28f, 0.0f, 0.72f, 1.0f);

            if (Game.IsTutorialActive)
            {
                // While the fruit tutorial UI is active, the row is shifted on x by an eased
                // offset running between 0 and -150.
                var anim = Game.GetTutorialUIActivation<FruitTutorial>(0.4f, 0.4f);
                if (anim > 0)
                {
                    area = area.Offset(Easing.PowerInOut(0, -150, 3, anim), 0);
                }
            }

            // A limit of 100 icons per row keeps every boost icon on a single row.
            var layout = new IconLayout(area, count, 100, BoostY, BoostHeight);

            // The body runs only while the animated scope is visible, and it disposes the scope at
            // its end.
            var a = WithAnimation(layout.Area, ContentAnimation);
            while (a.IsVisible)
            {
                // During a pop an extra icon at index -1 is drawn. GetRect clamps its column to 0,
                // so it sits on the first slot, and since -1 is below any index it uses the ready
                // texture.
                for (var i = isPopping ? -1 : 0; i < count; i++)
                {
                    var rect = layout.GetRect(i, 0);

                    if (isPopping)
                    {
                        // Every icon but the last is blended between its own slot and the next
                        // slot by an amount eased from timeSinceBoost.
                        if (i < count - 1)
                        {
                            var amount = Easing.PowerIn(1, 0, 2, Mathf.Clamp01(timeSinceBoost));
                            var next = layout.GetRect(i, 1);
                            rect = RectEx.Lerp(rect, next, amount);
                        }
                        if (i == -1)
                        {
                            var t = Easing.PowerOut(1, 0, 2, Mathf.Clamp01(timeSinceBoost / 0.7f));
                            rect = RectEx.ScaleAroundAnchor(rect, Vector2.one * Easing.BackEase(0, 1, 0.5f, t), new Vector2(0.5f, 0.5f));
                        }
                        if (i == count - 1)
                        {
                            // The last slot grows only after timeSinceBoost passes 0.3: t is 0 at
                            // 0.3, 0.5 at 0.65 and 1 at 1.
                            var t = Mathf.Clamp01(1 - (1 - timeSinceBoost) / 0.7f);
                            rect = RectEx.ScaleAroundAnchor(rect, Vector2.one * Easing.PowerOut(0, 1, 1, t), new Vector2(0.5f, 0.5f));
                        }
                    }

                    // The most recently filled icon bubbles, timed from the last rise of the whole
                    // count.
                    if (i == index - 1)
                    {
                        rect = RectEx.ScaleAroundAnchor(rect, Easing.Bubble(timeSinceGained, 50, 4e-5f, 0.2f));
                    }

                    // Slots below index are full, the slot at index shows its partial charge
                    // through the progress material, and the rest are empty. When index equals
                    // count every slot is full, because the loop stops at count - 1.
                    if (i < index)
                    {
                        GUI.DrawTexture(rect, BoostReady);
                    }
                    else if (i <= index)
                    {
                        GUI.DrawTexture(rect, BoostCapacity);
                        BoostProgressMaterial.SetFloat("_Progress", progress);
                        Graphics.DrawTexture(rect, BoostCharging, BoostProgressMaterial);
                    }
                    else
                    {
                        GUI.DrawTexture(rect, BoostCapacity);
                    }
                }
                a.Dispose();
            }
        }


        var scoreRect = new Rect(5, 5, 64, 64);
        var scoreAnim = WithAnimation(scoreRect, ContentAnimation, 0.1f);
        while (scoreAnim.IsVisible)
        {
            if (ScoreFont != null && !Game.IsTutorialActive)
            {
                // The score is rounded to a whole number with an m suffix, e.g. 123.6 shows as
                // 124m. It is placed right of a 64-unit square at the top-left, centred vertically
                // on it, and is hidden during tutorials.
                var scoreText = new GUIContent(string.Empty + Mathf.RoundToInt(Game.Score) + "m");
                var scoreSize = ScoreFont.Style.CalcSize(scoreText);
                var scoreLabelRect = new Rect(scoreRect.xMax, scoreRect.center.y - scoreSize.y / 2, scoreSize.x, scoreSize.y);
                GUI.Label(scoreLabelRect, scoreText, ScoreFont.Style);
            }
            scoreAnim.Dispose();
        }

        FruitZoomer.Draw(ScreenExt.Bounds.Anchor(new Vector2(40, 40), UIScale.None, new Vector2(1, 0)));

        if (!Game.IsTutorialActive && hero != null)
        {
            var maxHP = hero.HPMax;
            var hp = Mathf.Clamp(Mathf.CeilToInt(hero.HP * 4), 1, maxHP * 4);
            var rows = maxHP % 6 == 0 ? maxHP / 6 : maxHP / 6 + 1;
            var cols = Mathf.Min(maxHP, 6);
            // Hearts use up to 6 per row across 10 %–90 % of the width; e.g. HPMax 8 gives 2 rows
            // with 6 icons per row.
            var layout = new IconLayout(ScreenExt.Bounds.MinMaxNormalised(0.1f, 0, 0.9f, 1), maxHP, 6, HealthY, HealthHeight);

            // The heart visibility multiplies the menu's own activation by the inverse of the
            // state-clear tutorial's UI activation, and is forced to 0 while that tutorial runs.
            var amount = GetActivationLerp(0.5f, 0);

            if (!(Game.CurrentlyRunningTutorial is StateClearTutorial))
            {
                amount *= 1.0f - Game.GetTutorialUIActivation<StateClearTutorial>(0.5f, 0);
            }
            else
            {
                amount = 0; // Explicitly disable hearts if StateClearTutorial is active.
            }

            if (amount < 1)
            {
                // Below full visibility, the heart area is offset vertically by a normalised
                // amount eased between 1.5 and 0.
                layout.Area = layout.Area.OffsetN(0, Easing.PowerInOut(1.5f, 0, 2, amount));
            }

            var pulse = 0f;
            // Hearts pulse at low health (HP at most 1 and below max) or while TimeSinceObstacle
            // is under 1, repeating each second.
            if ((hero.HP <= 1 && hero.HP < hero.HPMax) || hero.TimeSinceObstacle < 1)
            {
                pulse = hero.TimeSinceObstacle % 1;
            }

            var a = WithAnimation(layout.Area, ContentAnimation, 0.15f);
            while (a.IsVisible)
            {
                for (var i = 0; i < maxHP; i++)
                {
                    var rect = layout.GetRect(i, 0);
                    // Fill of this heart from 0 to 1; with HP 2.3, hearts 0 and 1 are full, heart
                    // 2 is 0.3 and heart 3 is empty.
                    var hearthp = Mathf.Clamp01(hero.HP - i);

                    // Only the heart that contains the current HP value bubbles.
                    if (hero.HP >= i && hero.HP < i + 1 && pulse > 0 && IsActive)
                    {
                        rect = RectEx.ScaleAroundAnchor(rect, Easing.Bubble(pulse, 50, 4e-5f, 0.2f));
                    }

                    var hpRegen = hero.Features.HPRegen;

                    // Each heart is drawn in quarters. A quarter inside the hpRegen window before
                    // the next quarter eases in with an overshoot. With hearthp 0.3 and hpRegen 1,
                    // hpScaled 1.2 exceeds 2 - 1, so the index becomes 1 plus BackEase at 0.2.
                    // When hpRegen is 0 or less the check is never true, so the division never
                    // runs.
                    float hpScaled = hearthp * 4;
                    float hpFloor = Mathf.Floor(hpScaled);
                    float ceilingValue = hpFloor + 1;
                    var animSequenceIndex = hpFloor;
                    if (hpScaled > ceilingValue - hpRegen) // If it's within regeneration window.
                    {
                        animSequenceIndex += Easing.BackEase(0f, 1f, 0.5f, 1.0f - (ceilingValue - hpScaled) / hpRegen);
                    }
                    // A complete heart is moved past 4 (e.g. to 5), which skips the background and
                    // passes a _Progress above 1 to the foreground.
                    if (animSequenceIndex >= 4)
                    {
                        animSequenceIndex++;
                    }

                    if (animSequenceIndex < 4)
                    {
                        GUI.DrawTexture(rect, HeartBackground);
                    }
                    if (animSequenceIndex > 0)
                    {
                        HeartProgressMaterial.SetFloat("_Progress", animSequenceIndex / 4f);
                        Graphics.DrawTexture(rect, HeartForeground, HeartProgressMaterial);
                    }
                }
                a.Dispose();
            }
        }

        // The previous tutorial's UI keeps drawing while its activation is above 0, and the
        // current tutorial's UI is drawn over it.
        if (Game.PreviousRunningTutorial != null && Game.PreviousRunningTutorial.GetUIActivation(1f, 0f) > 0f)
            Game.PreviousRunningTutorial.DrawUI();

        if (Game.CurrentlyRunningTutorial != null)
            Game.CurrentlyRunningTutorial.DrawUI();

        if (Game.IsTutorialActive)
        {
            var jumpAnim = Game.GetTutorialUIActivation<JumpingTutorial>(0.3f, 0.4f);
            var dashAnim = Game.GetTutorialUIActivation<DashingTutorial>(0.3f, 0.4f);

            // Jump and dash prompts appear in the lower-left and lower-right areas while their
            // tutorials' UI is active.
            if (jumpAnim > 0)
            {
                Rect buttonRect = ScreenExt.Bounds.MinMaxNormalised(0.1f, 0.65f, 0.4f, 0.95f).Anchor(new Vector2(1, 1), UIScale.Uniform); // Make button square.
                DrawPulsingButton(buttonRect, jumpAnim, "Jump");
            }
            if (dashAnim > 0)
            {
                Rect buttonRect2 = ScreenExt.Bounds.MinMaxNormalised(0.6f, 0.65f, 0.9f, 0.95f).Anchor(new Vector2(1, 1), UIScale.Uniform); // Make button square.
                DrawPulsingButton(buttonRect2, dashAnim, "Dash");
            }
        }

        base.DrawMenu();
    }

    void DrawPulsingButton(Rect rect, float activation, string content)
    {
        // The wobble restarts every 2 s. Because 0.0002^time is 1 at 0, about 0.014 at 0.5 and
        // 0.0002 at 1, the ±10 % sine only shows at the start of each cycle, on top of the eased
        // activation zoom.
        var time = Time.time % 2;
        var zoom = Easing.PowerOut(0, 1, 3, activation) * (1 + Mathf.Pow(0.0002f, time)*Mathf.Sin(time*20)*0.1f);
        if (zoom > 0f)
        {
            using (var ra = new UIUtility.GUIScale(rect.center, zoom))
                UIResources.WindowFrame.Draw(rect, content);
        }
    }

    public void Game_OnFruit(Animal animal, Fruit fruit)
    {
        FruitZoomer.BeginSling(fruit);
    }

    public void Pause()
    {
        Manager.GotoMenu(PausedUI);
    }

    public override bool OverrideBack()
    {
        // Back is consumed (true) only when a pause menu is assigned.
        if (PausedUI != null)
        {
            Manager.GotoMenu(PausedUI);
            return true;
        }

        return false;
    }


    // Ad stuff.
    public void ShowGameOrAd()
    {
        var showAd = false;

        // If an interstitial was shown, navigation goes to TapToBreakUI; otherwise it goes
        // straight to this HUD, whose forward Activate starts the round.
        showAd |= Interstitials != null && Interstitials.TryShowAd();

        if (showAd)
        {
            Manager.GotoMenu(TapToBreakUI);
        }
        else
        {
            Manager.GotoMenu(this);
        }
    }
}

/// <summary>
/// Lays out count icons in rows of at most maxItemsPerRow. The constructor sizes an area vertically
/// centred at yPosition with maxheight per row and the grid's aspect, and GetRect maps an index to
/// its cell.
/// </summary>
public struct IconLayout
{
    int rowCount;
    int itemsPerRow;
    public Rect Area;

    public IconLayout(Rect space, int count, int maxItemsPerRow, float yPosition, float maxheight)
    {
        // The row count is count divided by the row limit, rounded up: 8 icons with a limit of 6
        // give 2 rows. A count of 0 gives 0 items per row, and GetRect would then divide by zero.
        rowCount = count % maxItemsPerRow == 0 ? count / maxItemsPerRow : count / maxItemsPerRow + 1;
        itemsPerRow = Mathf.Min(count, maxItemsPerRow);

        Area = new UIUtility.Group(space)
            .VCenter(maxheight * rowCount, yPosition)
            .Anchor(new Vector2(itemsPerRow, rowCount), new Vector2(0.5f, 0.5f), UIScale.Uniform);
    }

    public Rect GetRect(int index, int rowOffset = 0)
    {
        // C# division and remainder truncate toward zero, so index -1 gives column -1 and row 0.
        // The clamp to 0..itemsPerRow then puts it on column 0, and rowOffset shifts the column
        // within the same row.
        var col = index % itemsPerRow;
        var row = index / itemsPerRow;

        col = Mathf.Clamp(col + rowOffset, 0, itemsPerRow);

        return new UIUtility.Group(Area)
            .Grid(itemsPerRow, rowCount)
            .Cell(col, row);
    }
}
