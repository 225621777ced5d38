/*
 * Stores a Matrix4x4 as a JSON array of four row arrays, each with four floats, and reads it back
 * by position. The format is positional and carries no names, so the naming policy plays no part.
 * When this converter is in the options, BoundingFrustumJsonConverter's Matrix member takes this
 * shape.
 */
using Evergine.Mathematics;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evergine.Serialization.Converters.Mathematics
{
    [AutoRegister]
    public class Matrix4x4JsonConverter : JsonConverter<Matrix4x4>
    {
        public override Matrix4x4 Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Deserializing the nested array through the options consumes the value up to the
            // outer EndArray.
            float[][] serialized = JsonSerializer.Deserialize<float[][]>(ref reader, options);

            // serialized[r][c] maps to M(r+1)(c+1); for input whose last row is [5,6,7,1], M41 = 5
            // and M44 = 1. Fewer than four rows, or fewer than four entries in a row, throws
            // IndexOutOfRangeException; extra entries are dropped.
            return new Matrix4x4(
                    serialized[0][0], serialized[0][1], serialized[0][2], serialized[0][3],
                    serialized[1][0], serialized[1][1], serialized[1][2], serialized[1][3],
                    serialized[2][0], serialized[2][1], serialized[2][2], serialized[2][3],
                    serialized[3][0], serialized[3][1], serialized[3][2], serialized[3][3]);
        }

        public override void Write(Utf8JsonWriter writer, Matrix4x4 value, JsonSerializerOptions options)
        {
            // Rows are packed in the same order Read unpacks them, so a write followed by a read
            // returns every element to its place.
            var serialized = new float[][]
            {
                new float[]
                {
                    value.M11,
                    value.M12,
                    value.M13,
                    value.M14,
                },
                new float[]
                {
                    value.M21,
                    value.M22,
                    value.M23,
                    value.M24,
                },
                new float[]
                {
                    value.M31,
                    value.M32,
                    value.M33,
                    value.M34,
                },
                new float[]
                {
                    value.M41,
                    value.M42,
                    value.M43,
                    value.M44,
                },
            };

            // Serialized as float[][] with the same options, which gives nested arrays such as
            // [[1,0,0,0],[0,1,0,0],[0,0,1,0],[0,0,0,1]] for the identity.
            JsonSerializer.Serialize(writer, serialized, options);
        }
    }
}
