/*
 * Writes a Byte4 as a JSON object of four numeric members, X, Y, Z and W, and reads it back member
 * by member. Unlike the vector-valued converters, values are read and written as plain numbers
 * directly on the reader and writer, without going through the serializer.
 */
using Evergine.Mathematics;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evergine.Serialization.Converters.Mathematics
{
    [AutoRegister]
    public class Byte4JsonConverter : JsonConverter<Byte4>
    {
        private const string PropertyNameX = "X";
        private const string PropertyNameY = "Y";
        private const string PropertyNameZ = "Z";
        private const string PropertyNameW = "W";

        public override Byte4 Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            reader.Read();

            Byte4 color = default;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();

                reader.Read();

                // The value is read before the name is checked, so every member's value, known or
                // not, must be a JSON number from 0 to 255. A value of 256 or 1.5 makes GetByte
                // throw FormatException, and a string makes it throw InvalidOperationException.
                var value = reader.GetByte();

                // Keys are compared after the naming policy is applied. A key matching none of the
                // four is read but discarded, and a missing key leaves that byte at 0.
                if (options.GetPropertyNameByPolicy(PropertyNameX) == propertyName)
                {
                    color.X = value;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameY) == propertyName)
                {
                    color.Y = value;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameZ) == propertyName)
                {
                    color.Z = value;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameW) == propertyName)
                {
                    color.W = value;
                }

                // Moves from the single number token to the next key or to EndObject.
                reader.Read();
            }

            return color;
        }

        public override void Write(Utf8JsonWriter writer, Byte4 value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            // Each name goes through the naming policy here because WriteNumber writes the name as
            // given; with CamelCase, X is written as "x".
            writer.WriteNumber(options.GetPropertyNameByPolicy(PropertyNameX), value.X);
            writer.WriteNumber(options.GetPropertyNameByPolicy(PropertyNameY), value.Y);
            writer.WriteNumber(options.GetPropertyNameByPolicy(PropertyNameZ), value.Z);
            writer.WriteNumber(options.GetPropertyNameByPolicy(PropertyNameW), value.W);
            writer.WriteEndObject();
        }
    }
}
