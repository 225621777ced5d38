/*
 * Builds a prefab asset source whose root is one entity with a 3D transform, a Gaussian splat
 * mesh, a splat renderer and a point renderer. Create does not build the entity: it hands back a
 * PrefabSource that stores CreatePrefabEntityItemModel as its root generator, and the entity tree
 * is built whenever that generator runs. Each run goes through CreatePrefabModel and then
 * Create_ins1, which records each render layer it loads through TryLoadAsset in the new
 * PrefabModel. CreatePrefabEntityItemModel then adds that model's reference counts into the
 * caller's dictionary.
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
using Evergine.Components.Graphics3D;
using Evergine.Common.Graphics;
using Evergine.GaussianSplatting;

namespace Typhoon
{
    public class CompiledGaussianSplatPrefab :
        IAssetSourceFactory
    {
        /// <summary>
        /// Used only by TryLoadAsset to load assets by id.
        /// </summary>
        private readonly AssetsService assetsService;
        public CompiledGaussianSplatPrefab(
            AssetsService assetsService)
    {
        this.assetsService = assetsService;
            // Create copies this id into the asset header; both properties have public setters, so
            // a caller can replace them before calling Create.
            this.AssetId = Guid.Parse("0f585592-f182-4b80-b94b-005dbcec13f8");
            this.AssetPath = "0f585592-f182-4b80-b94b-005dbcec13f8.wepprf";
        }
        public Guid? AssetId { get; set; }
        public string AssetPath { get; set; }


        public AssetSource Create()
        {
            var result = new PrefabSource();
            // If AssetId has been set to null, the source is returned without a header.
            if (this.AssetId != null)
            {
                result.Header = new AssetHeader(this.AssetId.Value);
            }

            result.PrefabData = new PrefabDataPart();
            // Stores the method itself, not its result, so each invocation builds a new entity
            // tree with new component instances.
            result.PrefabData.RootGenerator = CreatePrefabEntityItemModel;

            return result;
        }

        /// <summary>
        /// Counts are summed, not overwritten: if the caller holds {X: 2} and the model counted X
        /// once, X becomes 3. A null dictionary skips the merge, but the root entity is still
        /// returned.
        /// </summary>
        public EntityItemModel CreatePrefabEntityItemModel(Dictionary<Guid, int> referenceCounter)
        {
        
            PrefabModel prefabModel = this.CreatePrefabModel();
            if (referenceCounter != null)
            {
                foreach (var entry in prefabModel.ReferenceCounter)
                {
                    int counterValue;
                    // When the key is absent, TryGetValue leaves counterValue at 0, so the key is
                    // inserted with only the model's count.
                    referenceCounter.TryGetValue(entry.Key, out counterValue);
                    referenceCounter[entry.Key] = counterValue + entry.Value;
                }
            }
    
            return prefabModel.Root;
        }
        
        /// <summary>
        /// Guid.Empty stands for no reference: the method returns false with a default asset and
        /// records nothing. Any other id is loaded, cast through object to TAsset, and recorded.
        /// The method returns true even if the load yields nothing, and a loaded object of another
        /// type makes the cast throw.
        /// </summary>
        protected virtual bool TryLoadAsset<TAsset>(ReferenceContainerModel model, Guid id, out TAsset asset)
            where TAsset : ILoadable
        {
            if (id != Guid.Empty)
            {
                asset = (TAsset)(object)assetsService.Load(id, null, false);
                // Recorded only after Load returns, so a load that throws leaves no reference in
                // the model.
                model.AddReference(id);
                return true;
            }

            asset = default(TAsset);

            return false;   
        }

        public PrefabModel CreatePrefabModel()
        {
            var result = new PrefabModel();

            // The model itself is passed as the reference container, so layers loaded while
            // building the entity are counted against it.
            var currentEntity = this.Create_ins1(result);

            result.Root = currentEntity;
                
            return result;
        }

        private EntityItemModel Create_ins1(ReferenceContainerModel ins0)
        {
            var result = new EntityItemModel();
            result.Name = @"GaussianSplattingEntity";
            result.Tag = @"GaussianSplat";
            result.IsEnabled = true;
            result.IsStatic = false;
            if(result.Components == null)
            {
                result.Components = new List<Component>();
            }
            
            var transform3D = new Transform3D();
            transform3D.Id = new Guid("6f831267-0688-4151-8606-69e1bd9219a8");
            transform3D.IsEnabled = true;
            transform3D.LocalOrientation = new Quaternion(0, 0, 0, 1);
            transform3D.LocalPosition = new Vector3(0, 0, 0);
            transform3D.LocalScale = new Vector3(1, 1, 1);
            result.Components.Add(transform3D);
            
            var gSplatMesh = new GSplatMesh();
            gSplatMesh.Id = new Guid("26fcf637-7f59-40af-baba-6790c376b39f");
            gSplatMesh.IsEnabled = true;
            gSplatMesh.SHBands = 3;
            gSplatMesh.SplatPath = null;
            result.Components.Add(gSplatMesh);
            
            var gSplatRenderer = new GSplatRenderer();
            gSplatRenderer.Id = new Guid("b9415bae-7265-43e2-85df-564b036fbccd");
            gSplatRenderer.DebugBoundingbox = true;
            gSplatRenderer.IsCullingEnabled = true;
            gSplatRenderer.IsEnabled = true;
            // The id is a fixed non-empty Guid, so this branch is always taken and the id is added
            // to ins0.
            if (this.TryLoadAsset(ins0, new Guid("214c7a82-ad0d-45d4-91c7-8af6a206724b"), out RenderLayerDescription GSplatRenderer_layer))
            {
                gSplatRenderer.Layer = GSplatRenderer_layer;
            }
        
            gSplatRenderer.OrderBias = 0;
            gSplatRenderer.RenderFlags = RenderFlags.None;
            result.Components.Add(gSplatRenderer);
            
            var gSplatPointRenderer = new GSplatPointRenderer();
            gSplatPointRenderer.Id = new Guid("fabe9ad6-f50a-4859-bd96-322df1981863");
            // Opaque blue, with bytes given in red, green, blue, alpha order.
            gSplatPointRenderer.Color = new Color(((byte)(0)), ((byte)(0)), ((byte)(255)), ((byte)(255)));
            gSplatPointRenderer.DebugBoundingbox = true;
            gSplatPointRenderer.IsCullingEnabled = true;
            // Starts disabled, so at first only the splat renderer above is active.
            gSplatPointRenderer.IsEnabled = false;
            // A second, distinct layer id, so the model ends up holding two references.
            if (this.TryLoadAsset(ins0, new Guid("eed8b37c-e336-427d-b53b-4306ad1796f7"), out RenderLayerDescription GSplatPointRenderer_layer))
            {
                gSplatPointRenderer.Layer = GSplatPointRenderer_layer;
            }
        
            gSplatPointRenderer.OrderBias = 0;
            gSplatPointRenderer.PointSize = 1f;
            gSplatPointRenderer.RenderFlags = RenderFlags.CastShadows;
            result.Components.Add(gSplatPointRenderer);
            // Left as an empty list; this prefab has no child entities.
            if(result.Children == null)
            {
                result.Children = new List<SceneItemModel>();
            }
            
            // A fixed id, so every build yields an entity with the same id.
            result.Id = new Guid("458796cb-557e-4725-a02d-ee1537b4641d");
            return result;
            }
    }
}
