/*
 * Converts a RectangleF to a JSON object of float X, Y, Width and Height members. Read gathers the
 * four numbers in locals and builds the rectangle with its constructor after the closing brace, so
 * keys may come in any order. Write serializes each float through the options and writes it raw.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Evergine.Mathematics;

namespace Evergine.Serialization.Converters.Mathematics
{
    [AutoRegister]
    public class RectangleFJsonConverter : JsonConverter<RectangleF>
    {
        private const string PropertyNameX = "X";
        private const string PropertyNameY = "Y";
        private const string PropertyNameWidth = "Width";
        private const string PropertyNameHeight = "Height";

        public override RectangleF Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Moves off StartObject; an empty object ends the loop at once and gives an all-zero
            // rectangle.
            reader.Read();

            // Each value starts at 0, so an absent key gives 0; under a null policy,
            // {"X":1.5,"Width":4} yields RectangleF(1.5, 0, 4, 0).
            float x = 0;
            float y = 0;
            float width = 0;
            float height = 0;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();

                reader.Read();

                // Keys are compared ordinally with the policy-converted names; a repeated key
                // overwrites the earlier number.
                if (options.GetPropertyNameByPolicy(PropertyNameX) == propertyName)
                {
                    // Values are taken directly from the number token, so a quoted number such as
                    // "1.5" makes GetSingle throw InvalidOperationException, whatever the options
                    // say.
                    x = reader.GetSingle();
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameY) == propertyName)
                {
                    y = reader.GetSingle();
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameWidth) == propertyName)
                {
                    width = reader.GetSingle();
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameHeight) == propertyName)
                {
                    height = reader.GetSingle();
                }

                // Moves from the number token to the next key or to EndObject.
                reader.Read();
            }

            return new RectangleF(x, y, width, height);
        }

        public override void Write(Utf8JsonWriter writer, RectangleF value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            // Each float is serialized with the options, so 0.5f is written as 0.5.
            writer.WritePropertyWithDefaultValueSerializer(options.GetPropertyNameByPolicy(PropertyNameX), value.X, options);
            writer.WritePropertyWithDefaultValueSerializer(options.GetPropertyNameByPolicy(PropertyNameY), value.Y, options);
            writer.WritePropertyWithDefaultValueSerializer(options.GetPropertyNameByPolicy(PropertyNameWidth), value.Width, options);
            writer.WritePropertyWithDefaultValueSerializer(options.GetPropertyNameByPolicy(PropertyNameHeight), value.Height, options);

            writer.WriteEndObject();
        }
    }
}
