/*
 * Unlocks a theme config, storing its flag under a themes-specific PlayerPrefs key.
 */
using UnityEngine;

public class UnlockTheme : Unlock
{
	public ThemeConfig Theme;

	protected override string GetBaseKey()
	{
		return "Unlocks.Themes." + Identifier;
	}
}
