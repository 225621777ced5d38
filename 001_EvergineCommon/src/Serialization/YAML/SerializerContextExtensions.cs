using SharpYaml.Serialization;

namespace Evergine.Common.Serialization.YAML
{
    /// <summary>
    /// Context settings that carry the object a YAML document is deserialized into.
    /// </summary>
    public class InitialInstanceContextSettings : SerializerContextSettings
    {
        /// <summary>
        /// Gets or sets the object the document is deserialized into.
        /// </summary>
        public object InitialInstance { get; set; }
    }

    /// <summary>
    /// Members the engine serializers read from a <see cref="SerializerContext"/>.
    /// </summary>
    public static class SerializerContextExtensions
    {
        extension(SerializerContext context)
        {
            /// <summary>
            /// Gets the object the document is deserialized into (see
            /// <see cref="SerializerYaml.DeserializeInto{T}"/>), or null.
            /// </summary>
            public object InitialInstance => (context.ContextSettings as InitialInstanceContextSettings)?.InitialInstance;
        }
    }
}
