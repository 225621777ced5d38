/*
 * Stores a RayStep as a JSON object with Origin and Terminus vectors. On read, both ends are
 * collected first and the step is constructed from them afterwards.
 */
using Evergine.Mathematics;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evergine.Serialization.Converters.Mathematics
{
    [AutoRegister]
    public class RayStepJsonConverter : JsonConverter<RayStep>
    {
        private const string PropertyNameOrigin = "Origin";
        private const string PropertyNameTerminus = "Terminus";

        public override RayStep Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            reader.Read();

            // These are locals rather than fields on a default RayStep because the value is built
            // by its constructor once both ends are known; a missing end stays at the default
            // vector.
            Vector3 origin = default;
            Vector3 terminus = default;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();

                reader.Read();

                if (options.GetPropertyNameByPolicy(PropertyNameOrigin) == propertyName)
                {
                    // A repeated Origin or Terminus key replaces the earlier vector.
                    origin = JsonSerializer.Deserialize<Vector3>(ref reader, options);
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameTerminus) == propertyName)
                {
                    terminus = JsonSerializer.Deserialize<Vector3>(ref reader, options);
                }

                // Moves from the vector's last token to the next key or to EndObject.
                reader.Read();
            }

            // Construction happens after the loop, so the result is the same whichever key came
            // first.
            return new RayStep(origin, terminus);
        }

        public override void Write(Utf8JsonWriter writer, RayStep value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();

            // Write emits Origin and then Terminus, each serialized with the options and written
            // raw.
            writer.WritePropertyWithDefaultValueSerializer(
                options.GetPropertyNameByPolicy(PropertyNameOrigin),
                value.Origin,
                options);
            writer.WritePropertyWithDefaultValueSerializer(
                options.GetPropertyNameByPolicy(PropertyNameTerminus),
                value.Terminus,
                options);
            writer.WriteEndObject();
        }
    }
}
