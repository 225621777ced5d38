/*
 * Maps a RayHit3D to a JSON object with Location and Normal vectors and a float T. Read sets each
 * field on a default value as its recognized key arrives. Vectors are handed to the options'
 * Vector3 handling, while T is read directly from the number token.
 */
using Evergine.Mathematics;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evergine.Serialization.Converters.Mathematics
{
    [AutoRegister]
    public class RayHit3DJsonConverter : JsonConverter<RayHit3D>
    {
        private const string PropertyNameLocation = "Location";
        private const string PropertyNameNormal = "Normal";
        private const string PropertyNameT = "T";

        public override RayHit3D Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Steps off StartObject onto the first key, or onto EndObject for an empty object.
            reader.Read();

            RayHit3D rayHit = default;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();

                reader.Read();

                // An object missing all three keys returns a default hit with T = 0; a repeated
                // key overwrites the earlier value.
                if (options.GetPropertyNameByPolicy(PropertyNameLocation) == propertyName)
                {
                    Vector3 location = JsonSerializer.Deserialize<Vector3>(ref reader, options);
                    rayHit.Location = location;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameNormal) == propertyName)
                {
                    Vector3 normal = JsonSerializer.Deserialize<Vector3>(ref reader, options);
                    rayHit.Normal = normal;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameT) == propertyName)
                {
                    // T must be a JSON number token; GetSingle throws InvalidOperationException on
                    // a string, whatever the options say.
                    rayHit.T = reader.GetSingle();
                }

                // Moves from the last token of the value to the next key or to EndObject.
                reader.Read();
            }

            return rayHit;
        }

        public override void Write(Utf8JsonWriter writer, RayHit3D value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();

            // Location is serialized with the same options Read deserializes it with, so both
            // sides use the same Vector3 shape.
            writer.WritePropertyWithDefaultValueSerializer(
            options.GetPropertyNameByPolicy(PropertyNameLocation),
            value.Location,
            options);
            writer.WritePropertyWithDefaultValueSerializer(
                options.GetPropertyNameByPolicy(PropertyNameNormal),
                value.Normal,
                options);
            writer.WritePropertyWithDefaultValueSerializer(
                options.GetPropertyNameByPolicy(PropertyNameT),
                value.T,
                options);
            writer.WriteEndObject();
        }
    }
}
