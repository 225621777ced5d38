/*
 * Maps a BoundingSphere to a JSON object with a Vector3 Center and a float Radius. The keys use
 * the options' naming policy and the values use the options' serializers.
 */
using Evergine.Mathematics;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evergine.Serialization.Converters.Mathematics
{
    [AutoRegister]
    public class BoundingSphereJsonConverter : JsonConverter<BoundingSphere>
    {
        private const string PropertyNameCenter = "Center";
        private const string PropertyNameRadius = "Radius";

        public override BoundingSphere Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            reader.Read();

            BoundingSphere boundingSphere = default;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();

                reader.Read();

                // An empty object, or one without Center, leaves the center at default; a repeated
                // key overwrites the earlier value.
                if (options.GetPropertyNameByPolicy(PropertyNameCenter) == propertyName)
                {
                    Vector3 center = JsonSerializer.Deserialize<Vector3>(ref reader, options);
                    boundingSphere.Center = center;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameRadius) == propertyName)
                {
                    // Radius goes through JsonSerializer with the options instead of being read
                    // from the token directly, so number handling set in the options, such as
                    // reading quoted numbers, applies.
                    float radius = JsonSerializer.Deserialize<float>(ref reader, options);
                    boundingSphere.Radius = radius;
                }

                // Moves from the value's last token to the next key or to EndObject.
                reader.Read();
            }

            return boundingSphere;
        }

        public override void Write(Utf8JsonWriter writer, BoundingSphere value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WritePropertyWithDefaultValueSerializer(PropertyNameCenter, value.Center, options);
            // Radius is serialized to text with the options and written raw, so 2.5f appears as
            // 2.5.
            writer.WritePropertyWithDefaultValueSerializer(PropertyNameRadius, value.Radius, options);
            writer.WriteEndObject();
        }
    }
}
