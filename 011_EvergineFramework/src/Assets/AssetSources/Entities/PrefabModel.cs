namespace Evergine.Framework.Assets.AssetSources.Entities
{
    using Evergine.Framework.Assets.AssetParts;

    /// <summary>
    ///  Model structure for Prefab.
    /// </summary>
    public class PrefabModel : ReferenceContainerModel
    {
        /// <summary>
        /// The root Entity.
        /// </summary>
        public EntityItemModel Root;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrefabModel"/> class.
        /// </summary>
        /// <param name="prefabPart">The prefab to initialize from.</param>
        public PrefabModel(PrefabDataPart prefabPart)
        {
            // Shares the part's root model rather than copying it.
            this.Root = prefabPart.Root;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrefabModel"/> class.
        /// </summary>
        public PrefabModel()
        {
        }
    }
}
