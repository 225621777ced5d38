namespace Evergine.Framework.Assets.AssetSources.Entities
{
    using System.Collections.Generic;

    /// <summary>
    /// Additional elements added by the user on each instance.
    /// </summary>
    public class PrefabEntityLink
    {
        /// <summary>
        /// Gets or sets AdditionalComponents.
        /// </summary>
        public List<Component> AdditionalComponents { get; set; } = new List<Component>();

        /// <summary>
        /// Gets or sets AdditionalChildren.
        /// </summary>
        public List<SceneItemModel> AdditionalChildren { get; set; } = new List<SceneItemModel>();

        /// <summary>
        /// Adds a custom component instance to prefab instance properties.
        /// </summary>
        /// <param name="component">Component instance.</param>
        public void AddComponent(Component component)
        {
            this.AdditionalComponents.Add(component);
        }

        /// <summary>
        /// Adds a custom child.
        /// </summary>
        /// <param name="entityItemModel">Entity.</param>
        internal void AddChild(SceneItemModel entityItemModel)
        {
            // Internal so that only instance processing records extra children.
            this.AdditionalChildren.Add(entityItemModel);
        }
    }
}
