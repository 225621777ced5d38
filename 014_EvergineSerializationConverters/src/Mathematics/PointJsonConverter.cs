/*
 * Converts a Point to a JSON object of integer X and Y members, reading and writing the numbers
 * directly on the reader and writer.
 */
using Evergine.Mathematics;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evergine.Serialization.Converters.Mathematics
{
    [AutoRegister]
    public class PointJsonConverter : JsonConverter<Point>
    {
        private const string PropertyNameX = "X";
        private const string PropertyNameY = "Y";

        public override Point Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            reader.Read();

            Point point = default;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();

                reader.Read();

                // Every value, including the values of unrecognized keys, is read as an Int32
                // before the name check. Each must therefore be a whole JSON number in int range;
                // 1.5 or 3000000000 throws FormatException.
                var value = reader.GetInt32();

                // Keys are matched against the policy-converted name; with CamelCase,
                // {"x":3,"y":-2} yields Point(3, -2), and an absent key leaves 0.
                if (options.GetPropertyNameByPolicy(PropertyNameX) == propertyName)
                {
                    point.X = value;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameY) == propertyName)
                {
                    point.Y = value;
                }

                reader.Read();
            }

            return point;
        }

        public override void Write(Utf8JsonWriter writer, Point value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            // The policy is applied here because WriteNumber writes the name as given.
            writer.WriteNumber(options.GetPropertyNameByPolicy(PropertyNameX), value.X);
            writer.WriteNumber(options.GetPropertyNameByPolicy(PropertyNameY), value.Y);
            writer.WriteEndObject();
        }
    }
}
