/*
 * Builds a prefab asset source whose root entity holds only a 3D transform and a
 * PointCloudDrawable in its starting state. Create returns a PrefabSource that keeps
 * CreatePrefabEntityItemModel as its root generator. Each time the generator runs, it calls
 * CreatePrefabModel and then Create_ins1, and folds the model's reference counts into the caller's
 * dictionary. Create_ins1 makes no TryLoadAsset call, so the injected AssetsService is reached
 * only through that protected method.
 */
using System;
using System.Collections.Generic;
using Evergine.Common;
using Evergine.Framework;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources.Entities;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Graphics;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using Typhoon.Features.ProgressiveRendering;

namespace Typhoon
{
    public class CompiledPointCloudEntity :
        IAssetSourceFactory
    {
        /// <summary>
        /// Used only by TryLoadAsset.
        /// </summary>
        private readonly AssetsService assetsService;
        public CompiledPointCloudEntity(
            AssetsService assetsService)
    {
        this.assetsService = assetsService;
            // Create copies this id into the asset header; clearing it to null leaves the source
            // without a header.
            this.AssetId = Guid.Parse("21a4cd4f-199c-4c24-92f3-e56e25f1f398");
            this.AssetPath = "21a4cd4f-199c-4c24-92f3-e56e25f1f398.wepprf";
        }
        public Guid? AssetId { get; set; }
        public string AssetPath { get; set; }


        public AssetSource Create()
        {
            var result = new PrefabSource();
            if (this.AssetId != null)
            {
                result.Header = new AssetHeader(this.AssetId.Value);
            }

            result.PrefabData = new PrefabDataPart();
            // The method itself is stored, so each invocation produces a new entity and drawable.
            result.PrefabData.RootGenerator = CreatePrefabEntityItemModel;

            return result;
        }

        /// <summary>
        /// Merges by adding: a caller entry {X: 1} plus a model count of 2 for X gives 3. If the
        /// dictionary is null, the merge is skipped and the root is still returned.
        /// </summary>
        public EntityItemModel CreatePrefabEntityItemModel(Dictionary<Guid, int> referenceCounter)
        {
        
            PrefabModel prefabModel = this.CreatePrefabModel();
            if (referenceCounter != null)
            {
                foreach (var entry in prefabModel.ReferenceCounter)
                {
                    int counterValue;
                    // A missing key leaves counterValue at 0, so new keys start from the model's
                    // count alone.
                    referenceCounter.TryGetValue(entry.Key, out counterValue);
                    referenceCounter[entry.Key] = counterValue + entry.Value;
                }
            }
    
            return prefabModel.Root;
        }
        
        /// <summary>
        /// An empty id returns false and records nothing. Any other id is loaded, cast to TAsset,
        /// and recorded in the model, and the method returns true whatever Load returns.
        /// </summary>
        protected virtual bool TryLoadAsset<TAsset>(ReferenceContainerModel model, Guid id, out TAsset asset)
            where TAsset : ILoadable
        {
            if (id != Guid.Empty)
            {
                asset = (TAsset)(object)assetsService.Load(id, null, false);
                model.AddReference(id);
                return true;
            }

            asset = default(TAsset);

            return false;   
        }

        public PrefabModel CreatePrefabModel()
        {
            var result = new PrefabModel();

            // The new model is passed in as the reference container for anything loaded while the
            // entity is built.
            var currentEntity = this.Create_ins1(result);

            result.Root = currentEntity;
                
            return result;
        }

        private EntityItemModel Create_ins1(ReferenceContainerModel ins0)
        {
            var result = new EntityItemModel();
            result.Name = @"PointCloudEntity";
            result.Tag = @"PointCloud";
            result.IsEnabled = true;
            result.IsStatic = false;
            if(result.Components == null)
            {
                result.Components = new List<Component>();
            }
            
            var transform3D = new Transform3D();
            transform3D.Id = new Guid("a9381556-a39f-4b7d-8c35-c4119fc92493");
            transform3D.IsEnabled = true;
            transform3D.LocalOrientation = new Quaternion(0, 0, 0, 1);
            transform3D.LocalPosition = new Vector3(0, 0, 0);
            transform3D.LocalScale = new Vector3(1, 1, 1);
            result.Components.Add(transform3D);
            
            var pointCloudDrawable = new PointCloudDrawable();
            pointCloudDrawable.Id = new Guid("1ce8ddb3-6857-4bbf-8fb6-93037946849c");
            // The drawable starts with no file info and zero loaded or deleted points, and its
            // offset is uint.MaxValue rather than 0.
            pointCloudDrawable.BufferOffset = uint.MaxValue;
            pointCloudDrawable.DebugBoundingbox = true;
            pointCloudDrawable.IsCullingEnabled = true;
            pointCloudDrawable.IsEnabled = true;
            pointCloudDrawable.ModifiedCloud = false;
            pointCloudDrawable.DeletedPoints = 0;
            pointCloudDrawable.LoadedPoints = 0;
            pointCloudDrawable.OrderBias = 0;
            pointCloudDrawable.PointCloudFileInfo = null;
            // Unlike the other flags on this entity, this one is set to cast shadows.
            pointCloudDrawable.RenderFlags = RenderFlags.CastShadows;
            result.Components.Add(pointCloudDrawable);
            if(result.Children == null)
            {
                result.Children = new List<SceneItemModel>();
            }
            
            // A fixed id, so repeated builds give the same entity id.
            result.Id = new Guid("1aee3cb2-0e64-4adb-be32-e2eafd1f27ca");
            return result;
            }
    }
}
