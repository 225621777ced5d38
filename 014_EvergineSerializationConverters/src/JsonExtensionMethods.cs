/*
 * Helpers the converters share: they name properties by the options' naming policy and write a
 * property whose value comes from the serializer.
 */
using System.Text.Json;

namespace Evergine.Serialization.Converters
{
    internal static class JsonExtensionMethods
    {
        public static string GetPropertyNameByPolicy(this JsonSerializerOptions options, string propertyName)
        {
            // A null policy keeps the name unchanged; with CamelCase, "HalfExtent" becomes
            // "halfExtent".
            return options.PropertyNamingPolicy?.ConvertName(propertyName) ?? propertyName;
        }

        public static void WritePropertyWithRawValue(this Utf8JsonWriter writer, string propertyName, string value, JsonSerializerOptions options)
        {
            writer.WritePropertyName(options.GetPropertyNameByPolicy(propertyName));
            // The value must already be complete JSON text, because WriteRawValue validates it by
            // default.
            writer.WriteRawValue(value);
        }

        public static void WritePropertyWithDefaultValueSerializer(this Utf8JsonWriter writer, string propertyName, object? value, JsonSerializerOptions options)
        {
            // The value is passed as object, so it is serialized by its runtime type with these
            // options, and any converter registered for Vector3 or Quaternion applies; null is
            // written as null.
            writer.WritePropertyWithRawValue(propertyName, JsonSerializer.Serialize(value, options), options);
        }
    }
}
