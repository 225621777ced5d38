/*
 * Registers a factory serializer for Animation3D whose ReadYaml defers to the base object reader,
 * so reading and writing behave as the base class does them.
 */
using Evergine.Common.Serialization.YAML;
using Evergine.Components.Animation;
using System;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Converstion of mesh component
    /// </summary>
    public class MeshComponentSerializer : CustomYamlObjectSerializer
    {
        /// <inheritdoc />
        public override Type Type => typeof(Animation3D);

        /// <inheritdoc />
        public override bool IsFactory => true;

        /// <inheritdoc />
        public override object ReadYaml(ref SharpYaml.Serialization.ObjectContext objectContext)
        {
            return base.ReadYaml(ref objectContext);
        }

        private bool ErrorDueToInternalException(Exception ex)
        {
            return ex.InnerException != null;
        }
    }
}
