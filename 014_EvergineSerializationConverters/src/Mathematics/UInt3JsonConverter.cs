/*
 * Converts a UInt3 to and from a JSON object with unsigned X, Y and Z properties, using the same
 * property loop as the UInt2 converter with a third name. Fields absent from the input stay 0, and
 * a repeated name keeps its last value. Write emits X, Y, Z in that order under the names
 * GetPropertyNameByPolicy returns, matching what Read compares against.
 */
using System;
using System.Text.Json;
using Evergine.Mathematics;

namespace Evergine.Serialization.Converters.Mathematics
{
    /// <summary>
    /// The custom UInt3JsonConverter
    /// </summary>
    [AutoRegister(true)]
    public class UInt3JsonConverter : System.Text.Json.Serialization.JsonConverter<UInt3>
    {
        private const string PropertyNameX = nameof(UInt3.X);
        private const string PropertyNameY = nameof(UInt3.Y);
        private const string PropertyNameZ = nameof(UInt3.Z);

        /// <inheritdoc />
        public override UInt3 Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            _ = reader.Read();

            UInt3 value = default;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();
                _ = reader.Read();

                // The value is read only after a name matches, so a property whose name matches
                // none of X, Y or Z is passed over without its value being parsed.
                if (options.GetPropertyNameByPolicy(PropertyNameX) == propertyName)
                {
                    value.X = reader.GetUInt32();
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameY) == propertyName)
                {
                    value.Y = reader.GetUInt32();
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameZ) == propertyName)
                {
                    value.Z = reader.GetUInt32();
                }

                // Advances to the next property name, or to EndObject, which ends the loop.
                _ = reader.Read();
            }

            return value;
        }

        /// <inheritdoc />
        public override void Write(Utf8JsonWriter writer, UInt3 value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();

            writer.WritePropertyWithDefaultValueSerializer(options.GetPropertyNameByPolicy(PropertyNameX), value.X, options);
            writer.WritePropertyWithDefaultValueSerializer(options.GetPropertyNameByPolicy(PropertyNameY), value.Y, options);
            writer.WritePropertyWithDefaultValueSerializer(options.GetPropertyNameByPolicy(PropertyNameZ), value.Z, options);

            writer.WriteEndObject();
        }
    }
}
