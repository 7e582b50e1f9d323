/*
 * Shows every theme as a grid of rotating 3D island previews drawn with immediate-mode mesh
 * rendering, plus a label with the current theme's name. Clicking a tile queues a theme change.
 * themeChangeLerp then climbs from a tiny positive value while a full-screen flash fades in over
 * the lead-in. The theme is applied as the lead-in is crossed, and the flash fades out over the
 * lead-out. Locked themes are only previewed while an unlock is attempted; a successful unlock
 * queues them as final. Activation and removal restore the previous theme when a change is under
 * way, with a backward flash on activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORDETEC;
using UIUtility;
using UnityEngine;
using Rect = UnityEngine.Rect;

public class UnlockThemesMenu : ContentMenu
{
	/// <summary>
	/// Angles are in degrees. Locked tiles sit at 45, the current theme at 0, and other unlocked
	/// tiles spin 60 per second with a 30-degree phase per index.
	/// </summary>
	const float NotSoldAngleOffset = 45;
	const float SelectedAngleOffsetByTime = 60;
	const float SelectedAngleOffsetByIndex = 30;

	public ThemeManager ThemeManager;
	public UnlocksManager UnlocksManager;

	public UIStyle ThemeLabelStyle;
	public UIStyle ThemeSelectedStyle;
	public Image PadlockImage;
	public Material BlackMaterial;

	public Texture2D ThemeChangeFlashTexture;
	public float ThemeChangeFlashLeadin = 0.2f;
	public float ThemeChangeFlashLeadout = 0.3f;

	/// <summary>
	/// Length of the forward flash in seconds of themeChangeLerp: 0.5 with the default lead-in and
	/// lead-out.
	/// </summary>
	public float ChangeLerpForward { get { return ThemeChangeFlashLeadin + ThemeChangeFlashLeadout; } }
	public float ChangeLerpBackward { get { return 1; } }

	public override Vector2 Origin { get { return Vector2.Scale(new Vector2(0.5f, 0.5f), ScreenExt.Size); } }

	[NonSerialized]
	Dictionary<BiomeConfig, Mesh> biomeMeshes = new Dictionary<BiomeConfig, Mesh>();

	ThemeConfig nextTheme;
	ThemeConfig previewTheme = null;
	/// <summary>
	/// Zero means idle. A positive value counts forward through the change flash, and a negative
	/// value counts back up to zero after a restore.
	/// </summary>
	float themeChangeLerp = 0f;

	public void Update()
	{
		if (themeChangeLerp < 0)
		{
			themeChangeLerp = Mathf.MoveTowards(themeChangeLerp, 0, Time.deltaTime);
		}
		else if (themeChangeLerp > 0)
		{
			var previous = themeChangeLerp;
			themeChangeLerp = Mathf.MoveTowards(themeChangeLerp, ChangeLerpForward, Time.deltaTime);
			// The theme is applied once, on the frame the lerp crosses the lead-in. A final choice
			// passes true, a preview passes false.
			if (previous < ThemeChangeFlashLeadin && themeChangeLerp >= ThemeChangeFlashLeadin)
			{
				if (ThemeManager != null)
				{
					if (nextTheme != null)
					{
						ThemeManager.SetTheme(nextTheme, true);
					}
					else
					{
						ThemeManager.SetTheme(previewTheme, false);
					}
				}
			}
		}
	}

	public override void Activate()
	{
		RestoreTheme(true);

		base.Activate();
	}

	public override void Deactivate()
	{
		base.Deactivate();
	}

	public override void Removed()
	{
		RestoreTheme(false);

		base.Removed();
	}

	void RestoreTheme(bool transition)
	{
		if (themeChangeLerp > 0)
		{
			if (ThemeManager != null)
			{
				ThemeManager.SetTheme(null, true);
			}
			// On activation the flash plays backward for ChangeLerpBackward seconds; on removal it
			// just stops.
			themeChangeLerp = transition ? -ChangeLerpBackward : 0;
		}
	}

	public override void DrawMenu()
	{
		if (themeChangeLerp != 0 && ThemeChangeFlashTexture != null)
		{
			// In the backward phase, alpha follows the remaining fraction. In the forward phase,
			// it ramps up over the lead-in and down over the lead-out. For example, lerp 0.1 with
			// a 0.2 lead-in feeds 0.5 to the easing.
			using(new GUIAlpha(Mathf.SmoothStep(0, 1, Easing.PowerIn(0f, 1f, 2f, (themeChangeLerp < 0) ? 
				(-themeChangeLerp / ChangeLerpBackward) : ((themeChangeLerp < ThemeChangeFlashLeadin) ?
				(themeChangeLerp / ThemeChangeFlashLeadin) :
				((ChangeLerpForward - themeChangeLerp) / ThemeChangeFlashLeadout))))))
			{
				GUI.DrawTexture(ScreenExt.Bounds, ThemeChangeFlashTexture);
			}
		}

		var screenRect = ScreenExt.Bounds;
		var themes = UnlocksManager.Themes;
		var itemSize = new Vector2(200, 200);
		// Rows round up, so 7 themes in 3 columns give 3 rows.
		var columns = ArrangeCount(itemSize, new Vector2(screenRect.width, screenRect.height * 0.8f), themes.Length);
		var rows = Mathf.CeilToInt(themes.Length / (float)columns);

		var themeAreaRect = UIUtility.UIUtility.Anchor(
			RectEx.MinMaxNormalised(screenRect, 0f, 0.7f, 1f, 1f),
			Vector2.Scale(itemSize, new Vector2(columns, rows)),
			UIScale.UniformOrNone,
			new Vector2(0.5f, 0.3f)
			);

		// render selected theme!!

		var current = ThemeManager != null ? ThemeManager.CurrentTheme : null;
		for (int n = 0; n < themes.Length; ++n)
		{
			var unlockTheme = themes[n];
			var theme = unlockTheme.Theme;
			// Only each theme's first biome is previewed.
			var biome = theme.Biomes[0];
			var x = n % columns;
			var y = n / columns;

			var bounds = RectEx.MinMaxNormalised(themeAreaRect, (float)x / columns, (float)y / rows, (float)(x + 1) / columns, (float)(y + 1) / rows);

			var offset = IsActive ? n * 0.15f + 0.5f : 0;
			// Tiles start offset vertically by 1.5 through OffsetN and ease to zero, with later
			// indices starting later.
			bounds = bounds.OffsetN(0f, Easing.PowerOut(1.5f, 0f, 4f, GetActivationLerp(0.4f, offset * 0.3f)));
			var result = WithAnimation(bounds, offset: offset);
			using (result)
			{
				var buttonRect = result.Rect;
				if (!result.IsVisible || GUI.color.a < 0.1f)
				{
					return;
				}

				// Don't rotate if visible theme
				var rotation = unlockTheme.Unlocked ?
					(theme == current ? 0 : (Time.time - 0.5f) * SelectedAngleOffsetByTime + n * SelectedAngleOffsetByIndex) : NotSoldAngleOffset;
				var scale = new Vector3(0.5f, 0.5f, 0.5f);

				if (current == theme)
				{
					scale = scale * 1.2f;
					if (ThemeSelectedStyle != null)
					{
						ThemeSelectedStyle.Draw(buttonRect);
					}
				}

				// Clicking a locked theme previews it and requests an unlock. The callback queues
				// the theme as final only if it is unlocked by then.
				if (IsActive && UIControl.IsMouseOver(buttonRect) && UIControl.IsClicked(buttonRect))
				{
					QueueChangeTheme(theme, unlockTheme.Unlocked);
					if (!unlockTheme.Unlocked)
					{
						UnlocksManager.AttemptUnlock(unlockTheme, u => {
							if(unlockTheme.Unlocked)
							{
								QueueChangeTheme(theme, true);
							}
						});
					}
				}

				// Each mesh is placed 5 units in front of the current camera at the tile centre,
				// nudged down 0.1. Without a current camera, no mesh is drawn.
				if (UnityEngine.Camera.current != null)
				{

					var point = ScreenExt.Current.GUIToScreen(buttonRect.center);
					var cameraSpace = UnityEngine.Camera.current.ScreenToWorldPoint(new Vector3(point.x, point.y, 5)) + new Vector3(0f, -0.1f, 0);

					var changePreview = theme == nextTheme || theme == previewTheme;
					// The tile being changed to lifts, grows up to 1.3x and, when final, turns up
					// to 90 extra degrees as partial goes from 0 to 1. The current theme gets
					// partial 0 and stays as is.
					if (changePreview || (theme == current && themeChangeLerp < ThemeChangeFlashLeadin))
					{
						var partial = theme == current ? 0f : Mathf.Clamp01(themeChangeLerp / ThemeChangeFlashLeadin);
						if (theme == nextTheme)
						{
							rotation += Mathf.Pow(partial, 2) * 90;
						}
						scale *= Mathf.SmoothStep(1, 1.3f, partial);
						cameraSpace.y += Mathf.SmoothStep(0, 0.3f, partial);
						buttonRect = buttonRect.OffsetN(0, -partial * 0.3f);
					}

					var renderMatrix = Matrix4x4.TRS(cameraSpace, 
						Quaternion.AngleAxis(-10, Vector2.right) *
						Quaternion.AngleAxis(rotation, Vector2.up),
						scale);

					// The half-unit shift centres the unit-square mesh before the tile transform.
					// Locked themes draw with three black materials in place of the biome's.
					DrawMesh(
						RequireBiomeMesh(biome),
						renderMatrix * MatrixExt.Translate(-0.5f, -0.5f, 0),
						unlockTheme.Unlocked ? biome.Materials : new[] { BlackMaterial, BlackMaterial, BlackMaterial }
						);
				}

				using (new GUIAlpha(GetActivationLerp(0.3f, 0)))
				{
					if (!unlockTheme.Unlocked)
					{
						if (PadlockImage != null)
						{
							PadlockImage.Draw(UIUtility.UIUtility.Anchor(buttonRect, PadlockImage.GetDesiredSize(), UIScale.UniformOrNone, new Vector2(0.5f, 0.5f)));
						}
					}
				}
			}
		}

		var themeLabelRect = RectEx.MinMaxNormalised(screenRect, 0f, 0f, 1f, 0.3f);
		var r = WithAnimation(themeLabelRect, ContentAnimation, 0f);
		while (r.IsVisible)
		{
			if (ThemeLabelStyle != null && current != null)
			{
				ThemeLabelStyle.Draw(themeLabelRect, current.Name);
			}
			r.Dispose();
		}

		base.DrawMenu();
	}

	int ArrangeCount(Vector2 size, Vector2 space, int count)
	{
		// Starts with as many full-size columns as fit across, capped at count. It then adds
		// columns, each shrinking items to the width, until columns times rows covers all items.
		// For example, width 1000, height 400, size 200 and 12 items: 5 columns give 10 slots,
		// while 6 columns scale items to 0.83, giving 2 rows and 12 slots.
		int columns = Mathf.Min(Mathf.FloorToInt(space.x / size.x), count);
		while (true)
		{
			float smallest = Mathf.Min(space.x / columns / size.x);
			int rows = Mathf.Max(1, Mathf.FloorToInt(space.y / (size.y * smallest)));

			if (columns * rows >= count)
			{
				break;
			}

			columns++;
		}

		return columns;
	}

	void DrawMesh(Mesh mesh, Matrix4x4 transform, params Material[] materials)
	{

		// Material i draws submesh i, once per shader pass.
		for (int i = 0; i < materials.Length; ++i)
		{
			var material = materials[i];

			for (int p = 0; p < material.passCount; ++p)
			{
				material.SetPass(p);
				Graphics.DrawMeshNow(mesh, transform, i);
			}
		}
	}

	Mesh RequireBiomeMesh(BiomeConfig biome)
	{
		Mesh result = null;

		// A mesh is generated on first use from a unit-square outline, then reused for that biome.
		if (!biomeMeshes.TryGetValue(biome, out result))
		{
			result = new Mesh();

			IslandVisual.GenerateMesh(result, new[] { 
			new Vector2( 0, 1 ),
			new Vector2( 1, 1 ),
			new Vector2( 1, 0 ),
			new Vector2( 0, 0 ),
		}, biome, true, true);

			biomeMeshes.Add(biome, result);
		}

		return result;
	}

	void QueueChangeTheme(ThemeConfig theme, bool isFinal)
	{
		// Re-queuing the pending final theme or the current theme does nothing. Otherwise the
		// flash restarts from a tiny positive value, so Update treats it as running.
		if (nextTheme == theme)
		{
			return;
		}

		if (ThemeManager != null && ThemeManager.CurrentTheme == theme)
		{
			return;
		}

		themeChangeLerp = 0.0001f;
		// One of previewTheme and nextTheme is set and the other cleared: previewTheme for a
		// non-final choice, nextTheme for a final one.
		previewTheme = isFinal ? null : theme;
		nextTheme = isFinal ? theme : null;
	}
}
