/*
 * Writes a Plane as a JSON object with a Vector3 Normal and a float D, and parses it back key by
 * key, leaving absent members at default.
 */
using Evergine.Mathematics;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evergine.Serialization.Converters.Mathematics
{
    [AutoRegister]
    public class PlaneJsonConverter : JsonConverter<Plane>
    {
        private const string PropertyNameNormal = "Normal";
        private const string PropertyNameD = "D";

        public override Plane Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            reader.Read();

            Plane plane = default;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();

                reader.Read();

                // Keys are matched after the naming policy is applied; under CamelCase, the JSON
                // needs "normal" and "d".
                if (options.GetPropertyNameByPolicy(PropertyNameNormal) == propertyName)
                {
                    Vector3 normal = JsonSerializer.Deserialize<Vector3>(ref reader, options);
                    plane.Normal = normal;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameD) == propertyName)
                {
                    // D is read straight from the current token, so it must be a JSON number. A
                    // string, even a numeric one, makes GetSingle throw InvalidOperationException,
                    // whatever the options say.
                    plane.D = reader.GetSingle();
                }

                // Moves past the value, whose last token the reader is on, to the next key or to
                // EndObject.
                reader.Read();
            }

            return plane;
        }

        public override void Write(Utf8JsonWriter writer, Plane value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WritePropertyWithDefaultValueSerializer(PropertyNameNormal, value.Normal, options);
            // D goes through the serializer with the options, so -3f appears as -3.
            writer.WritePropertyWithDefaultValueSerializer(PropertyNameD, value.D, options);
            writer.WriteEndObject();
        }
    }
}
