/*
 * Builds a prefab asset source for a Gaussian splat scene entity under a fixed asset id and path.
 * Create returns a PrefabSource whose RootGenerator is CreatePrefabEntityItemModel, so the entity
 * tree is built only when that generator is invoked, not when the source is created. The generator
 * calls CreatePrefabModel, which builds one root entity through Create_ins1, and then adds the
 * model's reference counts into the caller's dictionary. The root carries an identity transform, a
 * splat mesh and an enabled splat renderer. It also carries a point renderer and a cursor
 * follower, and both of these start disabled.
 */
using System.Collections.Generic;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Assets.AssetSources.Entities;
using Evergine.Framework.Services;
using Evergine.Framework.Assets;
using Evergine.Common;
using System;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.GaussianSplatting;
using Evergine.Mathematics;
using Evergine.GaussianSplatting.Components;

namespace Typhoon;

public class CompiledGSplatPrefab : IAssetSourceFactory
{
    private readonly AssetsService assetsService;

    public CompiledGSplatPrefab(AssetsService assetsService)
    {
        this.assetsService = assetsService;
        // AssetId and AssetPath share the same GUID text, so the path is the id plus the prefab
        // extension. Both are settable, and Create reads AssetId at the moment it runs.
        this.AssetId = System.Guid.Parse("5e62a532-6b6a-4c75-8069-588bf980627d");
        this.AssetPath = "5e62a532-6b6a-4c75-8069-588bf980627d.wepprf";
    }

    public System.Guid? AssetId { get; set; }

    public string AssetPath { get; set; }

    public AssetSource Create()
    {
        var prefab = new PrefabSource();
        // A null AssetId leaves the source without a header.
        if (this.AssetId.HasValue)
            prefab.Header = new AssetHeader(this.AssetId.Value);
        prefab.PrefabData = new PrefabDataPart();
        // This stores a delegate rather than a built model, so each invocation of the generator
        // constructs a fresh entity tree.
        prefab.PrefabData.RootGenerator = this.CreatePrefabEntityItemModel;

        return prefab;
    }

    public EntityItemModel CreatePrefabEntityItemModel(Dictionary<System.Guid, int> referenceCounter)
    {
        PrefabModel prefabModel = this.CreatePrefabModel();
        // A null dictionary skips the merge. Otherwise counts are summed per id: a caller holding
        // {A:2} and a model holding {A:1, B:1} ends with {A:3, B:1}. For an id not yet present,
        // TryGetValue leaves count at 0.
        if (referenceCounter != null)
        {
            foreach (KeyValuePair<System.Guid, int> keyValuePair in (IEnumerable<KeyValuePair<System.Guid, int>>)((ReferenceContainerModel)prefabModel).ReferenceCounter)
            {
                int count;
                referenceCounter.TryGetValue(keyValuePair.Key, out count);
                referenceCounter[keyValuePair.Key] = count + keyValuePair.Value;
            }
        }
        return prefabModel.Root;
    }


    protected virtual bool TryLoadAsset<TAsset>(
      ReferenceContainerModel model,
      System.Guid id,
      out TAsset asset)
      where TAsset : Evergine.Common.ILoadable
    {
        if (id != Guid.Empty)
        {
            asset = (TAsset)this.assetsService.Load(id, null);
            model.AddReference(id);
            return true;
        }
        else
        {
            asset = default;
            return false;
        }
    }
    public PrefabModel CreatePrefabModel()
    {
        PrefabModel model = new PrefabModel();
        EntityItemModel root = this.Create_ins1(model);
        model.Root = root;
        return model;
    }

