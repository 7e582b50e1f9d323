/*
 * A confirmation dialog. Show clones a template instance, parents the clone under the menu
 * manager, subscribes the caller's callback and pushes the clone as the current menu. DrawMenu
 * lays out an optional description label beside one or two buttons in the bottom button strip.
 * Pressing a button pops one menu and then reports true or false through OnResult. Update destroys
 * the clone once the manager is gone or reports it removed.
 */
using UnityEngine;
using DORDETEC;

public class ConfirmationButtons : ContentMenu, IDialog
{
    public GUIContent ConfirmContent;
    public GUIContent CancelContent;
    public UIStyle DescriptionText;
    public GUIContent Description;

    public System.Action<bool> OnResult;

    // Helpers

    public ConfirmationButtons Show(MenuManager menus, System.Action<bool> onResult, string desc = null)
    {
        // Show is called on a template, and only the clone receives the callback and description,
        // so the template itself stays unchanged.
        ConfirmationButtons panel = Instantiate(this);
        panel.transform.parent = menus.transform;
        panel.gameObject.SetActive(true);

        panel.OnResult += onResult;

        // A null desc keeps whatever description text the template already has.
        if (desc != null)
            panel.Description.text = desc;

        menus.GotoMenu(panel);
        return panel;
    }

    // Unity Events

    protected void Update()
    {
        // Delete if it's removed
        if (Manager == null || Manager.GetMenuState(this) == MenuStates.Removed)
        {
            Destroy(this.gameObject);
        }
    }

    public override void DrawMenu()
    {
        Rect btnArea, windowRect;
        GetWindowRect(out btnArea, out windowRect);

        using (var group = new UIUtility.Group(btnArea))
        {
            var descSize = DescriptionText != null ? DescriptionText.CalcSize(Description) : Vector2.zero;

            // Cancel is drawn only when its content has text or an image; otherwise the confirm
            // button takes the only slot of one.
            bool showCancel = !string.IsNullOrEmpty(CancelContent.text) || CancelContent.image != null;
            var buttonSize = UIResources.GetButtonRect(btnArea, 0, 2).Size();

            // The anchored width is the label width plus one button width per visible button, so a
            // 100-wide label with 150-wide buttons and cancel shown gives 400.
            using (var bottomGroup = group.Anchor(new Vector2(descSize.x + buttonSize.x * (showCancel ? 2 : 1), group.height)))
            {
                // Draw Label
                if (DescriptionText != null)
                    using (var lblGroup = bottomGroup.WidthSlice(descSize.x, false).Anchor(descSize))
                    {
                        using(var anim = WithAnimation(lblGroup, ButtonAnimation))
                            if(anim.IsVisible)
                            {
                                DescriptionText.Draw(lblGroup, Description);
                            }
                    }

                // Draw Buttons
                using (var buttons = bottomGroup.Clone())
                {
                    // Confirm
                    if (DrawButton(UIResources.GetButtonRect(buttons, 0, showCancel ? 2 : 1), 0.2f, ConfirmContent.image as Texture2D,
                                   ConfirmContent.text, ButtonAnimation))
                        NotifyConfirm();

                    // Cancel
                    if (showCancel)
                        if (DrawButton(UIResources.GetButtonRect(buttons, 1, 2), 0.4f, CancelContent.image as Texture2D,
                                       CancelContent.text, ButtonAnimation))
                            NotifyCancel();
                }
            }
        }

        base.DrawMenu();
    }

    public virtual void NotifyConfirm()
    {
        // PopMenu(1) is called before OnResult, so the dialog's pop is requested before the
        // callback runs.
        Manager.PopMenu(1);

        if (OnResult != null)
            OnResult(true);
    }

    public virtual void NotifyCancel()
    {
        Manager.PopMenu(1);

        if (OnResult != null)
            OnResult(false);
    }
}
