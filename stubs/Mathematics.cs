// Stand-in for Unity.Mathematics, so that Brivatia builds and runs outside Unity. It is not Unity:
// it holds only the types and members that src/, the example and the tests call, computing the real
// result. Matrices are built from columns, as in the package.
using System;

namespace Unity.Mathematics
{
    public struct bool2
    {
        public bool x, y;
        public bool2(bool x, bool y) { this.x = x; this.y = y; }
    }

    public struct bool3
    {
        public bool x, y, z;
        public bool3(bool x, bool y, bool z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct float2
    {
        public float x, y;
        public static readonly float2 zero = default;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public float2(float v) : this(v, v) { }
        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator *(float2 a, float2 b) => new float2(a.x * b.x, a.y * b.y);
        public static float2 operator /(float2 a, float2 b) => new float2(a.x / b.x, a.y / b.y);
        public static bool2 operator <(float2 a, float2 b) => new bool2(a.x < b.x, a.y < b.y);
        public static bool2 operator >(float2 a, float2 b) => new bool2(a.x > b.x, a.y > b.y);
        public static bool2 operator ==(float2 a, float2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator !=(float2 a, float2 b) => new bool2(a.x != b.x, a.y != b.y);
        public static implicit operator float2(float v) => new float2(v);
        public static implicit operator float2(int2 v) => new float2(v.x, v.y);
        public override bool Equals(object o) => o is float2 v && x == v.x && y == v.y;
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"float2({x}f, {y}f)";
    }

    public struct float3
    {
        public float x, y, z;
        public static readonly float3 zero = default;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float3(float v) : this(v, v, v) { }
        public float2 xz => new float2(x, z);
        public float this[int index]
        {
            get => index == 0 ? x : index == 1 ? y : index == 2 ? z : throw new IndexOutOfRangeException();
            set { if (index == 0) x = value; else if (index == 1) y = value; else if (index == 2) z = value; else throw new IndexOutOfRangeException(); }
        }
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float a, float3 b) => b * a;
        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
        public static bool3 operator <(float3 a, float3 b) => new bool3(a.x < b.x, a.y < b.y, a.z < b.z);
        public static bool3 operator >(float3 a, float3 b) => new bool3(a.x > b.x, a.y > b.y, a.z > b.z);
        public static bool3 operator <=(float3 a, float3 b) => new bool3(a.x <= b.x, a.y <= b.y, a.z <= b.z);
        public static bool3 operator >=(float3 a, float3 b) => new bool3(a.x >= b.x, a.y >= b.y, a.z >= b.z);
        public static implicit operator float3(int3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }

    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float4(float3 xyz, float w) : this(xyz.x, xyz.y, xyz.z, w) { }
        public float3 xyz => new float3(x, y, z);
        public static float4 operator +(float4 a, float4 b) => new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static float4 operator *(float4 a, float b) => new float4(a.x * b, a.y * b, a.z * b, a.w * b);
    }

    public struct double3
    {
        public double x, y, z;
        public double3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct int2
    {
        public int x, y;
        public static readonly int2 zero = default;
        public int2(int x, int y) { this.x = x; this.y = y; }
        public int2(int v) : this(v, v) { }
        public static int2 operator +(int2 a, int2 b) => new int2(a.x + b.x, a.y + b.y);
        public static int2 operator -(int2 a, int2 b) => new int2(a.x - b.x, a.y - b.y);
        public static bool2 operator <(int2 a, int2 b) => new bool2(a.x < b.x, a.y < b.y);
        public static bool2 operator >(int2 a, int2 b) => new bool2(a.x > b.x, a.y > b.y);
        public static bool2 operator <=(int2 a, int2 b) => new bool2(a.x <= b.x, a.y <= b.y);
        public static bool2 operator >=(int2 a, int2 b) => new bool2(a.x >= b.x, a.y >= b.y);
        public static explicit operator int2(float2 v) => new int2((int)v.x, (int)v.y);
    }

    public struct int3
    {
        public int x, y, z;
        public static readonly int3 zero = default;
        public int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public int3(int v) : this(v, v, v) { }
        public int3 zxy => new int3(z, x, y);
        public int3 yzx => new int3(y, z, x);
        public static int3 operator +(int3 a, int3 b) => new int3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static int3 operator -(int3 a, int3 b) => new int3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static bool3 operator <(int3 a, int3 b) => new bool3(a.x < b.x, a.y < b.y, a.z < b.z);
        public static bool3 operator >(int3 a, int3 b) => new bool3(a.x > b.x, a.y > b.y, a.z > b.z);
        public static bool3 operator <=(int3 a, int3 b) => new bool3(a.x <= b.x, a.y <= b.y, a.z <= b.z);
        public static bool3 operator >=(int3 a, int3 b) => new bool3(a.x >= b.x, a.y >= b.y, a.z >= b.z);
        public static explicit operator int3(float3 v) => new int3((int)v.x, (int)v.y, (int)v.z);
    }

    public struct int4
    {
        public int x, y, z, w;
        public int4(int x, int y, int z, int w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public int3 xyz => new int3(x, y, z);
    }

    public struct uint2
    {
        public uint x, y;
        public uint2(uint x, uint y) { this.x = x; this.y = y; }
        public static explicit operator uint2(float2 v) => new uint2((uint)v.x, (uint)v.y);
    }

    public struct float3x3
    {
        public float3 c0, c1, c2;
        public float3x3(float3 c0, float3 c1, float3 c2) { this.c0 = c0; this.c1 = c1; this.c2 = c2; }
        public float3x3(quaternion q) : this(math.rotate(q, new float3(1, 0, 0)), math.rotate(q, new float3(0, 1, 0)), math.rotate(q, new float3(0, 0, 1))) { }
    }

    public struct float4x4
    {
        public float4 c0, c1, c2, c3;
        public static readonly float4x4 identity = new float4x4(new float4(1, 0, 0, 0), new float4(0, 1, 0, 0), new float4(0, 0, 1, 0), new float4(0, 0, 0, 1));
        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }

        /// <summary>Translation, rotation and scale, applied as scale first, then rotation, then translation.</summary>
        public static float4x4 TRS(float3 translation, quaternion rotation, float3 scale)
        {
            float3x3 r = new float3x3(rotation);
            return new float4x4(new float4(r.c0 * scale.x, 0), new float4(r.c1 * scale.y, 0), new float4(r.c2 * scale.z, 0), new float4(translation, 1));
        }

        public static implicit operator float4x4(UnityEngine.Matrix4x4 m) => m.value;
    }

    public struct quaternion
    {
        public float4 value;
        public static readonly quaternion identity = new quaternion(0, 0, 0, 1);
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }

        /// <summary>Turns an orthonormal rotation matrix into the equivalent unit quaternion.</summary>
        public quaternion(float3x3 m)
        {
            float trace = m.c0.x + m.c1.y + m.c2.z;
            if (trace > 0)
            {
                float s = MathF.Sqrt(trace + 1) * 2;
                value = new float4((m.c1.z - m.c2.y) / s, (m.c2.x - m.c0.z) / s, (m.c0.y - m.c1.x) / s, s / 4);
            }
            else if (m.c0.x > m.c1.y && m.c0.x > m.c2.z)
            {
                float s = MathF.Sqrt(1 + m.c0.x - m.c1.y - m.c2.z) * 2;
                value = new float4(s / 4, (m.c1.x + m.c0.y) / s, (m.c2.x + m.c0.z) / s, (m.c1.z - m.c2.y) / s);
            }
            else if (m.c1.y > m.c2.z)
            {
                float s = MathF.Sqrt(1 + m.c1.y - m.c0.x - m.c2.z) * 2;
                value = new float4((m.c1.x + m.c0.y) / s, s / 4, (m.c2.y + m.c1.z) / s, (m.c2.x - m.c0.z) / s);
            }
            else
            {
                float s = MathF.Sqrt(1 + m.c2.z - m.c0.x - m.c1.y) * 2;
                value = new float4((m.c2.x + m.c0.z) / s, (m.c2.y + m.c1.z) / s, s / 4, (m.c0.y - m.c1.x) / s);
            }
        }

        public static quaternion AxisAngle(float3 axis, float angle)
        {
            // The axis is normalized here before use, unlike Unity.Mathematics, whose AxisAngle
            // uses the axis as given and expects it to be unit length; so a non-unit axis gives a
            // unit quaternion in this stub but a non-unit one in Unity.
            float3 a = math.normalize(axis) * MathF.Sin(angle / 2);
            return new quaternion(a.x, a.y, a.z, MathF.Cos(angle / 2));
        }

        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
    }

    public struct RigidTransform
    {
        public quaternion rot;
        public float3 pos;
        public RigidTransform(quaternion rotation, float3 translation) { rot = rotation; pos = translation; }
        public RigidTransform(float3x3 rotation, float3 translation) : this(new quaternion(rotation), translation) { }
    }

    /// <summary>A seeded xorshift generator: the same seed gives the same numbers.</summary>
    public struct Random
    {
        public uint state;
        /// <summary>
        /// A seed of 0 is replaced here by a fixed nonzero seed, while Unity.Mathematics treats 0
        /// as an invalid seed; Unity's constructor also advances the state once after seeding,
        /// which this stub does not.
        /// </summary>
        public Random(uint seed) { state = seed == 0 ? 0x6E624EB7u : seed; }

        /// <summary>
        /// This returns the state after the xorshift step, whereas Unity.Mathematics returns the
        /// state from before it, so one seed gives a different sequence here than in Unity.
        /// </summary>
        private uint NextState()
        {
            uint s = state;
            s ^= s << 13;
            s ^= s >> 17;
            s ^= s << 5;
            return state = s;
        }

        /// <summary>
        /// The top 24 bits of the new state are scaled into [0, 1). Unity.Mathematics instead
        /// builds its float from 23 bits through the bit pattern, so values differ from Unity's
        /// even for the same state.
        /// </summary>
        public float NextFloat() => (NextState() >> 8) * (1f / 16777216f);
        public float NextFloat(float min, float max) => min + NextFloat() * (max - min);
        public float2 NextFloat2(float2 min, float2 max) => new float2(NextFloat(min.x, max.x), NextFloat(min.y, max.y));
        /// <summary>max is exclusive; min when max is not above min.</summary>
        public int NextInt(int min, int max) => max > min ? min + (int)(NextState() % (uint)(max - min)) : min;
    }

    public static class math
    {
        public const float EPSILON = 1.1920929e-7f;
        public const float PI = 3.14159265358979f;
        public const float SQRT2 = 1.41421356237f;

        public static float abs(float x) => MathF.Abs(x);
        public static float3 abs(float3 x) => new float3(MathF.Abs(x.x), MathF.Abs(x.y), MathF.Abs(x.z));
        public static bool all(bool2 b) => b.x && b.y;
        public static bool all(bool3 b) => b.x && b.y && b.z;
        public static bool any(bool2 b) => b.x || b.y;
        public static bool any(bool3 b) => b.x || b.y || b.z;
        public static float atan2(float y, float x) => MathF.Atan2(y, x);
        public static float2 ceil(float2 x) => new float2(MathF.Ceiling(x.x), MathF.Ceiling(x.y));
        public static float clamp(float x, float a, float b) => max(a, min(b, x));
        public static float3 clamp(float3 x, float3 a, float3 b) => max(a, min(b, x));
        public static float cmax(float3 x) => max(max(x.x, x.y), x.z);
        public static float cos(float x) => MathF.Cos(x);
        public static float sin(float x) => MathF.Sin(x);
        public static float sqrt(float x) => MathF.Sqrt(x);
        public static float pow(float x, float y) => MathF.Pow(x, y);
        public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float dot(float2 a, float2 b) => a.x * b.x + a.y * b.y;
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float dot(float4 a, float4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static float lengthsq(float2 x) => dot(x, x);
        public static float lengthsq(float3 x) => dot(x, x);
        public static float length(float2 x) => MathF.Sqrt(dot(x, x));
        public static float length(float3 x) => MathF.Sqrt(dot(x, x));
        public static float length(float4 x) => MathF.Sqrt(dot(x, x));
        public static float distancesq(float2 a, float2 b) => lengthsq(a - b);
        public static float distancesq(float3 a, float3 b) => lengthsq(a - b);
        public static float distance(float2 a, float2 b) => MathF.Sqrt(lengthsq(a - b));
        public static float distance(float3 a, float3 b) => length(a - b);
        public static float3 normalize(float3 x) => x * (1f / length(x));
        public static bool3 isfinite(float3 x) => new bool3(float.IsFinite(x.x), float.IsFinite(x.y), float.IsFinite(x.z));
        public static float2 lerp(float2 a, float2 b, float t) => a + (b - a) * t;
        public static int max(int a, int b) => Math.Max(a, b);
        public static uint max(uint a, uint b) => Math.Max(a, b);
        public static float max(float a, float b) => MathF.Max(a, b);
        public static int2 max(int2 a, int2 b) => new int2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        public static float3 max(float3 a, float3 b) => new float3(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));
        public static float min(float a, float b) => MathF.Min(a, b);
        public static float3 min(float3 a, float3 b) => new float3(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));
        public static float2 saturate(float2 x) => new float2(clamp(x.x, 0, 1), clamp(x.y, 0, 1));
        public static int select(int a, int b, bool c) => c ? b : a;
        public static float select(float a, float b, bool c) => c ? b : a;
        public static float2 select(float2 a, float2 b, bool c) => c ? b : a;
        public static float3 select(float3 a, float3 b, bool3 c) => new float3(c.x ? b.x : a.x, c.y ? b.y : a.y, c.z ? b.z : a.z);

        public static float4 mul(float4x4 m, float4 v) => m.c0 * v.x + m.c1 * v.y + m.c2 * v.z + m.c3 * v.w;
        public static float4x4 mul(float4x4 a, float4x4 b) => new float4x4(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2), mul(a, b.c3));
        public static float3 transform(float4x4 m, float3 p) => mul(m, new float4(p, 1)).xyz;
        public static float3 rotate(float4x4 m, float3 d) => mul(m, new float4(d, 0)).xyz;

