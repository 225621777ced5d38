/*
 * Converts a Color to and from a single JSON string, parsing it with Color.FromHex and writing it
 * with ToHexColorCode, so a color takes one string token rather than an object.
 */
using System;
using System.Text.Json;
using Evergine.Common.Graphics;

namespace Evergine.Serialization.Converters.Common.Graphics
{
    /// <summary>
    /// The custom ColorAsHexJsonConverter
    /// </summary>
    [AutoRegister(true)]
    public class ColorAsHexJsonConverter : System.Text.Json.Serialization.JsonConverter<Color>
    {
        /// <inheritdoc />
        public override Color Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Only a string token is accepted. A number, object or null token in this position
            // raises InvalidOperationException before any parsing is attempted.
            if (reader.TokenType != System.Text.Json.JsonTokenType.String)
            {
                throw new InvalidOperationException("Token string expected");
            }

            return Color.FromHex(reader.GetString());
        }

        /// <inheritdoc />
        public override void Write(Utf8JsonWriter writer, Color value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToHexColorCode());
        }
    }
}
