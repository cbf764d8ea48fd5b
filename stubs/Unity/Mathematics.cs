// Stand-in for Unity's maths library (Unity.Mathematics): float3, quaternion and the math functions
// the plugin uses, with the conversions to and from UnityEngine's Vector3 and Quaternion.
using System;
using UnityEngine;

namespace Unity.Mathematics {
    public struct float3 : IFormattable {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float a, float3 b) => new float3(a * b.x, a * b.y, a * b.z);
        public static Vector3 operator +(float3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider) =>
            $"float3({x.ToString(format, formatProvider)}f, {y.ToString(format, formatProvider)}f, {z.ToString(format, formatProvider)}f)";
    }

    public struct quaternion {
        internal float3 xyz;
        internal float w;
        public static implicit operator quaternion(Quaternion q) => new quaternion { xyz = new float3(q.x, q.y, q.z), w = q.w };
    }

    public static class math {
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float min(float a, float b) => a < b ? a : b;
        public static float abs(float a) => Math.Abs(a);

        /// <summary>The vector turned by the unit quaternion.</summary>
        public static float3 rotate(quaternion q, float3 v) {
            var t = 2 * cross(q.xyz, v);
            return v + q.w * t + cross(q.xyz, t);
        }
    }
}
