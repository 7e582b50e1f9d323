/*
 * Reads the current Unity quality level as a tier (Low/High) plus an anti-aliasing state by
 * matching level names. It switches levels when HighQuality is set. Awake detects the starting
 * values and applies them. ChangeQuality resolves a tier/state pair to a level index by name, sets
 * it, and records the new values. Every change ends in UpdateQuality, which toggles the
 * high-quality objects and the theme background.
 */
using UnityEngine;
using System;

public class QualityManager : MonoBehaviour
{
	public ThemeConfig Theme;
    const string UnityPlayerQualityKey = "UnityGraphicsQuality";
    /// <summary>
    /// Level names are the tier followed by the state, for example "HighMSAAx4" or "LowNoAA",
    /// compared case-insensitively.
    /// </summary>
    const string QualityIdentifierFormat = "{0}{1}";
    public GameObject[] HighQualityEntities;

    public enum QualityTiers
    {
		Unknown,
		Low,
		High,
    }

    public enum QualityStates
    {
		Unknown,
		NoAA,
		MSAAx4,
    }

    public static readonly QualityTiers[] QualityTierOptions = { QualityTiers.Low, QualityTiers.High };
    public static readonly QualityStates[] QualityStateOptions = { QualityStates.NoAA, QualityStates.MSAAx4 };
    /// <summary>
    /// Indexed by the enum's integer value: Unknown 0 and Low 1 map to NoAA, and High 2 maps to
    /// MSAAx4.
    /// </summary>
    public static readonly QualityStates[] IdealQualityStateByTier = { QualityStates.NoAA, QualityStates.NoAA, QualityStates.MSAAx4 };

    QualityTiers qualityTier;
    QualityStates qualityState;
    bool changeQualityStatesAtRuntime;

    public bool HighQuality
    {
        // Any tier other than Low, including Unknown, counts as high quality.
        get { return qualityTier != QualityTiers.Low; } 
        set
        {
            var targetTier = value ? QualityTiers.High : QualityTiers.Low;
            if (qualityTier == targetTier)
                return;
            ChangeQuality(targetTier, IdealQualityStateByTier[(int)targetTier]);
        }
    }

    protected void Awake()
    {
        // On Android the AA state is never switched while running.
        changeQualityStatesAtRuntime = Application.platform != RuntimePlatform.Android;

        var qualityLevel = QualitySettings.GetQualityLevel();
        GetQualityValues(out qualityTier, out qualityState);
        Debug.Log("Quality detected as " + qualityTier + " with " + qualityState + " (" + qualityLevel + ").");

        UpdateQuality();
    }

    void ChangeQuality(QualityTiers targetTier, QualityStates targetState)
    {
        if (targetTier == qualityTier && targetState == qualityState)
            return;

        Debug.Log("Changing quality to " + targetTier + " with " + targetState + ".");
        QualityStates convertedState = targetState;
        // When runtime state changes are off, the current state is kept and only the tier
        // switches. The wanted level is written to PlayerPrefs instead.
        if (!changeQualityStatesAtRuntime && targetState != qualityState)
        {
            convertedState = qualityState;
            Debug.Log("Retargeting quality to " + targetTier + " with " + convertedState + " to avoid issues.");
        }

        var actualQualityLevel = GetQualityLevelByValues(targetTier, convertedState);
        var names = QualitySettings.names;
        // GetQualityLevelByValues returns -1 when no level name matches, which lands here in the
        // error branch.
        if (actualQualityLevel >= 0 && actualQualityLevel < names.Length)
        {
            Debug.Log("Converted to actual quality level " + names[actualQualityLevel] + " (" + actualQualityLevel + ").");
            QualitySettings.SetQualityLevel(actualQualityLevel);
        }
        else
        {
            Debug.LogError("Invalid quality value " + actualQualityLevel + ".");
        }

        if (convertedState != targetState)
        {
            var preferredQualityLevel = GetQualityLevelByValues(targetTier, targetState);
            PlayerPrefs.SetInt(UnityPlayerQualityKey, preferredQualityLevel);
            Debug.Log("Setting reboot quality preference to " + targetTier + " with " + targetState + " (" + preferredQualityLevel + ").");
        }

        qualityTier = targetTier;
        // Stores the state actually applied, not the requested one.
        qualityState = convertedState;
        UpdateQuality();
    }

	void UpdateQuality() {
		foreach (var entity in HighQualityEntities)
			entity.SetActive(HighQuality);
		UpdateThemeQuality();
	}
	
	void UpdateThemeQuality () {
		if (Theme != null) {
			var background = Theme.BackgroundColor;
			// Low quality lightens the background by adding 0.1, 0.1, 0.06 to the RGB channels.
			if (!HighQuality)
				background += new Color(1, 1, 0.6f) * 0.1f;
			
			Camera.main.backgroundColor = background;
			
			// The same color is published to shaders as a global.
			Shader.SetGlobalColor("_ClearColor", background);
		}
	}

    static int GetQualityLevelByValues(QualityTiers tier, QualityStates state)
    {
        var name = String.Format(QualityIdentifierFormat, tier, state);
        return GetQualityLevelByName(name);
    }

    static int GetQualityLevelByName(string name)
    {
        var names = QualitySettings.names;
        for (var i = 0; i < names.Length; ++i)
        {
            if (String.Equals(name, names[i], StringComparison.OrdinalIgnoreCase))
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Reports Unknown for both values when no name matches. It returns true on both paths.
    /// </summary>
    static bool GetQualityValues(out QualityTiers tier, out QualityStates state)
    {
        var qualityIndex = QualitySettings.GetQualityLevel();
        var names = QualitySettings.names;
        if (qualityIndex >= 0 && qualityIndex < names.Length)
        {
            var qualityString = names[qualityIndex];
            for (var t = 0; t < QualityTierOptions.Length; t++)
            {
                var tierOption = QualityTierOptions[t];
                for (var s = 0; s < QualityStateOptions.Length; s++)
                {
                    var stateOption = QualityStateOptions[s];
                    var format = String.Format(QualityIdentifierFormat, tierOption, stateOption);
                    if (String.Equals(format, qualityString, StringComparison.OrdinalIgnoreCase))
                    {
                        tier = tierOption;
                        state = stateOption;
                        return true;
                    }
                }
            }
        }

        tier = QualityTiers.Unknown;
        state = QualityStates.Unknown;
        return true;
    }
	
	/// <summary>
	/// Reapplies the low-quality background tweak to a newly supplied theme.
	/// </summary>
	public void NotifyTheme(ThemeConfig theme) {
		Theme = theme;
		UpdateThemeQuality();
	}
}
