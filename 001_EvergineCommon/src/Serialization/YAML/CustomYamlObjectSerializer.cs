using System;
using SharpYaml.Serialization;
using SharpYaml.Serialization.Serializers;

namespace Evergine.Common.Serialization.YAML
{
    /// <summary>
    /// Base of the custom YAML serializers of an object type. Every non-abstract subclass found in
    /// the loaded assemblies is registered by <see cref="SerializerYaml"/>.
    /// </summary>
    public abstract class CustomYamlObjectSerializer : ObjectSerializer
    {
        /// <summary>
        /// Gets the type handled by this serializer.
        /// </summary>
        public abstract Type Type { get; }

        /// <summary>
        /// Gets a value indicating whether this serializer also handles the types derived from
        /// <see cref="Type"/> (registered as a factory) or only that exact type.
        /// </summary>
        public abstract bool IsFactory { get; }

        /// <inheritdoc />
        public override IYamlSerializable TryCreate(SerializerContext context, ITypeDescriptor typeDescriptor)
        {
            return this.Type.IsAssignableFrom(typeDescriptor.Type) ? this : null;
        }
    }
}
