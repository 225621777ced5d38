/*
 * Extension methods that read and write vectors, quaternions and optional bounding boxes on binary
 * streams as runs of single-precision floats. Each Write overload emits components in the order
 * its matching Read consumes them (X, Y, Z, then W), so values round-trip only when both sides use
 * these pairs.
 */
using System.IO;
using Evergine.Mathematics;

namespace Evergine.Common
{
    public static class BinaryMathExtensions
    {
        /// <summary>
        /// C# evaluates arguments left to right, so the first float read becomes X.
        /// </summary>
        public static Vector2 ReadVector2(this BinaryReader reader) => new Vector2(reader.ReadSingle(), reader.ReadSingle());

        public static Vector3 ReadVector3(this BinaryReader reader) => new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        public static Vector4 ReadVector4(this BinaryReader reader) => new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        /// <summary>
        /// Fills an existing variable through ref rather than returning a new value.
        /// </summary>
        public static void ReadVector4(this BinaryReader reader, ref Vector4 value) => value = reader.ReadVector4();

        public static Quaternion ReadQuaternion(this BinaryReader reader) => new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        // A flag, then Min and Max when the flag is set.
        public static BoundingBox? ReadNullableBoundingBox(this BinaryReader reader)
            => reader.ReadBoolean() ? new BoundingBox(reader.ReadVector3(), reader.ReadVector3()) : (BoundingBox?)null;

        public static void Write(this BinaryWriter writer, Vector2 value)
        {
            writer.Write(value.X);
            writer.Write(value.Y);
        }

        public static void Write(this BinaryWriter writer, Vector3 value)
        {
            writer.Write(value.X);
            writer.Write(value.Y);
            writer.Write(value.Z);
        }

        public static void Write(this BinaryWriter writer, Vector4 value)
        {
            writer.Write(value.X);
            writer.Write(value.Y);
            writer.Write(value.Z);
            writer.Write(value.W);
        }

        public static void Write(this BinaryWriter writer, Quaternion value)
        {
            writer.Write(value.X);
            writer.Write(value.Y);
            writer.Write(value.Z);
            writer.Write(value.W);
        }

        /// <summary>
        /// Writes a bool flag, then Min and Max as six floats when a box is present: 1 + 24 = 25
        /// bytes for a box, 1 byte for null.
        /// </summary>
        public static void Write(this BinaryWriter writer, BoundingBox? value)
        {
            writer.Write(value.HasValue);
            if (value.HasValue)
            {
                writer.Write(value.Value.Min);
                writer.Write(value.Value.Max);
            }
        }
    }
}
