/*
 * Pause dialog that stops game time and music while it is active, dims the screen, and offers
 * going to the menu or resuming.
 */
using UnityEngine;

public class PausedMenu : ContentMenu, IDialog
{
    public Texture2D MenuButton;
    public Texture2D ResumeButton;
    public Texture2D DimBackground;
    public GUIContent LabelContent;
    public UIStyle LabelFont;
    public MusicPlayer MusicPlayer;
    
    public override void Activate()
    {
        // AnimationTime uses real time, so this menu still animates while timeScale is 0.
        Time.timeScale = 0;
        MusicPlayer.IsPaused = true;
        base.Activate();
    }

    public override void Deactivate()
    {
        // Deactivate resets time and music whichever way the dialog is left.
        Time.timeScale = 1;
        MusicPlayer.IsPaused = false;
        base.Deactivate();
    }
    public override void DrawMenu()
    {
        if (DimBackground != null)
        {
            // The dim reaches half opacity over 0.4 s, e.g. 0.2 s in gives 0.25, and fades back
            // the same way on exit.
            using (new UIUtility.GUIAlpha(0.5f * Mathf.Clamp01(IsActive ? (AnimationTime / 0.4f) : (1 - AnimationTime / 0.4f))))
            using (new UIUtility.GUIColor(Color.black))
            {
                GUI.DrawTexture(ScreenExt.Bounds, DimBackground);
            }
        }

        // Draw title
        Rect windowRect, fullBounds;
        GetWindowRect(out windowRect, out fullBounds);

        using (var textGroup = new UIUtility.Group(fullBounds))
        {
            Vector2 textSize = LabelFont.CalcSize(LabelContent);
            using (var g = textGroup.Anchor(textSize))
            {
                var res = WithAnimation(g, ContentAnimation, 0);
                while (res.IsVisible)
                {
                    LabelFont.Draw(g, LabelContent);
                    res.Dispose();
                }
            }
        }

        // Draw buttons
        using (var group = new UIUtility.Group(windowRect))
        {
            if (DrawButton(UIResources.GetButtonRect(windowRect, 0, 2), 0.2f, MenuButton, "menu", ButtonAnimation))
            {
                // Pops two menus, the pause dialog and the menu beneath it; resume pops only the
                // dialog.
                Manager.PopMenu(2);
            }
            if (DrawButton(UIResources.GetButtonRect(windowRect, 1, 2), 0.4f, ResumeButton, "resume", ButtonAnimation))
            {
                Manager.PopMenu(1);
            }
        }
        base.DrawMenu();
    }
}
