/*
 * Converts a Vector4 to and from a JSON object with float X, Y, Z and W properties. Read walks the
 * properties until EndObject, reading each value as a float and assigning it to the component
 * whose policy-adjusted name matches. It starts from a default Vector4, so unlisted components are
 * 0. Write emits all four components in X, Y, Z, W order, so its output carries every component.
 */
using System;
using System.Text.Json;
using Evergine.Mathematics;

namespace Evergine.Serialization.Converters.Mathematics
{
    /// <summary>
    /// The custom Vector4JsonConverter
    /// </summary>
    [AutoRegister(true)]
    public class Vector4JsonConverter : System.Text.Json.Serialization.JsonConverter<Vector4>
    {
        private const string PropertyNameX = nameof(Vector4.X);
        private const string PropertyNameY = nameof(Vector4.Y);
        private const string PropertyNameZ = nameof(Vector4.Z);
        private const string PropertyNameW = nameof(Vector4.W);

        /// <inheritdoc />
        public override Vector4 Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            _ = reader.Read();

            Vector4 worker = default;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();
                _ = reader.Read();

                // GetSingle runs for each property, so even a property outside X, Y, Z and W must
                // hold a number or the read fails.
                var value = reader.GetSingle();
                if (options.GetPropertyNameByPolicy(PropertyNameX) == propertyName)
                {
                    worker.X = value;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameY) == propertyName)
                {
                    worker.Y = value;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameZ) == propertyName)
                {
                    worker.Z = value;
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameW) == propertyName)
                {
                    worker.W = value;
                }

                // Steps past the value to the next property name or to EndObject. Without this
                // step the loop would call GetString on a number token, which throws.
                _ = reader.Read();
            }

            return worker;
        }

        /// <inheritdoc />
        public override void Write(Utf8JsonWriter writer, Vector4 value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteNumber(options.GetPropertyNameByPolicy(PropertyNameX), value.X);
            writer.WriteNumber(options.GetPropertyNameByPolicy(PropertyNameY), value.Y);
            writer.WriteNumber(options.GetPropertyNameByPolicy(PropertyNameZ), value.Z);
            writer.WriteNumber(options.GetPropertyNameByPolicy(PropertyNameW), value.W);
            writer.WriteEndObject();
        }
    }
}
