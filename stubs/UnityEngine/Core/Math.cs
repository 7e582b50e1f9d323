// Stands in for the game engine's math types (vectors, quaternion, matrix, colour, rect, bounds, Mathf, Random).
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero => new Vector2(0, 0);
		public static Vector2 one => new Vector2(1, 1);
		public static Vector2 up => new Vector2(0, 1);
		public static Vector2 right => new Vector2(1, 0);
		public float sqrMagnitude => x * x + y * y;
		public Vector2 normalized
		{
			get
			{
				var m = (float)Math.Sqrt(sqrMagnitude);
				return m > 1e-5f ? this / m : zero;
			}
		}

		public static float Distance(Vector2 a, Vector2 b) => (float)Math.Sqrt((a - b).sqrMagnitude);
		public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
		public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * Mathf.Clamp01(t);
		public static Vector2 Min(Vector2 a, Vector2 b) => new Vector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
		public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
		public static float SqrMagnitude(Vector2 a) => a.sqrMagnitude;

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
		public override string ToString() => $"({x:F1}, {y:F1})";
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3(float x, float y) : this(x, y, 0) { }

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 down => new Vector3(0, -1, 0);
		public static Vector3 left => new Vector3(-1, 0, 0);
		public static Vector3 right => new Vector3(1, 0, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		/// <summary>
		/// Internal here, so game code cannot read it, unlike Unity, whose Vector3.magnitude is
		/// public.
		/// </summary>
		internal float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public Vector3 normalized
		{
			get
			{
				var m = magnitude;
				return m > 1e-5f ? this / m : zero;
			}
		}

		public void Normalize() => this = normalized;
		public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
		{
			var d = target - current;
			var m = d.magnitude;
			return m <= maxDistanceDelta || m == 0 ? target : current + d / m * maxDistanceDelta;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		public static bool operator ==(Vector3 a, Vector3 b) => Dot(a - b, a - b) < 9.99999944E-11f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public override bool Equals(object o) => o is Vector3 v && x == v.x && y == v.y && z == v.z;
		public override int GetHashCode() => HashCode.Combine(x, y, z);
		public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
	}

	public struct Vector4
	{
		public float x, y, z, w;

		public Vector4(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}
	}

	public struct Quaternion
	{
		/// <summary>
		/// Internal here, unlike Unity's public x, y, z and w fields and constructor, so game code
		/// cannot read or build a quaternion's parts directly.
		/// </summary>
		internal float x, y, z, w;

		internal Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		public static Quaternion AngleAxis(float angle, Vector3 axis) => Rad(angle * Mathf.Deg2Rad, axis);

		/// <summary>The older call: Euler angles in radians (z, then x, then y).</summary>
		[Obsolete("Use Quaternion.Euler instead. This function was deprecated because it uses radians instead of degrees")]
		public static Quaternion EulerRotation(float x, float y, float z) => Rad(y, Vector3.up) * Rad(x, Vector3.right) * Rad(z, Vector3.forward);

		internal static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

		/// <summary>Looks along forward with the world's up (no roll).</summary>
		internal static Quaternion LookRotation(Vector3 forward)
		{
			var f = forward.normalized;
			if (f == Vector3.zero)
				return identity;
			return Rad((float)Math.Atan2(f.x, f.z), Vector3.up) * Rad(-(float)Math.Asin(Mathf.Clamp(f.y, -1, 1)), Vector3.right);
		}

		static Quaternion Rad(float radians, Vector3 axis)
		{
			axis = axis.normalized;
			if (axis == Vector3.zero)
				return identity;
			var s = (float)Math.Sin(radians / 2);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(radians / 2));
		}

		internal static Vector3 Rotate(Quaternion q, Vector3 v)
		{
			float x2 = q.x * 2, y2 = q.y * 2, z2 = q.z * 2;
			float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2, xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
			float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
			return new Vector3(
				(1 - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
				(xy + wz) * v.x + (1 - (xx + zz)) * v.y + (yz - wx) * v.z,
				(xz - wy) * v.x + (yz + wx) * v.y + (1 - (xx + yy)) * v.z);
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
			a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
	}

	/// <summary>Kept as four columns; only affine matrices are inverted.</summary>
	public struct Matrix4x4
	{
		internal Vector4 c0, c1, c2, c3;

		public static Matrix4x4 identity => new Matrix4x4 { c0 = new Vector4(1, 0, 0, 0), c1 = new Vector4(0, 1, 0, 0), c2 = new Vector4(0, 0, 1, 0), c3 = new Vector4(0, 0, 0, 1) };

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new Matrix4x4
		{
			c0 = V4(Quaternion.Rotate(q, Vector3.right) * s.x, 0),
			c1 = V4(Quaternion.Rotate(q, Vector3.up) * s.y, 0),
			c2 = V4(Quaternion.Rotate(q, Vector3.forward) * s.z, 0),
			c3 = V4(pos, 1),
		};

		static Vector4 V4(Vector3 v, float w) => new Vector4(v.x, v.y, v.z, w);
		static Vector3 V3(Vector4 v) => new Vector3(v.x, v.y, v.z);

		Vector4 Mul(Vector4 v) => new Vector4(
			c0.x * v.x + c1.x * v.y + c2.x * v.z + c3.x * v.w,
			c0.y * v.x + c1.y * v.y + c2.y * v.z + c3.y * v.w,
			c0.z * v.x + c1.z * v.y + c2.z * v.z + c3.z * v.w,
			c0.w * v.x + c1.w * v.y + c2.w * v.z + c3.w * v.w);

		public Vector3 MultiplyPoint3x4(Vector3 p) => V3(Mul(V4(p, 1)));
		public Vector3 MultiplyVector(Vector3 v) => V3(Mul(V4(v, 0)));

		public void SetColumn(int index, Vector4 column)
		{
			switch (index)
			{
				case 0: c0 = column; break;
				case 1: c1 = column; break;
				case 2: c2 = column; break;
				case 3: c3 = column; break;
				default: throw new IndexOutOfRangeException("Invalid column index!");
			}
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4 { c0 = a.Mul(b.c0), c1 = a.Mul(b.c1), c2 = a.Mul(b.c2), c3 = a.Mul(b.c3) };

		internal Matrix4x4 inverse
		{
			get
			{
				Vector3 a = V3(c0), b = V3(c1), c = V3(c2), t = V3(c3);
				var det = Vector3.Dot(a, Vector3.Cross(b, c));
				Vector3 r0 = Vector3.Cross(b, c) / det, r1 = Vector3.Cross(c, a) / det, r2 = Vector3.Cross(a, b) / det;
				return new Matrix4x4
				{
					c0 = new Vector4(r0.x, r1.x, r2.x, 0),
					c1 = new Vector4(r0.y, r1.y, r2.y, 0),
					c2 = new Vector4(r0.z, r1.z, r2.z, 0),
					c3 = new Vector4(-Vector3.Dot(r0, t), -Vector3.Dot(r1, t), -Vector3.Dot(r2, t), 1),
				};
			}
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color(float r, float g, float b) : this(r, g, b, 1) { }

		public static Color black => new Color(0, 0, 0);
		public static Color blue => new Color(0, 0, 1);
		public static Color clear => new Color(0, 0, 0, 0);
		public static Color green => new Color(0, 1, 0);
		public static Color red => new Color(1, 0, 0);
		public static Color white => new Color(1, 1, 1);

		public static Color Lerp(Color a, Color b, float t) => a + (b + a * -1) * Mathf.Clamp01(t);
		public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
		public static Color operator *(Color a, float d) => new Color(a.r * d, a.g * d, a.b * d, a.a * d);
		public static Color operator /(Color a, float d) => new Color(a.r / d, a.g / d, a.b / d, a.a / d);

		public static bool operator ==(Color a, Color b)
		{
			float dr = a.r - b.r, dg = a.g - b.g, db = a.b - b.b, da = a.a - b.a;
			return dr * dr + dg * dg + db * db + da * da < 9.99999944E-11f;
		}

		public static bool operator !=(Color a, Color b) => !(a == b);
		public override bool Equals(object o) => o is Color c && r == c.r && g == c.g && b == c.b && a == c.a;
		public override int GetHashCode() => HashCode.Combine(r, g, b, a);
		public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
	}

	public struct Color32
	{
		internal byte r, g, b, a;

		public static implicit operator Color32(Color c) => new Color32 { r = B(c.r), g = B(c.g), b = B(c.b), a = B(c.a) };
		static byte B(float v) => (byte)Math.Round(Mathf.Clamp01(v) * 255f);
	}

	public struct Rect
	{
		float xMin_, yMin_, width_, height_;

		public Rect(float x, float y, float width, float height)
		{
			xMin_ = x;
			yMin_ = y;
			width_ = width;
			height_ = height;
		}

		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

		public float x { get => xMin_; set => xMin_ = value; }
		public float y { get => yMin_; set => yMin_ = value; }
		public float width { get => width_; set => width_ = value; }
		public float height { get => height_; set => height_ = value; }
		/// <summary>
		/// Read-only in this stub, while Unity's Rect.xMin and yMin can also be set, which moves
		/// that edge and keeps xMax and yMax where they were.
		/// </summary>
		public float xMin => xMin_;
		public float yMin => yMin_;
		public float xMax => xMin_ + width_;
		public float yMax => yMin_ + height_;

		public Vector2 center
		{
			get => new Vector2(xMin_ + width_ / 2, yMin_ + height_ / 2);
			set
			{
				xMin_ = value.x - width_ / 2;
				yMin_ = value.y - height_ / 2;
			}
		}

		public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
		public bool Contains(Vector3 p) => Contains((Vector2)p);
		public bool Overlaps(Rect o) => o.xMax > xMin && o.xMin < xMax && o.yMax > yMin && o.yMin < yMax;
		public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
	}

	public struct Bounds
	{
		internal Vector3 center, size;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}

		public Vector3 min => center - size / 2;
		public Vector3 max => center + size / 2;
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		/// <summary>
		/// Internal here, unlike Unity's public Mathf.Deg2Rad.
		/// </summary>
		internal const float Deg2Rad = PI / 180f;

		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int i) => Math.Abs(i);
		public static float Acos(float f) => (float)Math.Acos(f);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Sqrt(float f) => (float)Math.Sqrt(f);
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Floor(float f) => (float)Math.Floor(f);
		public static float Round(float f) => (float)Math.Round(f);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static int RoundToInt(float f) => (int)Math.Round(f);
		public static float Sign(float f) => f >= 0 ? 1 : -1;
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
		public static float Clamp01(float value) => Clamp(value, 0, 1);
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
		public static float Min(float a, float b) => a < b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;

		public static float Min(params float[] values)
		{
			if (values.Length == 0)
				return 0;
			var m = values[0];
			foreach (var v in values)
				m = v < m ? v : m;
			return m;
		}

		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float MoveTowards(float current, float target, float maxDelta) => Math.Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;

		public static float SmoothStep(float from, float to, float t)
		{
			t = Clamp01(t);
			t = -2f * t * t * t + 3f * t * t;
			return to * t + from * (1f - t);
		}
	}

	/// <summary>Seeded afresh by Host.Reset, so runs repeat.</summary>
	public static class Random
	{
		/// <summary>
		/// Fixed seed 1, unlike Unity, whose generator starts from an unpredictable seed, so here
		/// even the first run after start draws the same sequence every time.
		/// </summary>
		static System.Random rng = new System.Random(1);

		internal static void Reset() => rng = new System.Random(1);
		/// <summary>
		/// NextDouble lies in [0, 1), so 1 is never returned, unlike Unity, whose Random.value
		/// includes both 0 and 1.
		/// </summary>
		public static float value => (float)rng.NextDouble();
		/// <summary>
		/// Built on value, so max is never reached, whereas Unity's float Range includes max;
		/// Range(2, 4) here gives 2 + 2 * value, which lies in [2, 4).
		/// </summary>
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max) => max > min ? min + rng.Next(max - min) : min;

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (Vector3.Dot(v, v) <= 1)
						return v;
				}
			}
		}
	}
}