    /// <summary>
    /// The fixed byte arrays give the entity and each component the same Guid every time this runs,
    /// so ids stay stable between calls.
    /// </summary>
    private EntityItemModel Create_ins1(ReferenceContainerModel ins0)
    {
        EntityItemModel entity = new EntityItemModel();
        entity.Name = "SplatScene";
        entity.Tag = null;
        entity.IsEnabled = true;
        entity.IsStatic = false;
        if (entity.Components == null)
            entity.Components = new List<Evergine.Framework.Component>();
        Transform3D transform3D = new Transform3D();
        transform3D.Id = new System.Guid(new byte[] { 181, 90, 11, 153, 69, 61, 35, 78, 162, 52, 140, 247, 211, 55, 206, 113 });
        transform3D.IsEnabled = true;
        // Quaternion (0,0,0,1) is the identity rotation. Together with zero position and unit
        // scale, the entity sits exactly at its parent's origin.
        transform3D.LocalOrientation = new Quaternion(0F, 0F, 0F, 1F);
        transform3D.LocalPosition = new Vector3(0F, 0F, 0F);
        transform3D.LocalScale = new Vector3(1F, 1F, 1F);
        entity.Components.Add(transform3D);
        GSplatMesh gSplatMesh = new GSplatMesh();
        gSplatMesh.Id = new System.Guid(new byte[] { 185, 121, 255, 125, 48, 184, 15, 72, 187, 74, 207, 74, 78, 202, 219, 67 });
        gSplatMesh.IsEnabled = true;
        gSplatMesh.SHBands = 3U;
        gSplatMesh.SplatPath = "";
        entity.Components.Add(gSplatMesh);
        GSplatRenderer gSplatRenderer = new GSplatRenderer();
        gSplatRenderer.Id = new System.Guid(new byte[] { 135, 163, 253, 231, 90, 136, 178, 75, 129, 38, 59, 243, 110, 124, 88, 111 });
        gSplatRenderer.DebugBoundingbox = true;
        gSplatRenderer.IsCullingEnabled = true;
        gSplatRenderer.IsEnabled = true;
        gSplatRenderer.Layer = null;
        gSplatRenderer.OrderBias = 0;
        gSplatRenderer.RenderFlags = RenderFlags.Cull;
        entity.Components.Add(gSplatRenderer);
        // Only the splat renderer above is enabled. This point renderer starts disabled, set to
        // 1-unit points in opaque blue (RGBA 0, 0, 255, 255).
        GSplatPointRenderer gSplatPointRenderer = new GSplatPointRenderer();
        gSplatPointRenderer.Id = new System.Guid(new byte[] { 216, 153, 101, 223, 179, 35, 2, 74, 163, 122, 183, 254, 108, 201, 147, 40 });
        gSplatPointRenderer.Color = new Evergine.Common.Graphics.Color((byte)0, (byte)0, (byte)255, (byte)255);
        gSplatPointRenderer.DebugBoundingbox = true;
        gSplatPointRenderer.IsCullingEnabled = true;
        gSplatPointRenderer.IsEnabled = false;
        gSplatPointRenderer.Layer = null;
        gSplatPointRenderer.OrderBias = 0;
        gSplatPointRenderer.PointSize = 1F;
        gSplatPointRenderer.RenderFlags = RenderFlags.Cull;
        entity.Components.Add(gSplatPointRenderer);
        // Also disabled, so it does nothing until other code enables it.
        GSplatCursorFollower gSplatCursorFollower = new GSplatCursorFollower();
        gSplatCursorFollower.Id = new System.Guid(new byte[] { 55, 170, 11, 143, 6, 27, 85, 73, 151, 8, 97, 138, 126, 159, 151, 14 });
        gSplatCursorFollower.IsEnabled = false;
        entity.Components.Add(gSplatCursorFollower);
        // The children list is created empty, so this prefab has a single entity and no child
        // entities.
        if (entity.Children == null)
            entity.Children = new List<SceneItemModel>();
        entity.Id = new System.Guid(new byte[] { 67, 196, 194, 82, 180, 6, 77, 79, 146, 182, 38, 135, 37, 192, 167, 252 });
        return entity;
    }
}
