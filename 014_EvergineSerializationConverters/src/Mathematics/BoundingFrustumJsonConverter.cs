/*
 * Stores a BoundingFrustum as a JSON object holding only its Matrix, serialized through the
 * options, and rebuilds the frustum from that matrix on read.
 */
using Evergine.Mathematics;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evergine.Serialization.Converters.Mathematics
{
    [AutoRegister]
    public class BoundingFrustumJsonConverter : JsonConverter<BoundingFrustum>
    {
        private const string PropertyNameMatrix = "Matrix";

        public override BoundingFrustum Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            reader.Read();

            // Kept as a local because the frustum is constructed once, after the loop; with no
            // Matrix key, the frustum is built from a default matrix.
            Matrix4x4 matrix = default;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();

                reader.Read();

                if (options.GetPropertyNameByPolicy(PropertyNameMatrix) == propertyName)
                {
                    matrix = JsonSerializer.Deserialize<Matrix4x4>(ref reader, options);
                }

                // Steps past the matrix value to the next key or EndObject; keys other than the
                // policy-named Matrix are not read into the matrix.
                reader.Read();
            }

            return new BoundingFrustum(matrix);
        }

        public override void Write(Utf8JsonWriter writer, BoundingFrustum value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WritePropertyWithDefaultValueSerializer(PropertyNameMatrix, value.Matrix, options);
            writer.WriteEndObject();
        }
    }
}
