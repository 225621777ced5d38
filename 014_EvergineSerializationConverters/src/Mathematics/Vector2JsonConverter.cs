/*
 * Converts a Vector2 to and from a JSON object with float X and Y properties. Read fills a default
 * Vector2 property by property, so missing components stay 0. Write emits the components with
 * WriteNumber under the policy-adjusted names that Read matches against.
 */
using System;
using System.Text.Json;
using Evergine.Mathematics;

namespace Evergine.Serialization.Converters.Mathematics
{
    /// <summary>
    /// The custom Vector2JsonConverter
    /// </summary>
    [AutoRegister(true)]
    public class Vector2JsonConverter : System.Text.Json.Serialization.JsonConverter<Vector2>
    {
        private const string PropertyNameX = nameof(Vector2.X);
        private const string PropertyNameY = nameof(Vector2.Y);

        /// <inheritdoc />
        public override Vector2 Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            _ = reader.Read();

            Vector2 worker = default;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();
                _ = reader.Read();

                // The number is read as a float before the name is checked, so every property in
                // the object must hold a number. A string such as "1" makes GetSingle throw
                // InvalidOperationException.
                var value = reader.GetSingle();
                if (options.GetPropertyNameByPolicy(PropertyNameX) == propertyName)
                {
                    worker.X = value;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameY) == propertyName)
                {
                    worker.Y = value;
                }

                _ = reader.Read();
            }

            return worker;
        }

        /// <inheritdoc />
        public override void Write(Utf8JsonWriter writer, Vector2 value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteNumber(options.GetPropertyNameByPolicy(PropertyNameX), value.X);
            writer.WriteNumber(options.GetPropertyNameByPolicy(PropertyNameY), value.Y);
            writer.WriteEndObject();
        }
    }
}
