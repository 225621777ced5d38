/*
 * Builds a prefab asset source whose root entity is a unit cube with a transform, a material, a
 * mesh renderer and a SegmentationBBDrawable. Create only stores CreatePrefabEntityItemModel as
 * the root generator; the entity is built each time that generator runs. Each build goes through
 * CreatePrefabModel and then Create_ins1. The one material loaded through TryLoadAsset is recorded
 * in the new PrefabModel, and the model's reference counts are then added into the caller's
 * dictionary.
 */
using System;
using System.Collections.Generic;
using Evergine.Common;
using Evergine.Components.Graphics3D;
using Evergine.Components.Primitives;
using Evergine.Framework;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources.Entities;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Graphics;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using Typhoon.Features.Segmentation;

namespace Typhoon
{
    public class CompiledSegmentationBB :
        IAssetSourceFactory
    {
        /// <summary>
        /// Used only by TryLoadAsset to load the cube's material.
        /// </summary>
        private readonly AssetsService assetsService;
        public CompiledSegmentationBB(
            AssetsService assetsService)
    {
        this.assetsService = assetsService;
            // Create puts this id in the asset header; if AssetId is null, no header is written.
            this.AssetId = Guid.Parse("4db522ff-8694-4eec-8868-bb36983a172b");
            this.AssetPath = "4db522ff-8694-4eec-8868-bb36983a172b.wepprf";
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
            // A method reference, so every invocation creates new components and loads the
            // material again.
            result.PrefabData.RootGenerator = CreatePrefabEntityItemModel;

            return result;
        }

        /// <summary>
        /// Adds the model's counts to the caller's: {M: 1} in the dictionary plus one recorded load
        /// of M gives {M: 2}. A null dictionary skips the merge but still returns the root.
        /// </summary>
        public EntityItemModel CreatePrefabEntityItemModel(Dictionary<Guid, int> referenceCounter)
        {
        
            PrefabModel prefabModel = this.CreatePrefabModel();
            if (referenceCounter != null)
            {
                foreach (var entry in prefabModel.ReferenceCounter)
                {
                    int counterValue;
                    // TryGetValue yields 0 for an absent key, so a new key gets exactly the
                    // model's count.
                    referenceCounter.TryGetValue(entry.Key, out counterValue);
                    referenceCounter[entry.Key] = counterValue + entry.Value;
                }
            }
    
            return prefabModel.Root;
        }
        
        /// <summary>
        /// An empty id yields false and a default asset, with nothing recorded. Any other id is
        /// loaded, cast to TAsset, and added to the model, and true is returned regardless of the
        /// loaded value.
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

            // Passing the model lets the material load below register its id with it.
            var currentEntity = this.Create_ins1(result);

            result.Root = currentEntity;
                
            return result;
        }

        private EntityItemModel Create_ins1(ReferenceContainerModel ins0)
        {
            var result = new EntityItemModel();
            result.Name = @"SegmentationBB";
            // Unlike the other prefabs, this entity has no tag.
            result.Tag = null;
            result.IsEnabled = true;
            result.IsStatic = false;
            if(result.Components == null)
            {
                result.Components = new List<Component>();
            }
            
            var transform3D = new Transform3D();
            transform3D.Id = new Guid("176c3295-18cf-4feb-a3b1-afd62505dc47");
            transform3D.IsEnabled = true;
            transform3D.LocalOrientation = new Quaternion(0, 0, 0, 1);
            transform3D.LocalPosition = new Vector3(0, 0, 0);
            transform3D.LocalScale = new Vector3(1, 1, 1);
            result.Components.Add(transform3D);
            
            var materialComponent = new MaterialComponent();
            materialComponent.Id = new Guid("696e5b71-729e-4b7e-bc81-cb4ac049a977");
            materialComponent.AsignedTo = @"Default";
            materialComponent.IsEnabled = true;
            // The id is a fixed non-empty Guid, so the material is always loaded and its id is
            // always recorded in ins0. An object that is not a Material makes the cast throw.
            if (this.TryLoadAsset(ins0, new Guid("06c0c75d-fef7-4c27-abaa-47fb972f3525"), out Material MaterialComponent_material))
            {
                materialComponent.Material = MaterialComponent_material;
            }
        
            materialComponent.UseCopy = true;
            result.Components.Add(materialComponent);
            
            var cubeMesh = new CubeMesh();
            cubeMesh.Id = new Guid("983ec988-391a-4b33-99cf-d869ae83d546");
            cubeMesh.IsEnabled = true;
            // Size 1 with the transform's unit scale gives a one-unit box; resize it through the
            // transform scale. Tiling 1, offset 0 and no mirroring map the texture once per face,
            // unshifted.
            cubeMesh.Size = 1;
            cubeMesh.UMirror = false;
            cubeMesh.UOffset = 0;
            cubeMesh.UTile = 1;
            cubeMesh.VMirror = false;
            cubeMesh.VOffset = 0;
            cubeMesh.VTile = 1;
            result.Components.Add(cubeMesh);
            
            var meshRenderer = new MeshRenderer();
            meshRenderer.Id = new Guid("6a025494-c4b7-46f9-a4ff-26705d971264");
            meshRenderer.DebugBoundingbox = true;
            meshRenderer.IsCullingEnabled = true;
            meshRenderer.IsEnabled = true;
            meshRenderer.OrderBias = 0;
            meshRenderer.RenderFlags = RenderFlags.None;
            result.Components.Add(meshRenderer);
            
            // Added alongside the mesh renderer as a second drawable. Both use no render flags and
            // have culling and debug bounds enabled.
            var segmentationBBDrawable = new SegmentationBBDrawable();
            segmentationBBDrawable.Id = new Guid("a5c687b4-45bf-4623-b9f5-1d724ed83fc8");
            segmentationBBDrawable.DebugBoundingbox = true;
            segmentationBBDrawable.IsCullingEnabled = true;
            segmentationBBDrawable.IsEnabled = true;
            segmentationBBDrawable.OrderBias = 0;
            segmentationBBDrawable.RenderFlags = RenderFlags.None;
            result.Components.Add(segmentationBBDrawable);
            if(result.Children == null)
            {
                result.Children = new List<SceneItemModel>();
            }
            
            // Set last and fixed, so every build gives the same entity id.
            result.Id = new Guid("bce27f94-e261-41da-95f0-ef80641b910e");
            return result;
            }
    }
}
