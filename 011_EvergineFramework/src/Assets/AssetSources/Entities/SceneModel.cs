namespace Evergine.Framework.Assets.AssetSources.Entities
{
    using System.Collections.Generic;
    using Evergine.Framework.Assets.AssetParts;
    using Evergine.Framework.Managers;

    /// <summary>
    /// Model to load a Scene for an <see cref="Evergine.Framework.Assets.AssetSources.SceneAssetSource" />.
    /// </summary>
    public class SceneModel : ReferenceContainerModel
    {
        /// <summary>
        /// The items placed on the scene.
        /// </summary>
        public List<SceneItemModel> Items = new List<SceneItemModel>();

        /// <summary>
        /// The managers.
        /// </summary>
        public List<SceneManager> Managers = new List<SceneManager>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SceneModel"/> class.
        /// </summary>
        /// <param name="scenePart">The scene part.</param>
        public SceneModel(SceneDataPart scenePart)
        {
            // Shares the part's lists instead of copying them.
            this.Items = scenePart.Items;
            this.Managers = scenePart.Managers;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SceneModel"/> class.
        /// </summary>
        public SceneModel()
        {
        }
    }
}
