/*
 * Options screen made of three cards in a horizontal scroller, for credits, music and a sponsor,
 * above a row of five toggle buttons. Update steps the scroller on a timer while the menu is
 * active, and DrawMenu resets that timer whenever the scroller reports an event, so the cards
 * rotate on their own only after the user stops touching them. The buttons switch quality,
 * vibration, music and sound, and one restarts the tutorial by going back to the main menu and
 * starting a game.
 */
using System;
using UnityEngine;

/// <summary>
/// Text, icon and link badges shown on one credits-style card.
/// </summary>
[Serializable]
public class WindowContents
{
    public Texture2D TitleIcon;
    public string TitleText;
    public string TaglineText;
    public WebLink[] Badges;
}
public class OptionsMenu : ContentMenu
{
    private const bool ShowDebugButtons = false;
    /// <summary>
    /// Number of cards drawn in the scroller; the switch in DrawMenu has one case for each index
    /// below it.
    /// </summary>
    private const int CreditCards = 3;
    public WindowContents CreditsContent;
    public WindowContents MusicContent;
    public Texture2D ScreenAustraliaLogo;
    public UIStyle TitleFont;
    public UIStyle TaglineFont;
    public MusicPlayer MusicPlayer;
    public SoundPlayer SoundPlayer;
    public Texture2D QualityHighIcon;
    public Texture2D QualityLowIcon;
    public Texture2D VibrationOnIcon;
    public Texture2D VibrationOffIcon;
    public Texture2D MusicOnIcon;
    public Texture2D MusicOffIcon;
    public Texture2D SoundOnIcon;
    public Texture2D SoundOffIcon;
    public Texture2D TutorialIcon;
    public QualityManager QualityManager;
    public UnlocksManager UnlocksManager;
    /// <summary>
    /// Seconds left before the next automatic scroll step; Activate and scroller events set it to
    /// AutoScrollWaitTime, and each step sets it to AutoScrollPeriod.
    /// </summary>
    public float AutoScrollTimer;
    public float AutoScrollWaitTime;
    public float AutoScrollPeriod;
    /// <summary>
    /// Created lazily on the first DrawMenu, because its separation depends on the card width
    /// measured there.
    /// </summary>
    private UIScrollable scroller;
    public Texture2D QualityIcon
    {
        get
        {
            if (!QualityManager.HighQuality)
            {
                return QualityLowIcon;
            }
            return QualityHighIcon;
        }
    }
    public Texture2D VibrationIcon
    {
        get
        {
            // Shows the off icon when no VibrationManager instance exists.
            return VibrationManager.Instance != null && !VibrationManager.Instance.IsMuted ? VibrationOnIcon : VibrationOffIcon;
        }
    }
    public Texture2D MusicIcon
    {
        get
        {
            if (!MusicPlayer.IsMuted)
            {
                return MusicOnIcon;
            }
            return MusicOffIcon;
        }
    }
    public Texture2D SoundIcon
    {
        get
        {
            if (!SoundPlayer.IsMuted)
            {
                return SoundOnIcon;
            }
            return SoundOffIcon;
        }
    }
    public override Vector2 Origin
    {
        get
        {
            // Places the origin at 10% of the screen width and at the full screen height.
            return Vector2.Scale(new Vector2(0.1f, 1f), ScreenExt.Size);
        }
    }
    protected void Update()
    {
        if (IsActive)
        {
            // Counts down only while the menu is current, so an inactive menu keeps its remaining
            // time.
            AutoScrollTimer -= Time.deltaTime;
            if (AutoScrollTimer <= 0)
            {
                AutoScrollTimer = AutoScrollPeriod;
                if (scroller != null)
                {
                    // Rounds the scroll position because it may be between two cards while easing.
                    int origN = Mathf.RoundToInt(scroller.ScrollN);
                    // cycle between first 3 items
                    if (origN < 2)
                        scroller.TargetScrollN = origN + 1;
                    else
                        scroller.TargetScrollN = 0;
                }
            }
        }
    }
    public override void Activate()
    {
        // Restarts the wait on each activation so the first automatic step comes after
        // AutoScrollWaitTime and not AutoScrollPeriod.
        AutoScrollTimer = AutoScrollWaitTime;
        base.Activate();
    }
    public override void DrawMenu()
    {
        base.DrawMenu();
        Rect credits;
        Rect fullBounds;
        GetWindowRect(out fullBounds, out credits);
        // Cards are spaced 1.2 card widths apart, leaving a gap of 0.2 widths between them.
        float separation = credits.width * 1.2f;
        if (scroller == null)
        {
            scroller = new UIScrollable { Separation = separation };
        }
        // Any event the scroller reports restarts the wait, holding back automatic scrolling.
        if (scroller.NotifyEvent(credits, 2f, IsActive))
        {
            AutoScrollTimer = AutoScrollWaitTime;
        }
        for (int i = 0; i < CreditCards; i++)
        {
            // Each card is shifted by its distance from the scroll position. Example: ScrollN 1.5
            // and separation 600 put card 0 at -900, card 1 at -300 and card 2 at +300.
            using (var group = new UIUtility.Group(credits.Offset((i - scroller.ScrollN) * separation, 0)))
            {
                // Cards wholly off screen are skipped, along with their frame and contents.
                if (!ScreenExt.Bounds.Overlaps(group))
                    continue;
                var res = WithAnimation(group, ContentAnimation, 0);
                // The frame is drawn under the card animation, which is popped again before the
                // contents, since each content method applies ContentAnimation itself.
                while (res.IsVisible)
                {
                    UIResources.WindowFrame.Draw(group);
                    res.Dispose();
                }
                // add padding inside frame
                using (var inset = group.Inset(10))
                    switch (i)
                    {
                        case 0:
                            DrawWindowContents(inset, CreditsContent);
                            break;
                        case 1:
                            DrawWindowContents(inset, MusicContent);
                            break;
                        case 2:
                            DrawScreenAustraliaWindow(inset);
                            break;
                    }
            }
        }
        using (new UIUtility.Group(fullBounds))
        {
            // draw menu buttons
            if (DrawButton(UIResources.GetButtonRect(fullBounds, 0, 5), 0.4f, QualityIcon, "quality", ButtonAnimation))
            {
                QualityManager.HighQuality = !QualityManager.HighQuality;
            }
            if (DrawButton(UIResources.GetButtonRect(fullBounds, 1, 5), 0.15f, VibrationIcon, "vibration", ButtonAnimation))
            {
                VibrationManager.Instance.IsMuted = !VibrationManager.Instance.IsMuted;
            }
            if (DrawButton(UIResources.GetButtonRect(fullBounds, 2, 5), 0, MusicIcon, "music", ButtonAnimation))
            {
                MusicPlayer.ChangeMuted(!MusicPlayer.IsMuted);
            }
            if (DrawButton(UIResources.GetButtonRect(fullBounds, 3, 5), 0.15f, SoundIcon, "sound", ButtonAnimation))
            {
                SoundPlayer.ChangeMuted(!SoundPlayer.IsMuted);
            }
            if (DrawButton(UIResources.GetButtonRect(fullBounds, 4, 5), 0.4f, TutorialIcon, "tutorial", ButtonAnimation, 10f))
            {
                // The tutorial state is set before the game starts, so the new game runs it.
                UnlocksManager.TutorialState = UnlocksManager.TutorialStates.OneRound;
                // Pops back to the main menu and starts the game from the instance that PopToMenu
                // returns.
                MainMenu mainMenu = Manager.PopToMenu<MainMenu>();
                mainMenu.StartGame();
            }
        }
    }
    private void DrawWindowContents(Rect rect, WindowContents content)
    {
        using (var group = new UIUtility.Group(rect))
        {
            Vector2 titleSize, taglineSize;
            // The title, tagline and icon fill the top half; the badges fill what the group has
            // left.
            using (var group2 = group.HeightSlice(0.5f))
            {
                // draw title of credits
                titleSize = TitleFont.CalcSize(content.TitleText);
                taglineSize = TaglineFont.CalcSize(content.TaglineText);
                // The text block is as wide as the wider line and as tall as both lines together.
                Vector2 textSize = new Vector2(Math.Max(titleSize.x, taglineSize.x), titleSize.y + taglineSize.y);
                // Finds the icon size by fitting the icon texture into the space a cloned group
                // has after the text width is sliced off, leaving the real group unchanged; with
                // no icon the size is zero.
                Vector2 iconSize = content.TitleIcon != null ? group2.Clone()
                                                                     .WidthSlice(textSize.x)
                                                                     .Anchor(content.TitleIcon.Size())
                                                                     .Bounds.Size() : Vector2.zero;
                // The group is anchored to the combined text and icon size, so both lay out as one
                // block.
                using (var group3 = group2.Anchor(new Vector2(textSize.x + iconSize.x, titleSize.y + taglineSize.y)))
                {
                    var res = WithAnimation(group3, ContentAnimation, 0);
                    while (res.IsVisible)
                    {
                        using (var titleGroup = group3.WidthSlice(textSize.x, true))
                        {
                            // Heights are passed as fractions of the text block, e.g. a 40 px
                            // title and a 20 px tagline give 40/60 and 20/60.
                            using (var g = titleGroup.HeightSlice(titleSize.y / textSize.y))
                                TitleFont.Draw(g, content.TitleText);
                            using (var g = titleGroup.HeightSlice(taglineSize.y / textSize.y))
                                TaglineFont.Draw(g, content.TaglineText);
                        }
                        // draw title icon
                        if (content.TitleIcon != null)
                        {
                            using (var g = group3.Clone().Anchor(content.TitleIcon.Size()))
                                GUI.DrawTexture(g, content.TitleIcon);
                        }
                        res.Dispose();
                    }
                }
            }
            WebLink[] badges = content.Badges;
            // Center content in the bottom portion of window
            using (var group2 = group.Clone())
                using (var grid = group2.Grid(badges.Length, 1))
                {
                    // draw clickable badges
                    for (int j = 0; j < badges.Length; j++)
                    {
                        WebLink link = badges[j];
                        var labelStyle = UIResources.LabelFont;
                        using (var cell = grid.Cell().Inset(5))
                        {
                            // Each badge starts 0.05 s after the one before it, which staggers
                            // their entry.
                            var res = WithAnimation(cell, ContentAnimation, 0.05f * j);
                            while (res.IsVisible)
                            {
                                // draw link name
                                using (var g = cell.HeightSlice(labelStyle.LineHeight, true))
                                    labelStyle.Draw(g, link.Name);
                                // draw button
                                using (var g = cell.Clone().Anchor(link.GetDesiredSize(), new Vector2(0.5f, 1)))
                                    if (DrawControl(g, null, badges[j], 0.05f * j, IsActive))
                                    {
                                        Application.OpenURL(badges[j].Url);
                                    }
                                res.Dispose();
                            }
                        }
                    }
                }
        }
    }
    private void DrawScreenAustraliaWindow(Rect rect)
    {
        // Uses the tagline style for the label above the logo.
        var titleFont = TaglineFont;
        string label = "Sponsored by";

        using (var group = new UIUtility.Group(rect))
        {
            var res = WithAnimation(group, ContentAnimation, 0);
            while (res.IsVisible)
            {
                // Draw labels
                Vector2 labelSize = titleFont.CalcSize(label);
                using (var g = group.HeightSlice(labelSize.y))
                    titleFont.Draw(g, label);

                // The logo is anchored with a fixed 1024 by 512 size, not the texture's own size.
                Vector2 logoSize = new Vector2(1024, 512);
                using (var g1 = group.Clone())
                    using (var g2 = g1.Anchor(logoSize))
                        GUI.DrawTexture(g2, ScreenAustraliaLogo);
                res.Dispose();
            }
        }
    }
}
