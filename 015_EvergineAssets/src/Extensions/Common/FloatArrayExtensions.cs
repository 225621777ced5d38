using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Common.Extensions
{
    /// <summary>
    /// Conversions from the plain float arrays of model files (glTF) to engine types.
    /// </summary>
    public static class FloatArrayExtensions
    {
        /// <summary>
        /// The array is column-major with the translation in elements 12 to 14, which is the
        /// element order of the row-vector matrix, so it is copied as it is.
        /// </summary>
        public static Matrix4x4 ToEvergineMatrix(this float[] m)
        {
            return new Matrix4x4(
                m[0], m[1], m[2], m[3],
                m[4], m[5], m[6], m[7],
                m[8], m[9], m[10], m[11],
                m[12], m[13], m[14], m[15]);
        }

        public static Vector3 ToEvergineVector3(this float[] v)
        {
            return new Vector3(v[0], v[1], v[2]);
        }

        /// <summary>
        /// The rotation is stored as x, y, z, w.
        /// </summary>
        public static Quaternion ToEvergineQuaternion(this float[] q)
        {
            return new Quaternion(q[0], q[1], q[2], q[3]);
        }

        /// <summary>
        /// Three values (an emissive factor) get an opaque alpha.
        /// </summary>
        public static LinearColor ToLinearColor(this float[] c)
        {
            return new LinearColor(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1);
        }
    }
}
