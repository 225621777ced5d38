/*
 * Converts a Spline to and from a JSON object holding four Vector3 members, A, B, C and D. Read
 * collects each member into a local that starts at Vector3.Zero and hands the nested object to
 * JsonSerializer with the same options. It builds the Spline only once the object ends. Write
 * emits A to D under the names GetPropertyNameByPolicy returns, which are the same names Read
 * compares against.
 */
using System;
using System.Text.Json;
using Evergine.Mathematics;

namespace Evergine.Serialization.Converters.Mathematics
{
    /// <summary>
    /// The custom SplineJsonConverter
    /// </summary>
    [AutoRegister(true)]
    public class SplineJsonConverter : System.Text.Json.Serialization.JsonConverter<Spline>
    {
        private const string PropertyNameA = nameof(Spline.A);
        private const string PropertyNameB = nameof(Spline.B);
        private const string PropertyNameC = nameof(Spline.C);
        private const string PropertyNameD = nameof(Spline.D);

        /// <inheritdoc />
        public override Spline Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            _ = reader.Read();

            var a = Vector3.Zero;
            var b = Vector3.Zero;
            var c = Vector3.Zero;
            var d = Vector3.Zero;

            while (reader.TokenType != JsonTokenType.EndObject)
            {
                var propertyName = reader.GetString();
                // Moves from the property name onto the value's first token, which is where
                // JsonSerializer.Deserialize expects the reader to begin.
                _ = reader.Read();

                if (options.GetPropertyNameByPolicy(PropertyNameA) == propertyName)
                {
                    // Deserialize consumes the whole nested object and leaves the reader on its
                    // last token. The Read at the bottom of the loop then steps to the next
                    // property name.
                    a = JsonSerializer.Deserialize<Vector3>(ref reader, options);
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameB) == propertyName)
                {
                    b = JsonSerializer.Deserialize<Vector3>(ref reader, options);
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameC) == propertyName)
                {
                    c = JsonSerializer.Deserialize<Vector3>(ref reader, options);
                }
                else if (options.GetPropertyNameByPolicy(PropertyNameD) == propertyName)
                {
                    d = JsonSerializer.Deserialize<Vector3>(ref reader, options);
                }

                _ = reader.Read();
            }

            // Members missing from the input reach the constructor as Vector3.Zero, and a repeated
            // name keeps its last value.
            return new Spline(a, b, c, d);
        }

        /// <inheritdoc />
        public override void Write(Utf8JsonWriter writer, Spline value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();

            writer.WritePropertyWithDefaultValueSerializer(options.GetPropertyNameByPolicy(PropertyNameA), value.A, options);
            writer.WritePropertyWithDefaultValueSerializer(options.GetPropertyNameByPolicy(PropertyNameB), value.B, options);
            writer.WritePropertyWithDefaultValueSerializer(options.GetPropertyNameByPolicy(PropertyNameC), value.C, options);
            writer.WritePropertyWithDefaultValueSerializer(options.GetPropertyNameByPolicy(PropertyNameD), value.D, options);

            writer.WriteEndObject();
        }
    }
}
