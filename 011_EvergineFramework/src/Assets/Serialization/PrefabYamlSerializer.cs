/*
 * Serializes Prefab references as asset ids through BaseYamlAssetSerializer. Both overrides
 * forward unchanged, so a prefab is written as its Guid and read back by loading that Guid through
 * the assets service.
 */
using Evergine.Framework.Prefabs;
using SharpYaml.Events;
using SharpYaml.Serialization;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Serializer class for the prefabs.
    /// </summary>
    /// <seealso cref="BaseYamlAssetSerializer{T}" />
    public class PrefabYamlSerializer : BaseYamlAssetSerializer<Prefab>
    {
        /// <inheritdoc />
        public override object ReadYaml(ref ObjectContext objectContext)
        {
            return base.ReadYaml(ref objectContext);
        }

        /// <inheritdoc />
        public override void WriteYaml(ref ObjectContext objectContext)
        {
            base.WriteYaml(ref objectContext);
        }
    }
}
