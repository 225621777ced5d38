/*
 * Reads and writes a BoundingOrientedBox as a JSON object with Center, HalfExtent and Orientation
 * members. Center and HalfExtent go through the options as Vector3, and Orientation goes through
 * them as Quaternion. The nested layout therefore follows whichever converters the options hold
 * for those types, for example the Vector4-shaped output of QuaternionJsonConverter when it is
 * registered.
 */
using Evergine.Mathematics;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evergine.Serialization.Converters.Mathematics
{
    [AutoRegister]
    public class BoundingOrientedBoxJsonConverter : JsonConverter<BoundingOrientedBox>
    {
        private const string PropertyNameCenter = "Center";
        private const string PropertyNameHalfExtent = "HalfExtent";
        private const string PropertyNameOrientation = "Orientation";

        public override BoundingOrientedBox Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            reader.Read();

            // Fields are set in place on a default value, so keys may arrive in any order and an
            // absent key leaves its field at default.
            BoundingOrientedBox boudingBox = default;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();

                reader.Read();

                // Each key is matched against the policy-converted constant; with CamelCase,
                // "halfExtent" selects HalfExtent, and a repeated key keeps its last value.
                if (options.GetPropertyNameByPolicy(PropertyNameCenter) == propertyName)
                {
                    Vector3 center = JsonSerializer.Deserialize<Vector3>(ref reader, options);
                    boudingBox.Center = center;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameHalfExtent) == propertyName)
                {
                    Vector3 halfExtent = JsonSerializer.Deserialize<Vector3>(ref reader, options);
                    boudingBox.HalfExtent = halfExtent;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameOrientation) == propertyName)
                {
                    Quaternion orientation = JsonSerializer.Deserialize<Quaternion>(ref reader, options);
                    boudingBox.Orientation = orientation;
                }

                // Advances off the last token of the value just read, onto the next property name
                // or onto EndObject, which ends the loop.
                reader.Read();
            }

            return boudingBox;
        }

        public override void Write(Utf8JsonWriter writer, BoundingOrientedBox value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            // Write uses a fixed order, but Read does not depend on it.
            writer.WritePropertyWithDefaultValueSerializer(PropertyNameCenter, value.Center, options);
            writer.WritePropertyWithDefaultValueSerializer(PropertyNameHalfExtent, value.HalfExtent, options);
            writer.WritePropertyWithDefaultValueSerializer(PropertyNameOrientation, value.Orientation, options);
            writer.WriteEndObject();
        }
    }
}
