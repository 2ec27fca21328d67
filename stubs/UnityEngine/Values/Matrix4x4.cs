// Stand-in for the Unity engine (UnityEngine): the Matrix4x4 value type (column vectors, as in Unity).
using System;

namespace UnityEngine
{
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public static Matrix4x4 zero => new Matrix4x4();

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 r = q * Vector3.right * s.x, u = q * Vector3.up * s.y, f = q * Vector3.forward * s.z;
            return new Matrix4x4
            {
                m00 = r.x, m10 = r.y, m20 = r.z,
                m01 = u.x, m11 = u.y, m21 = u.z,
                m02 = f.x, m12 = f.y, m22 = f.z,
                m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1f,
            };
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            return From(System.Numerics.Matrix4x4.Multiply(a.ToNumerics(), b.ToNumerics()));
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);

        public Matrix4x4 inverse
        {
            get
            {
                // A singular matrix gives zero, as in Unity.
                return System.Numerics.Matrix4x4.Invert(ToNumerics(), out System.Numerics.Matrix4x4 b) ? From(b) : zero;
            }
        }

        // The same numbers in System.Numerics (element Mrc is mrc), whose product and inverse are the plain matrix ones.
        private System.Numerics.Matrix4x4 ToNumerics()
        {
            return new System.Numerics.Matrix4x4(m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33);
        }

        private static Matrix4x4 From(System.Numerics.Matrix4x4 b)
        {
            return new Matrix4x4 { m00 = b.M11, m01 = b.M12, m02 = b.M13, m03 = b.M14, m10 = b.M21, m11 = b.M22, m12 = b.M23, m13 = b.M24, m20 = b.M31, m21 = b.M32, m22 = b.M33, m23 = b.M34, m30 = b.M41, m31 = b.M42, m32 = b.M43, m33 = b.M44 };
        }
    }
}