        public static float3 rotate(quaternion q, float3 v)
        {
            float3 u = q.value.xyz;
            float3 t = 2 * cross(u, v);
            return v + q.value.w * t + cross(u, t);
        }

        /// <summary>General 4x4 inverse by cofactors.</summary>
        public static float4x4 inverse(float4x4 m)
        {
            float[] a =
            {
                m.c0.x, m.c1.x, m.c2.x, m.c3.x,
                m.c0.y, m.c1.y, m.c2.y, m.c3.y,
                m.c0.z, m.c1.z, m.c2.z, m.c3.z,
                m.c0.w, m.c1.w, m.c2.w, m.c3.w,
            };
            var r = new float[16];
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    // The inverse holds the transposed cofactors divided by the determinant.
                    r[col * 4 + row] = Cofactor(a, row, col);
                }
            }
            float det = a[0] * r[0] + a[1] * r[4] + a[2] * r[8] + a[3] * r[12];
            for (int i = 0; i < 16; i++)
            {
                r[i] /= det;
            }
            return new float4x4(new float4(r[0], r[4], r[8], r[12]), new float4(r[1], r[5], r[9], r[13]), new float4(r[2], r[6], r[10], r[14]), new float4(r[3], r[7], r[11], r[15]));
        }

        private static float Cofactor(float[] a, int row, int col)
        {
            var m = new float[9];
            int k = 0;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    if (i != row && j != col)
                    {
                        m[k++] = a[i * 4 + j];
                    }
                }
            }
            float minor = m[0] * (m[4] * m[8] - m[5] * m[7]) - m[1] * (m[3] * m[8] - m[5] * m[6]) + m[2] * (m[3] * m[7] - m[4] * m[6]);
            return ((row + col) % 2 == 0) ? minor : -minor;
        }
    }
}
