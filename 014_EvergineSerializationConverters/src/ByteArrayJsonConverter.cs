using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evergine.Serialization.Converters
{
    /// <inheritdoc />
    /// <remarks>
    /// This converter is tricky for Saved/Loaded entities, byte array will be deserialized like an array of ints, so
    /// if there are asset handles, you will get wrong values in your entities <see cref="string"/> instead of a byte array.
    /// The workaround is to do it explicitly, registering this converter in the Json Converters sets.
    /// </remarks>
    public class ByteArrayJsonConverter : JsonConverter<byte[]?>
    {
        /// <summary>
        /// The reader must sit on the array start; anything else, including a JSON null, throws
        /// instead of returning null.
        /// </summary>
        public override byte[]? Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartArray)
            {
                throw new InvalidOperationException("Expected array start");
            }

            // The options are not passed on, so a byte array is read as a plain list of numbers
            // with default settings.
            return JsonSerializer.Deserialize<List<byte>>(ref reader)?.ToArray();
        }

        public override void Write(
            Utf8JsonWriter writer,
            byte[]? value,
            JsonSerializerOptions options)
        {
            // Written through the options as a sequence of bytes, so the output is a JSON array of
            // numbers.
            JsonSerializer.Serialize<IEnumerable<byte>?>(writer, value, options);
        }
    }
}
