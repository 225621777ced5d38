/*
 * Fills a converter collection by scanning this assembly for JsonConverter types marked with
 * AutoRegister(true) and adding a new instance of each. ByteArrayJsonConverter carries no
 * attribute, so it has to be added separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;

namespace Evergine.Serialization.Converters
{
    public static class Extensions
    {
        public static void AddEvergineConverters(this ICollection<JsonConverter> converters)
        {
            // Activator.CreateInstance needs a public parameterless constructor. Calling this
            // method twice adds a second instance of each converter.
            foreach (JsonConverter item in typeof(Extensions).Assembly
                .GetTypes()
                .Where(type => typeof(JsonConverter).IsAssignableFrom(type))
                .Where(type => type.GetCustomAttributes(true).OfType<AutoRegisterAttribute>().FirstOrDefault()?.AutoRegister ?? false)
                .Select(type => Activator.CreateInstance(type) as JsonConverter))
            {
                converters.Add(item);
            }
        }
    }
}
