/*
 * Converts a BoundingBox to and from a JSON object with Min and Max members. Each member is a
 * Vector3 written and read through the same options, so any Vector3 converter those options hold
 * decides the nested shape. Names go through the options' naming policy on both sides, which keeps
 * Read and Write consistent.
 */
using Evergine.Mathematics;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evergine.Serialization.Converters.Mathematics
{
    [AutoRegister]
    public class BoundigBoxJsonConverter : JsonConverter<BoundingBox>
    {
        private const string PropertyNameMin = "Min";
        private const string PropertyNameMax = "Max";

        public override BoundingBox Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Moves from StartObject onto the first property name; for an empty object this lands
            // on EndObject and the default box is returned.
            reader.Read();

            BoundingBox boudingBox = default;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();

                reader.Read();

                // Names are compared ordinally after the naming policy is applied; with CamelCase,
                // "min" matches and "Min" does not. A missing key leaves that corner at default,
                // and a repeated key keeps its last value.
                if (options.GetPropertyNameByPolicy(PropertyNameMin) == propertyName)
                {
                    Vector3 min = JsonSerializer.Deserialize<Vector3>(ref reader, options);
                    boudingBox.Min = min;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameMax) == propertyName)
                {
                    Vector3 max = JsonSerializer.Deserialize<Vector3>(ref reader, options);
                    boudingBox.Max = max;
                }

                // Deserialize leaves the reader on the value's last token, so this step moves to
                // the next property name or to EndObject.
                reader.Read();
            }

            return boudingBox;
        }

        public override void Write(Utf8JsonWriter writer, BoundingBox value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WritePropertyWithDefaultValueSerializer(PropertyNameMin, value.Min, options);
            writer.WritePropertyWithDefaultValueSerializer(PropertyNameMax, value.Max, options);
            writer.WriteEndObject();
        }
    }
}
