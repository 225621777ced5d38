/*
 * Writes a Ray as a JSON object holding Position and Direction vectors, and reads it back in any
 * key order. Both vectors are serialized through the options, so the Vector3 layout matches on
 * each side.
 */
using Evergine.Mathematics;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evergine.Serialization.Converters.Mathematics
{
    [AutoRegister]
    public class RayJsonConverter : JsonConverter<Ray>
    {
        private const string PropertyNamePosition = "Position";
        private const string PropertyNameDirection = "Direction";

        public override Ray Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Steps off StartObject; an empty object reaches EndObject here and yields the default
            // ray.
            reader.Read();

            Ray ray = default;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();

                reader.Read();

                // Names are matched after the naming policy is applied; under CamelCase,
                // "position" sets Position, while "Position" is not recognized and leaves it at
                // default.
                if (options.GetPropertyNameByPolicy(PropertyNamePosition) == propertyName)
                {
                    var position = JsonSerializer.Deserialize<Vector3>(ref reader, options);
                    ray.Position = position;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameDirection) == propertyName)
                {
                    var direction = JsonSerializer.Deserialize<Vector3>(ref reader, options);
                    ray.Direction = direction;
                }

                // Advances from the vector's closing token to the next key or to EndObject.
                reader.Read();
            }

            return ray;
        }

        public override void Write(Utf8JsonWriter writer, Ray value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();

            // Each vector is first serialized to a JSON string with the options, then written raw
            // under its key.
            writer.WritePropertyWithDefaultValueSerializer(
                options.GetPropertyNameByPolicy(PropertyNamePosition),
                value.Position,
                options);
            writer.WritePropertyWithDefaultValueSerializer(
                options.GetPropertyNameByPolicy(PropertyNameDirection),
                value.Direction,
                options);

            writer.WriteEndObject();
        }
    }
}
