// Stands in for the engine's rendering: cameras, textures, meshes, materials, renderers, shaders' globals,
// gizmos, gradients and quality levels. Nothing is drawn; each object keeps the data the game reads back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Perspective, with its transform, onto the screen size; fieldOfView is vertical, in degrees.
	/// </summary>
	public class Camera : Behaviour
	{
		/// <summary>
		/// The first enabled camera of an active object, in creation order.
		/// </summary>
		public static Camera main => Host.components.OfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.activeInHierarchy);
		/// <summary>
		/// The camera drawing the frame: main during the OnGUI passes, else null.
		/// </summary>
		public static Camera current { get; internal set; }

		public Color backgroundColor { get; set; } = new Color(49 / 255f, 77 / 255f, 121 / 255f, 5 / 255f);
		public float fieldOfView { get; set; } = 60;

		float TanHalf => (float)Math.Tan(fieldOfView * Math.PI / 360);
		static float Aspect => (float)Screen.width / Screen.height;

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var p = transform.InverseTransformPoint(position);
			return new Vector3(p.x / (p.z * TanHalf * Aspect) * 0.5f + 0.5f, p.y / (p.z * TanHalf) * 0.5f + 0.5f, p.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			return transform.TransformPoint((position.x * 2 - 1) * position.z * TanHalf * Aspect, (position.y * 2 - 1) * position.z * TanHalf, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
		}
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D() : this(64, 64)
		{
		}

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public static class Graphics
	{
		/// <summary>
		/// Recorded as GUI draws are (the material's colour is not modelled).
		/// </summary>
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat)
		{
			GUI.Record(screenRect, null, texture, 1);
		}

		/// <summary>
		/// A colour of 0.5 leaves the texture as it is, so the alpha drawn is twice the colour's.
		/// </summary>
		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color)
		{
			GUI.Record(screenRect, null, texture, color.a * 2);
		}

		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex)
		{
		}
	}

	/// <summary>
	/// Its arrays are copied in and out, as the engine's are.
	/// </summary>
	public class Mesh : Object
	{
		Vector3[] vertices_ = new Vector3[0], normals_ = new Vector3[0];
		Vector2[] uv_ = new Vector2[0];
		Color[] colors_ = new Color[0];
		int[][] submeshes = { new int[0] };
		/// <summary>
		/// The MeshFilter whose instance this is.
		/// </summary>
		internal MeshFilter owner;

		static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

		public Vector3[] vertices { get => Copy(vertices_); set => vertices_ = Copy(value); }
		public Vector3[] normals { get => Copy(normals_); set => normals_ = Copy(value); }
		public Vector2[] uv { get => Copy(uv_); set => uv_ = Copy(value); }
		public Color[] colors { get => Copy(colors_); set => colors_ = Copy(value); }
		public int vertexCount => vertices_.Length;

		/// <summary>
		/// Every submesh's indices; setting it leaves one submesh.
		/// </summary>
		public int[] triangles { get => submeshes.SelectMany(s => s).ToArray(); set => submeshes = new[] { Copy(value) }; }

		public int subMeshCount
		{
			get => submeshes.Length;
			set
			{
				var old = submeshes;
				submeshes = new int[value][];
				for (var i = 0; i < value; i++)
					submeshes[i] = i < old.Length ? old[i] : new int[0];
			}
		}

		public void SetTriangles(int[] triangles, int submesh) => submeshes[submesh] = Copy(triangles);
		public int[] GetIndices(int submesh) => Copy(submeshes[submesh]);

		public void Clear()
		{
			vertices_ = normals_ = new Vector3[0];
			uv_ = new Vector2[0];
			colors_ = new Color[0];
			submeshes = submeshes.Select(s => new int[0]).ToArray();
		}

		public void RecalculateBounds()
		{
		}

		public void MarkDynamic()
		{
		}

		internal Mesh Instance(MeshFilter filter)
		{
			var m = (Mesh)MemberwiseClone();
			m.name = name + " Instance";
			m.submeshes = (int[][])submeshes.Clone();
			m.owner = filter;
			return m;
		}
	}

	public class MeshFilter : Component
	{
		Mesh mesh_;

		public Mesh sharedMesh { get => mesh_; set => mesh_ = value; }

		/// <summary>
		/// This filter's own instance: a copy of the shared mesh made on first use (a new mesh if none).
		/// </summary>
		public Mesh mesh
		{
			get
			{
				if (mesh_ == null)
					mesh_ = new Mesh { owner = this };
				else if (!ReferenceEquals(mesh_.owner, this))
					mesh_ = mesh_.Instance(this);
				return mesh_;
			}
			set
			{
				mesh_ = value;
				if (value != null)
					value.owner = this;
			}
		}
	}

	public class Renderer : Component
	{
		Material[] materials_ = new Material[0];

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get => materials_.Length > 0 ? materials_[0] : null;
			set
			{
				materials_ = materials_.Length > 0 ? (Material[])materials_.Clone() : new Material[1];
				materials_[0] = value;
			}
		}

		public Material[] sharedMaterials { get => (Material[])materials_.Clone(); set => materials_ = (Material[])value.Clone(); }

		/// <summary>
		/// The first material, copied for this renderer on first use.
		/// </summary>
		public Material material { get => materials_.Length > 0 ? Own(0) : null; set => sharedMaterial = value; }

		public Material[] materials
		{
			get
			{
				for (var i = 0; i < materials_.Length; i++)
					Own(i);
				return sharedMaterials;
			}
			set => sharedMaterials = value;
		}

		Material Own(int i)
		{
			var m = materials_[i];
			if (m != null && !ReferenceEquals(m.owner, this))
			{
				m = materials_[i] = new Material(m) { owner = this };
				m.name += " (Instance)";
			}
			return m;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[0];

		public int positionCount => positions.Length;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public float startWidth { get; set; } = 1;
		public float endWidth { get; set; } = 1;

		public void SetVertexCount(int count) => Array.Resize(ref positions, count);
		public void SetPosition(int index, Vector3 position) => positions[index] = position;
		public Vector3 GetPosition(int index) => positions[index];

		public void SetColors(Color start, Color end)
		{
			startColor = start;
			endColor = end;
		}

		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors;
		readonly Dictionary<string, float> floats;
		internal Renderer owner;

		public Material()
		{
			colors = new Dictionary<string, Color> { ["_Color"] = Color.white };
			floats = new Dictionary<string, float>();
		}

		public Material(Material source)
		{
			name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			mainTexture = source.mainTexture;
			renderQueue = source.renderQueue;
		}

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get; set; }
		public int renderQueue { get; set; } = 2000;
		public int passCount => 1;

		public bool SetPass(int pass) => true;
		public void SetColor(string name, Color color) => colors[name] = color;
		public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : Color.clear;
		public void SetFloat(string name, float value) => floats[name] = value;
		public float GetFloat(string name) => floats.TryGetValue(name, out var f) ? f : 0;
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Vector4> globals = new Dictionary<string, Vector4>();

		public static void SetGlobalVector(string name, Vector4 vec) => globals[name] = vec;
		public static void SetGlobalColor(string name, Color color) => globals[name] = new Vector4(color.r, color.g, color.b, color.a);
		public static Vector4 GetGlobalVector(string name) => globals.TryGetValue(name, out var v) ? v : new Vector4(0, 0, 0, 0);
		internal static void Reset() => globals.Clear();
	}

	/// <summary>
	/// Editor drawing: no effect.
	/// </summary>
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	/// <summary>
	/// Colour keys only (alpha is 1); key times are kept within 0..1 and blended linearly.
	/// </summary>
	[Serializable]
	public class Gradient
	{
		GradientColorKey[] keys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };

		public GradientColorKey[] colorKeys
		{
			get => (GradientColorKey[])keys.Clone();
			set => keys = value.Select(k => new GradientColorKey(k.color, Mathf.Clamp01(k.time))).OrderBy(k => k.time).ToArray();
		}

		public Color Evaluate(float time)
		{
			var c = keys[keys.Length - 1].color;
			for (var i = 0; i < keys.Length; i++)
				if (time <= keys[i].time)
				{
					c = i == 0 ? keys[0].color : Color.Lerp(keys[i - 1].color, keys[i].color, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
					break;
				}
			c.a = 1;
			return c;
		}
	}

	public static class QualitySettings
	{
		static readonly string[] defaultNames = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		internal static string[] levels = defaultNames;
		internal static int level;

		public static string[] names => (string[])levels.Clone();
		public static int GetQualityLevel() => level;

		/// <summary>
		/// The player keeps the level in the preference UnityGraphicsQuality, read back at start.
		/// </summary>
		public static void SetQualityLevel(int index)
		{
			level = Mathf.Clamp(index, 0, levels.Length - 1);
			PlayerPrefs.SetInt("UnityGraphicsQuality", level);
		}

		internal static void Reset()
		{
			levels = defaultNames;
			level = 0;
		}
	}

	public static partial class Host
	{
		/// <summary>
		/// The project's quality levels; the current one is the player's saved preference, else defaultLevel.
		/// </summary>
		public static void SetQualityLevels(int defaultLevel, params string[] names)
		{
			QualitySettings.levels = names;
			QualitySettings.level = Mathf.Clamp(PlayerPrefs.GetInt("UnityGraphicsQuality", defaultLevel), 0, names.Length - 1);
		}
	}
}
