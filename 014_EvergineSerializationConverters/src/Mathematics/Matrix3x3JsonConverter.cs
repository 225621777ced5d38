/*
 * Serializes a Matrix3x3 as a JSON array of three row arrays in row-major order, and rebuilds it
 * by indexing the jagged array read back.
 */
using Evergine.Mathematics;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evergine.Serialization.Converters.Mathematics
{
    [AutoRegister]
    public class Matrix3x3JsonConverter : JsonConverter<Matrix3x3>
    {
        public override Matrix3x3 Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // The whole nested array is read through the options, leaving the reader on the outer
            // EndArray, where a converter must end.
            float[][] serialized = JsonSerializer.Deserialize<float[][]>(ref reader, options);

            // Element [r][c] becomes M(r+1)(c+1), so [[1,2,3],[4,5,6],[7,8,9]] gives M12 = 2 and
            // M31 = 7. Rows or columns shorter than three throw IndexOutOfRangeException, and
            // extra entries are ignored.
            return new Matrix3x3(
                    serialized[0][0], serialized[0][1], serialized[0][2],
                    serialized[1][0], serialized[1][1], serialized[1][2],
                    serialized[2][0], serialized[2][1], serialized[2][2]);
        }

        public override void Write(Utf8JsonWriter writer, Matrix3x3 value, JsonSerializerOptions options)
        {
            // Rows hold M11..M13, M21..M23 and M31..M33, matching the indices Read uses.
            var serialized = new float[][]
            {
                new float[]
                {
                    value.M11,
                    value.M12,
                    value.M13,
                },
                new float[]
                {
                    value.M21,
                    value.M22,
                    value.M23,
                },
                new float[]
                {
                    value.M31,
                    value.M32,
                    value.M33,
                },
            };

            JsonSerializer.Serialize(writer, serialized, options);
        }
    }
}
