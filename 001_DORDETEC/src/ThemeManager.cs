using UnityEngine;

/// <summary>
/// Applies ThemeConfig to the rest of the scene
/// Generaly thus should just kind of work, but if config was added after this, be sure to
/// nulify theme and restart the game
/// 
/// Also a config can be recalled by getting my name and serching through game objects
/// </summary>
public class ThemeManager : MonoBehaviour
{
	const string CurrentThemePrefName = "ThemeManager.CurrentTheme";

	public QualityManager QualityManager;

	public ThemeConfig CurrentTheme;
	public BackdropManager Backdrop;
	public WaterVisual Water;
	public Composer Composer;
	public Camera Camera;
	public Island[] IslandsToChange;
	public Material[] PropsMaterials;
	public Material BrambleMaterial;
	public Material SeaweedMaterial;
	public Material DustMaterial;
	public UIStyle WindowFrameStyle;
	public ThemeProp ThemeProp;


	public void Start()
	{
		SetTheme(null);
	}

	/// <summary>
	/// This falls back to the first child theme when nothing is saved or the saved name matches no
	/// theme. With no child themes it throws.
	/// </summary>
	public ThemeConfig RecallCurrentTheme()
	{
		string name = PlayerPrefs.GetString(CurrentThemePrefName, string.Empty);
		var themes = GetComponentsInChildren<ThemeConfig>();
		if (!string.IsNullOrEmpty(name))
		{
			foreach (var theme in themes)
			{
				if (theme.Name == name)
					return theme;
			}
		}

		return themes[0];
	}

	/// <summary>
	/// Set current config and change everything
	/// </summary>
	/// <param name="theme"></param>
	/// <param name="save"></param>
	public void SetTheme(ThemeConfig theme = null, bool save = true)
	{
		// A null theme means "restore the saved one". That restore does not save again, so startup
		// never overwrites the preference.
		if (theme == null)
		{
			theme = RecallCurrentTheme();
			save = false;
		}

		if (QualityManager == null)
			QualityManager = FindObjectOfType<QualityManager>();

		// disable weather if any
		if (CurrentTheme != null && CurrentTheme.WeatherParticles != null)
			CurrentTheme.WeatherParticles.SetActive(false);

		// The previous theme's weather is switched off before CurrentTheme is replaced. Otherwise
		// its particles would keep running.
		this.CurrentTheme = theme;

		if (this.CurrentTheme != null)
		{
			if (save)
			{
				PlayerPrefs.SetString(CurrentThemePrefName, this.CurrentTheme.Name);
				PlayerPrefs.Save();
			}

			if (Water != null)
				Water.SetTheme(CurrentTheme.Water);

			if (Backdrop != null)
				Backdrop.SetTheme(CurrentTheme.Backdrop);

			// This must run after CurrentTheme is assigned, because it reads CurrentTheme.
			UpdateVulnerableResources();

			if (Composer != null)
				Composer.Biomes = this.CurrentTheme.Biomes;

			if (this.PropsMaterials != null)
			{
				foreach (var mat in PropsMaterials)
					mat.mainTexture = CurrentTheme.Textures.Props;
			}

			if (this.BrambleMaterial != null)
				BrambleMaterial.mainTexture = CurrentTheme.Textures.Bramble;

			if (SeaweedMaterial != null)
				SeaweedMaterial.mainTexture = CurrentTheme.Textures.Seaweed;

			if (DustMaterial != null)
				DustMaterial.mainTexture = CurrentTheme.Textures.Dust;

			if (ThemeProp != null)
				ThemeProp.Change(theme.ChefCampPropPrefab);

			// IslandsToChange must not be null, and the theme needs at least one biome.
			foreach (var island in IslandsToChange)
			{
				island.Biome = theme.Biomes[0];
				island.NotifyChanged(Island.ChangedFlags.Biome);
			}

			if (WindowFrameStyle != null)
				WindowFrameStyle.Style.normal.background = CurrentTheme.Textures.WindowFrame;

			if (theme.WeatherParticles != null)
				theme.WeatherParticles.SetActive(true);
		}
	}

	/// <summary>
	/// Things that change during run will be updated here from QualityManager too
	/// </summary>
	public void UpdateVulnerableResources()
	{
		if (Camera != null)
		{
			if (QualityManager != null)
			{
				QualityManager.NotifyTheme(CurrentTheme);
			}
			else
			{
				Camera.backgroundColor = CurrentTheme.BackgroundColor;
				Shader.SetGlobalColor("_ClearColor", this.Camera.backgroundColor);
			}
		}
	}

	/// <summary>
	/// This is reapplied whenever focus returns, because the values can be lost while the app is in
	/// the background.
	/// </summary>
	public void OnApplicationFocus(bool focus)
	{
		if (focus)
			UpdateVulnerableResources();
	}
}
