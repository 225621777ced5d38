/*
 * Converts a UInt2 to and from a JSON object with unsigned X and Y properties. Read starts from a
 * default UInt2 and fills each field whose name matches the policy-adjusted X or Y, so an empty
 * object yields (0, 0). Write emits X then Y under those same names.
 */
using System;
using System.Text.Json;
using Evergine.Mathematics;

namespace Evergine.Serialization.Converters.Mathematics
{
    /// <summary>
    /// The custom UInt2JsonConverter
    /// </summary>
    [AutoRegister(true)]
    public class UInt2JsonConverter : System.Text.Json.Serialization.JsonConverter<UInt2>
    {
        private const string PropertyNameX = nameof(UInt2.X);
        private const string PropertyNameY = nameof(UInt2.Y);

        /// <inheritdoc />
        public override UInt2 Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Steps from StartObject to the first property name. Each loop pass then reads a name,
            // moves to its value, and moves again to the next name or to EndObject.
            _ = reader.Read();

            UInt2 value = default;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();
                _ = reader.Read();

                if (options.GetPropertyNameByPolicy(PropertyNameX) == propertyName)
                {
                    // GetUInt32 throws FormatException for a negative or fractional number such as
                    // -1 or 1.5.
                    value.X = reader.GetUInt32();
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameY) == propertyName)
                {
                    value.Y = reader.GetUInt32();
                }

                _ = reader.Read();
            }

            return value;
        }

        /// <inheritdoc />
        public override void Write(Utf8JsonWriter writer, UInt2 value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();

            writer.WritePropertyWithDefaultValueSerializer(options.GetPropertyNameByPolicy(PropertyNameX), value.X, options);
            writer.WritePropertyWithDefaultValueSerializer(options.GetPropertyNameByPolicy(PropertyNameY), value.Y, options);

            writer.WriteEndObject();
        }
    }
}
