/*
 * Converts a Color to and from a JSON object with one numeric property per channel. Read walks the
 * object one name/value pair at a time and compares each name with the GetPropertyNameByPolicy
 * result for R, G, B and A. It stores the byte into a default Color, so absent channels stay 0 and
 * a repeated name keeps its last value. Write emits the channels in R, G, B, A order.
 */
using System;
using System.Text.Json;
using Evergine.Common.Graphics;

namespace Evergine.Serialization.Converters.Common.Graphics
{
    /// <summary>
    /// The custom ColorJsonConverter
    /// </summary>
    public class ColorJsonConverter : System.Text.Json.Serialization.JsonConverter<Color>
    {
        private const string PropertyNameR = nameof(Color.R);
        private const string PropertyNameG = nameof(Color.G);
        private const string PropertyNameB = nameof(Color.B);
        private const string PropertyNameA = nameof(Color.A);

        /// <inheritdoc />
        public override Color Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // The reader must sit on the object's StartObject. This step moves it onto the first
            // property name, or straight onto EndObject for an empty object, which then returns
            // default.
            _ = reader.Read();

            Color worker = default;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();
                _ = reader.Read();
                // The value is read as a byte before its name is matched, so every property, known
                // or not, must hold a number from 0 to 255. For example, 300 makes GetByte throw
                // FormatException.
                var value = reader.GetByte();

                if (options.GetPropertyNameByPolicy(PropertyNameR) == propertyName)
                {
                    worker.R = value;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameG) == propertyName)
                {
                    worker.G = value;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameB) == propertyName)
                {
                    worker.B = value;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameA) == propertyName)
                {
                    worker.A = value;
                }

                _ = reader.Read();
            }

            return worker;
        }

        /// <inheritdoc />
        public override void Write(Utf8JsonWriter writer, Color value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WritePropertyWithDefaultValueSerializer(nameof(value.R), value.R, options);
            writer.WritePropertyWithDefaultValueSerializer(nameof(value.G), value.G, options);
            writer.WritePropertyWithDefaultValueSerializer(nameof(value.B), value.B, options);
            writer.WritePropertyWithDefaultValueSerializer(nameof(value.A), value.A, options);
            writer.WriteEndObject();
        }
    }
}
