using System;
using SharpYaml.Serialization;
using SharpYaml.Serialization.Serializers;

namespace Evergine.Common.Serialization.YAML
{
    /// <summary>
    /// Base of the custom YAML serializers of a collection type. Every non-abstract subclass found
    /// in the loaded assemblies is registered by <see cref="SerializerYaml"/>.
    /// </summary>
    public abstract class CustomYamlCollectionSerializer : CollectionSerializer
    {
        /// <summary>
        /// Gets the collection type handled by this serializer.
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
            return this.Type.IsAssignableFrom(typeDescriptor.Type) ? base.TryCreate(context, typeDescriptor) : null;
        }
    }
}
