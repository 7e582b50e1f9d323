/// <summary>
/// Marks a menu as a dialog: MenuManager drops dialogs above the current menu when another menu is
/// opened, and treats the menu beneath one as still showing.
/// </summary>
public interface IDialog
{
}
