/*
 * Holds the settings of one visual theme as a scene component: biomes, water and backdrop configs,
 * replacement textures, camera background color, weather particles and a camp prop prefab.
 */
using System;
using UnityEngine;

public class ThemeConfig : MonoBehaviour
{
	[Serializable]
	public class TextureChanges
	{
		public Texture2D Props;
		public Texture2D Bramble;
		public Texture2D Seaweed;
		public Texture2D Dust;
		public Texture2D WindowFrame;
	}

	public BiomeConfig[] Biomes;
	public Water.WaterConfig Water;
	public BackdropManager.BackdropConfig Backdrop;
	public ThemeConfig.TextureChanges Textures;
	public Color BackgroundColor = new Color(44f / 255f, 124f / 255f, 216f / 255f);
	public GameObject WeatherParticles;

	public Transform ChefCampPropPrefab;

	/// <summary>
	/// A theme is identified by its GameObject's name.
	/// </summary>
	public string Name
	{
		get
		{
			return base.name;
		}
	}
}
