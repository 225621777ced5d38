using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Assets.AssetSources.Entities;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Managers;
using System;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// Scene in json source.
    /// </summary>
    public class SceneSourceConverter : AssetSourceLoadableConverter<SceneSource, Scene>
    {
        /// <inheritdoc/>
        public override string ExportedExtension => EvergineAssetFileExtensions.SceneFileExtension;

        /// <inheritdoc/>
        public override Scene Convert(SceneSource source, Type loadableType)
        {
            // The scene is created from the requested type, so derived scene classes need a public
            // parameterless constructor.
            Scene scene = Activator.CreateInstance(loadableType) as Scene;

            // Retrieve managers.
            if (source.SceneData?.Managers is System.Collections.Generic.List<SceneManager> managers)
            {
                foreach (var manager in managers)
                {
                    scene.Managers.AddManager(manager);
                }
            }

            // Retrieve entities.
            if (source.SceneData?.Items is System.Collections.Generic.List<SceneItemModel> items)
            {
                // EntityManager is not a custom manager, may not be included in the managers list
                var entityManager = scene.Managers.FindManager<EntityManager>(false);
                // Only one EntityManager is kept per scene; a new one is made only when the stored
                // list has none.
                if (entityManager is null)
                {
                    entityManager = new EntityManager();
                    scene.Managers.AddManager<EntityManager>(entityManager);
                }

                foreach (var item in items)
                {
                    entityManager.Add(item.Entity);
                }
            }

            // Initialize resources referenced from this scene (avoiding cyclic reference)
            if (source.SceneData?.ReferenceCounter is System.Collections.Generic.Dictionary<System.Guid, int> assets && assets.Count > 0)
            {
                // Load asset manager is not a custom manager, may not be included in the managers list.
                var assetsManager = scene.Managers.FindManager<AssetSceneManager>(false);
                if (assetsManager is null)
                {
                    assetsManager = new AssetSceneManager();
                    scene.Managers.AddManager<AssetSceneManager>(assetsManager);
                }

                // Save references into asset manager.
                foreach (var asset in assets)
                {
                    // Dictionary.Add throws on a duplicate key, so a reused asset manager must not
                    // already hold these IDs.
                    assetsManager.ReferenceDictionary.Add(asset.Key, asset.Value);
                }
            }

            return scene;
        }

        /// <inheritdoc />
        public override TScene Convert<TScene>(SceneSource source)
        {
            // Routes through the type-taking overload so the scene is built as TScene rather than
            // as the base Scene.
            return (TScene)(object)this.Convert(source, typeof(TScene));
        }

        /// <inheritdoc />
        public override Scene Convert(SceneSource source)
        {
            return this.Convert<Scene>(source);
        }
    }
}
