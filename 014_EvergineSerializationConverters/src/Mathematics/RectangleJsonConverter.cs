/*
 * Maps a Rectangle to a JSON object of integer X, Y, Width and Height members. Read collects the
 * four values in locals and constructs the rectangle after reaching EndObject, so key order does
 * not matter and absent keys count as 0. Write serializes each int through the options.
 */
using Evergine.Mathematics;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evergine.Serialization.Converters.Mathematics
{
    [AutoRegister]
    public class RectangleJsonConverter : JsonConverter<Rectangle>
    {
        private const string PropertyNameX = "X";
        private const string PropertyNameY = "Y";
        private const string PropertyNameWidth = "Width";
        private const string PropertyNameHeight = "Height";

        public override Rectangle Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            reader.Read();

            // Under a null policy, {"X":10,"Y":20,"Width":30} gives Rectangle(10, 20, 30, 0).
            int x = 0;
            int y = 0;
            int width = 0;
            int height = 0;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();

                reader.Read();

                // Keys are compared with the policy-converted names; a key that matches none of
                // the four is left unread and a repeated key overwrites the earlier value.
                if (options.GetPropertyNameByPolicy(PropertyNameX) == propertyName)
                {
                    // Only the matched key's value is read, and it must be a whole JSON number in
                    // int range; 2.5 throws FormatException and a string throws
                    // InvalidOperationException. Unlike PointJsonConverter, the value of an
                    // unrecognized key is not read as a number.
                    x = reader.GetInt32();
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameY) == propertyName)
                {
                    y = reader.GetInt32();
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameWidth) == propertyName)
                {
                    width = reader.GetInt32();
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameHeight) == propertyName)
                {
                    height = reader.GetInt32();
                }

                // Moves from the number token to the next key or to EndObject.
                reader.Read();
            }

            // Because the constructor is called after the loop, a partial object still yields a
            // rectangle, with 0 for each missing member.
            return new Rectangle(x, y, width, height);
        }

        public override void Write(Utf8JsonWriter writer, Rectangle value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            // Each int is serialized with the options and written raw, so Read receives it back as
            // a plain number.
            writer.WritePropertyWithDefaultValueSerializer(options.GetPropertyNameByPolicy(PropertyNameX), value.X, options);
            writer.WritePropertyWithDefaultValueSerializer(options.GetPropertyNameByPolicy(PropertyNameY), value.Y, options);
            writer.WritePropertyWithDefaultValueSerializer(options.GetPropertyNameByPolicy(PropertyNameWidth), value.Width, options);
            writer.WritePropertyWithDefaultValueSerializer(options.GetPropertyNameByPolicy(PropertyNameHeight), value.Height, options);

            writer.WriteEndObject();
        }
    }
}
