using System;
using SharpYaml.Events;
using SharpYaml.Serialization;
using Evergine.Common;
using Evergine.Common.Serialization.YAML;
using Evergine.Framework.Assets.AssetSources.Entities;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Services;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Base class for serializing and deserializing asset source into yaml.
    /// </summary>
    public abstract class BaseYamlAssetSerializer<T> : CustomYamlObjectSerializer
        where T : ILoadable
    {
        /// <inheritdoc />
        public override Type Type => typeof(T);

        /// <inheritdoc />
        public override bool IsFactory => true;

        /// <summary>
        /// Resolved once per serializer instance; it stays null if no application exists when the
        /// serializer is created.
        /// </summary>
        private AssetsService assets = Application.Current?.Container.Resolve<AssetsService>();

        /// <inheritdoc />
        public override object ReadYaml(ref ObjectContext objectContext)
        {
            // References are written as a bare Guid scalar; an empty Guid reads back as a null
            // reference.
            var guid = Guid.Parse(objectContext.Reader.Expect<Scalar>().Value);
            if (guid == Guid.Empty)
            {
                return null;
            }

            try
            {
                // Manage nested references here
                var assetReference = objectContext.SerializerContext.InitialInstance as ReferenceContainerModel;
                // The ID is recorded before loading, so the containing asset counts the reference
                // even if the load then fails.
                assetReference?.AddReference(guid);

                // Sync loading to avoid progressive workflow here.
                // At this point the current complete asset file has been readed
                // so over-heading during loading internal resources is irrelevant.
                var asset = this.assets.Load<T>(guid);
                // Loading is synchronous so the referenced asset is ready when the field is
                // assigned.
                return asset;
            }
            catch (Exception)
            {
                // Any load failure becomes a null reference, so one missing asset does not stop
                // the rest of the file from loading.
                return null;
            }
        }

        /// <inheritdoc />
        public override void WriteYaml(ref ObjectContext objectContext)
        {
            var instance = objectContext.Instance;
            if (instance is T loadable)
            {
                // Only the Id is written, so the referenced asset's own content never ends up in
                // this file.
                objectContext.Writer.Emit(new Scalar(objectContext.Anchor, null, loadable.Id.ToString()));
            }
        }
    }
}
