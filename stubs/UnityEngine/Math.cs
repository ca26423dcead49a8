// Stand-in for Unity's math types (vectors, quaternions, colours, curves, random): real arithmetic with Unity's meaning.
using System;
using System.Globalization;

namespace UnityEngine {
	public struct Vector2 : IEquatable<Vector2> {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => new Vector2(0f, 0f);
		public static Vector2 one => new Vector2(1f, 1f);
		public static Vector2 left => new Vector2(-1f, 0f);
		public static Vector2 right => new Vector2(1f, 0f);
		public float magnitude => MathF.Sqrt(x * x + y * y);
		public Vector2 normalized { get { float m = magnitude; return m > 1e-5f ? new Vector2(x / m, y / m) : zero; } }
		public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
		public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * Mathf.Clamp01(t);
		/// Steps from current toward target by at most maxDelta, landing on it when within reach.
		public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDelta) {
			Vector2 d = target - current;
			float m = d.magnitude;
			return m <= maxDelta || m == 0f ? target : current + d / m * maxDelta;
		}
		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
		public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator *(float d, Vector2 a) => a * d;
		public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
		/// Approximate, as in Unity: equal when the difference is shorter than 1e-5.
		public static bool operator ==(Vector2 a, Vector2 b) { float dx = a.x - b.x, dy = a.y - b.y; return dx * dx + dy * dy < 1e-10f; }
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public bool Equals(Vector2 o) => x.Equals(o.x) && y.Equals(o.y);
		public override bool Equals(object o) => o is Vector2 v && Equals(v);
		public override int GetHashCode() => HashCode.Combine(x, y);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
	}

	public struct Vector3 : IEquatable<Vector3> {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) : this(x, y, 0f) { }
		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public static Vector3 one => new Vector3(1f, 1f, 1f);
		public static Vector3 down => new Vector3(0f, -1f, 0f);
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		internal static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		/// Approximate, as in Unity: equal when the difference is shorter than 1e-5.
		public static bool operator ==(Vector3 a, Vector3 b) { Vector3 d = a - b; return d.x * d.x + d.y * d.y + d.z * d.z < 1e-10f; }
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public bool Equals(Vector3 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z);
		public override bool Equals(object o) => o is Vector3 v && Equals(v);
		public override int GetHashCode() => HashCode.Combine(x, y, z);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
	}

	/// Rotation; Euler angles in degrees, applied z, then x, then y, as in Unity.
	public struct Quaternion : IEquatable<Quaternion> {
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
		public static Quaternion Euler(float x, float y, float z) {
			const float h = MathF.PI / 360f;
			Quaternion qx = new Quaternion(MathF.Sin(x * h), 0f, 0f, MathF.Cos(x * h));
			Quaternion qy = new Quaternion(0f, MathF.Sin(y * h), 0f, MathF.Cos(y * h));
			Quaternion qz = new Quaternion(0f, 0f, MathF.Sin(z * h), MathF.Cos(z * h));
			return qy * qx * qz;
		}
		public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
		public static Quaternion Inverse(Quaternion q) { float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w; return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n); }
		/// Angles each in [0, 360), read back from the rotation matrix.
		public Vector3 eulerAngles {
			get {
				float m12 = 2f * (y * z - w * x), m10 = 2f * (x * y + w * z), m11 = 1f - 2f * (x * x + z * z);
				float m02 = 2f * (x * z + w * y), m22 = 1f - 2f * (x * x + y * y);
				float ax = MathF.Asin(Math.Clamp(-m12, -1f, 1f)), ay, az;
				if (MathF.Abs(m12) < 0.999999f) { ay = MathF.Atan2(m02, m22); az = MathF.Atan2(m10, m11); }
				else { ay = MathF.Atan2(-2f * (x * z - w * y), 1f - 2f * (y * y + z * z)); az = 0f; }
				return new Vector3(Deg(ax), Deg(ay), Deg(az));
			}
			set { this = Euler(value); }
		}
		static float Deg(float r) => Mathf.Repeat(r * Mathf.Rad2Deg, 360f);
		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
			a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		public static Vector3 operator *(Quaternion q, Vector3 v) {
			Vector3 u = new Vector3(q.x, q.y, q.z), t = Vector3.Cross(u, v) * 2f;
			return v + t * q.w + Vector3.Cross(u, t);
		}
		/// Same rotation (q and -q included) when their dot product is within 1e-6 of 1.
		public static bool operator ==(Quaternion a, Quaternion b) => MathF.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) > 1f - 1e-6f;
		public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
		public bool Equals(Quaternion o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
		public override bool Equals(object o) => o is Quaternion q && Equals(q);
		public override int GetHashCode() => HashCode.Combine(x, y, z, w);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
	}

	public struct Color : IEquatable<Color> {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }
		public static Color white => new Color(1f, 1f, 1f, 1f);
		public static Color Lerp(Color a, Color b, float t) {
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}
		/// Approximate, as in Unity: equal when the RGBA difference is shorter than 1e-5.
		public static bool operator ==(Color p, Color q) { float dr = p.r - q.r, dg = p.g - q.g, db = p.b - q.b, da = p.a - q.a; return dr * dr + dg * dg + db * db + da * da < 1e-10f; }
		public static bool operator !=(Color p, Color q) => !(p == q);
		public bool Equals(Color o) => r.Equals(o.r) && g.Equals(o.g) && b.Equals(o.b) && a.Equals(o.a);
		public override bool Equals(object o) => o is Color c && Equals(c);
		public override int GetHashCode() => HashCode.Combine(r, g, b, a);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
	}

	public static class Mathf {
		public const float Infinity = float.PositiveInfinity;
		public const float Rad2Deg = 57.29578f;
		public static float Abs(float f) => MathF.Abs(f);
		/// <summary>
		/// An empty array makes Enumerable.Max throw InvalidOperationException here, unlike Unity,
		/// which returns 0.
		/// </summary>
		public static float Max(params float[] values) => System.Linq.Enumerable.Max(values);
		public static int Abs(int i) => Math.Abs(i);
		/// True when a and b differ by less than a millionth of the larger, or by a few float epsilons near zero.
		public static bool Approximately(float a, float b) => MathF.Abs(b - a) < MathF.Max(1e-6f * MathF.Max(MathF.Abs(a), MathF.Abs(b)), float.Epsilon * 8f);
		public static float Ceil(float f) => MathF.Ceiling(f);
		public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
		/// Rounds halves to the even neighbour, as Unity does.
		public static int RoundToInt(float f) => (int)MathF.Round(f);
		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
		public static float Clamp01(float v) => Clamp(v, 0f, 1f);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float MoveTowards(float current, float target, float maxDelta) => MathF.Abs(target - current) <= maxDelta ? target : current + MathF.Sign(target - current) * maxDelta;
		public static float Repeat(float t, float length) => Clamp(t - MathF.Floor(t / length) * length, 0f, length);
	}

	/// World-space axis-aligned box, kept as centre and half-size.
	public struct Bounds {
		public Vector3 center { get; set; }
		public Vector3 extents { get; set; }
		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
		public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
		public Vector3 min => center - extents;
		public Vector3 max => center + extents;
		public override string ToString() => $"Center: {center}, Extents: {extents}";
	}

	public struct Keyframe {
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	/// Keys kept in time order; Evaluate runs a cubic Hermite between neighbours from the left key's
	/// out tangent and the right key's in tangent, and holds the end values outside the keys.
	public class AnimationCurve {
		Keyframe[] k = new Keyframe[0];
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		public Keyframe[] keys {
			get => (Keyframe[])k.Clone();
			set { k = (Keyframe[])(value ?? new Keyframe[0]).Clone(); Array.Sort(k, (p, q) => p.time.CompareTo(q.time)); }
		}
		public int length => k.Length;
		public float Evaluate(float t) {
			if (k.Length == 0) return 0f;
			if (t <= k[0].time) return k[0].value;
			if (t >= k[k.Length - 1].time) return k[k.Length - 1].value;
			int i = 1;
			while (k[i].time < t) i++;
			Keyframe p = k[i - 1], q = k[i];
			float dt = q.time - p.time;
			// An infinite tangent makes the segment a step that holds the left value.
			if (float.IsInfinity(p.outTangent) || float.IsInfinity(q.inTangent)) return p.value;
			float s = (t - p.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * p.value + (s3 - 2f * s2 + s) * dt * p.outTangent
				+ (-2f * s3 + 3f * s2) * q.value + (s3 - s2) * dt * q.inTangent;
		}
	}

	/// One generator seeded the same at every start, so runs repeat.
	public static class Random {
		/// <summary>
		/// Seeded with 0 at every start, and again by Player.Reset, unlike Unity, which starts from
		/// a different seed each run.
		/// </summary>
		static System.Random rng = new System.Random(0);
		public static void InitState(int seed) { rng = new System.Random(seed); }
		/// In [0, 1], both ends included.
		public static float value => rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);
		/// Max inclusive; the ends may come in either order.
		public static float Range(float min, float max) => min + (max - min) * value;
		/// Max exclusive; min when the range is empty.
		public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
	}
}
