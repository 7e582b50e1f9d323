/*
 * Builds the visible water out of five strips generated by a StripRenderer. The near strips are
 * displaced with the Water component's ripple heights, and all strips are packed into one mesh
 * with one submesh per strip. Start creates the strips. SetTheme and UpdateDiffuse recolor and
 * regenerate them and raise water_needUpdate. LateUpdate then keeps the object under the camera,
 * applies heights and rebuilds the mesh while the water ripples or an update is pending. It also
 * animates the front material's alpha.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[ExecuteInEditMode]
public class WaterVisual : MonoBehaviour
{
	public StripRenderer.Strip Background;
	public StripRenderer.Strip Midground;
	public StripRenderer.Strip Foreground;
	public StripRenderer.Strip Stripe;
	public StripRenderer.Strip Front;

	/// <summary>
	/// Cache generator
	/// </summary>
	StripRenderer stripRenderer;

	public Water Water;

	public Water.WaterConfig Config
	{
		get { return Water.Config; }
	}

	public Material BackgroundMaterial;
	public Material MidgroundMaterial;
	public Material ForegroundMaterial;
	public Material StripeMaterial;
	public Material FrontMaterial;

	public void Start()
	{
		if (Water == null)
			Water = FindObjectOfType<Water>();

		// Surface color comes from depth/50, so the background's far edge at depth 50 reaches the
		// end of SurfaceGradient. Width is (depth+20)*1.6, giving 31.2 at depth -0.5. The
		// triangulation test compares x/(z+20), which is the horizontal slope of each point.
		stripRenderer = new StripRenderer()
		{
			DepthScaleX = 20f,
			DepthScaleZ = 1,
			DepthPower = 0.1f,
			DepthOffsetX = 100f,
			DepthOffsetZ = 100f,
			ColorAtDepth = (depth, strip) =>
			{
				return GetSurfaceColor(depth/50f);
			},
			WidthAtDepth = (depth) =>
			{
				return (depth + 20) * 1.6f;
			},
			HeightAtPos = this.Water.GetRippleHeightOffset,
			IsPointPassed = (v1, v2) =>
			{
				return v1.x / (v1.z + 20f) > v2.x / (v2.z + 20);
			}
		};
		// AddStrip generates geometry at once, so every subdivision count is given explicitly.
		// Stripe and Front have equal start and end depth; their HeightStart/HeightEnd extrude
		// them vertically instead. Front hangs 5 units down as a skirt.
		this.Background = stripRenderer.AddStrip(new StripRenderer.Strip(3.5f, 50f)
		{
			SubdivZ = 8,
			SubdivXStart = 8,
			SubdivXEnd = 2,
		});
		this.Midground = stripRenderer.AddStrip(new StripRenderer.Strip(-0.5f, 3.5f)
		{
			SubdivZ = 2,
			SubdivXStart = 20,
			SubdivXEnd = 8,
		});
		this.Foreground = stripRenderer.AddStrip(new StripRenderer.Strip(-2.0f, -0.5f)
		{
			HeightStart = -0.1f,
			SubdivZ = 2,
			SubdivXStart = 40,
			SubdivXEnd = 20,
		});
		this.Stripe = stripRenderer.AddStrip(new StripRenderer.Strip(-2.01f, -2.01f)
		{
			HeightStart = -0.08f,
			HeightEnd = 0.08f,
			SubdivZ = 2,
			SubdivXStart = 40,
			SubdivXEnd = 40,
		});
		this.Front = stripRenderer.AddStrip(new StripRenderer.Strip(-2f, -2f)
		{
			HeightStart = -5f,
			SubdivZ = 2,
			SubdivXStart = 4,
			SubdivXEnd = 40,
		});

		// Front was generated above before its ColorStart was set, using surface colors. This call
		// regenerates it with the premultiplied face color.
		UpdateDiffuse();
		water_needUpdate = true;
	}

	public void OnDisable()
	{
		// 0.5 is the fully faded-in value, because LateUpdate writes |waterFrontAlpha| * 0.5.
		this.FrontMaterial.SetFloat("_Alpha", 0.5f);
	}

	public void SetTheme(Water.WaterConfig config)
	{
		// Acts only when a different config object arrives. The config is stored on the shared
		// Water component. The material order matches the strip order used for submeshes in
		// GenerateMesh.
		if (Config != config)
		{
			this.Water.Config = config;
			UpdateDiffuse();
			water_needUpdate = true;
			
			var meshRenderer = GetComponent<MeshRenderer>();
			
			if (meshRenderer == null)
			{
				meshRenderer = gameObject.AddComponent<MeshRenderer>();
			}
			
			meshRenderer.materials = new[] { BackgroundMaterial, MidgroundMaterial, ForegroundMaterial, FrontMaterial, StripeMaterial };
		}
	}

	[ContextMenu("Update Visual")]
	public void UpdateDiffuse()
	{
		Color center = this.Config.FaceColor;
		// Premultiplies by alpha: (1, 0.5, 0, 0.5) becomes (0.5, 0.25, 0, 0.5). The later * 0.8
		// also scales alpha.
		center.r = center.r * center.a;
		center.g = center.g * center.a;
		center.b = center.b * center.a;

		if (this.Front != null)
		{
			this.Front.ColorStart = center;
			this.Front.ColorEnd = center * 0.8f;
		}

		this.FrontMaterial.SetColor("_Color", this.Config.FaceGradient);

		// Regeneration resets vertex heights to zero, so water_needUpdate forces LateUpdate to
		// reapply heights and rebuild the mesh.
		if (stripRenderer != null)
		{
			stripRenderer.GenerateStirpGeometry(Background);
			stripRenderer.GenerateStirpGeometry(Midground);
			stripRenderer.GenerateStirpGeometry(Foreground);
			stripRenderer.GenerateStirpGeometry(Front);
		}

		water_needUpdate = true;
	}

	private void GenerateMesh()
	{
		var meshFilter = GetComponent<MeshFilter>();
		if (meshFilter == null)
		{
			meshFilter = gameObject.AddComponent<MeshFilter>();
		}

		var mesh = meshFilter.mesh;

		if (mesh == null)
		{
			mesh = meshFilter.mesh = new Mesh();
			mesh.MarkDynamic();
		}

		var strips = new StripRenderer.Strip[] { Background, Midground, Foreground, Front, Stripe };

		int vcount = 0;
		for (int s = 0; s < strips.Length; s++)
		{
			var strip = strips[s];
			vcount += strip.Vertices.Length;
		}

		// Mesh arrays are reallocated only when the total vertex count changes; otherwise the
		// existing arrays are refilled.
		if (mesh.vertexCount != vcount)
		{
			Debug.Log("Water vertices changed");
			mesh.vertices = new Vector3[vcount];
			mesh.colors = new Color[vcount];
			mesh.uv = new Vector2[vcount];
		}

		var vertices = mesh.vertices;
		var colors = mesh.colors;
		var uv = mesh.uv;

		var indices = new List<int[]>();

		vcount = 0;
		for (int s = 0; s < strips.Length; s++)
		{
			var strip = strips[s];
			// ToArray runs immediately, so each strip's indices are shifted by the running vertex
			// count at that moment. For example, Midground's index 0 becomes the Background vertex
			// count.
			indices.Add(strip.Indices.Select(i => i + vcount).ToArray());

			for (int i = 0; i < strip.Vertices.Length; i++)
			{
				vertices[vcount + i] = strip.Vertices[i].Position;
				colors[vcount + i] = strip.Vertices[i].Color;
				uv[vcount + i] = strip.Vertices[i].TextureCoordinate;
			}
			vcount += strip.Vertices.Length;
		}

		mesh.vertices = vertices;
		mesh.colors = colors;
		mesh.uv = uv;
		mesh.subMeshCount = indices.Count;
		for (int i = 0; i < indices.Count; i++)
		{
			mesh.SetTriangles(indices[i], i);
		}
	}

	private Color GetSurfaceColor(float lerp)
	{
		Color col = Config.SurfaceGradient.Evaluate(lerp);
		col.r *= col.a;
		col.g *= col.a;
		col.b *= col.a;
		return col;
	}

	bool water_needUpdate = false;

	/// <summary>
	/// The sign encodes direction. Positive values rise toward 1 (fade in), negative values rise
	/// toward 0 (fade out). Exactly 0 or 1 means idle.
	/// </summary>
	float waterFrontAlpha = 0.99f;

	public void LateUpdate()
	{
		if (this.waterFrontAlpha != 0 && this.waterFrontAlpha != 1)
		{
			float animSpeed = Time.deltaTime*5f;
			if (this.waterFrontAlpha < 0)
				this.waterFrontAlpha = Mathf.Min(this.waterFrontAlpha + animSpeed, 0);
			else
				this.waterFrontAlpha = Mathf.Min(this.waterFrontAlpha + animSpeed, 1);
			this.FrontMaterial.SetFloat("_Alpha", Mathf.Abs(this.waterFrontAlpha) * 0.5f);
		}
		if (this.stripRenderer == null)
		{
			// For some reason in editor once in a while instance is refreshed and stripRenderer is reset to null.
			this.Start();
		}

		var playerPosition = Camera.main.transform.position;

		// Width of one foreground quad at its far edge: 31.2 / 19 ≈ 1.64. Snapping x to multiples
		// of it moves the mesh by whole quads.
		float quad = stripRenderer.WidthAtDepth(Foreground.DepthEnd) / (Foreground.SubdivXEnd - 1);

		float offsetX = Mathf.Round(Vector3.Dot(playerPosition, Vector3.right) / quad) * quad;
		var myPosition = this.transform.position;
		myPosition.x = offsetX;
		this.transform.position = myPosition;

		if (Water.IsRippling || water_needUpdate)
		{
			// Keeping the flag equal to IsRippling gives one extra rebuild after rippling stops,
			// which settles the final heights.
			water_needUpdate = Water.IsRippling;

			// Background is not updated, so it keeps the flat heights from generation. Heights are
			// sampled at world x and z through myPosition.
			stripRenderer.UpdateVertices(myPosition, Midground);
			stripRenderer.UpdateVertices(myPosition, Foreground);
			stripRenderer.UpdateVertices(myPosition, Stripe);
			stripRenderer.UpdateVertices(myPosition, Front);

			this.GenerateMesh();
		}
	}

	public void SetGradient(bool enabled)
	{
		// Example: disabling from 1 sets -1, which climbs to 0 in about 0.2 s. Enabling from 0
		// sets 0.001, which climbs to 1.
		if (enabled)
			waterFrontAlpha = Mathf.Max(-waterFrontAlpha, 0.001f);
		else
			waterFrontAlpha = Mathf.Min(-waterFrontAlpha, -0.001f);
	}
}
