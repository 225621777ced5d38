/*
 * Builds a prefab asset source for a line entity, using the same deferred pattern as
 * CompiledGSplatPrefab. Create hands out a PrefabSource whose RootGenerator runs
 * CreatePrefabEntityItemModel on demand. That generator builds the model through CreatePrefabModel
 * and Create_ins1, then sums the model's reference counts into the caller's dictionary. The root
 * entity holds an identity transform, a camera-aligned cylinder LineMesh with an empty point list,
 * and a LineMeshRenderer3D. The renderer's layer is loaded by a fixed id through TryLoadAsset,
 * which also registers that id on the model.
 */
using System.Collections.Generic;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Assets.AssetSources.Entities;
using Evergine.Framework.Services;
using Evergine.Framework.Assets;
using Evergine.Common;
using System;
using Evergine.Framework.Graphics;
using Evergine.Framework;
using Evergine.Components.Primitives;
using Evergine.Mathematics;
using Evergine.Common.Graphics;
using Evergine.Components.Graphics3D;

namespace Typhoon;

public class CompiledMeasureLine : IAssetSourceFactory
{
    private readonly AssetsService assetsService;

    public CompiledMeasureLine(AssetsService assetsService)
    {
        this.assetsService = assetsService;
        // The path is the same GUID text as AssetId plus the prefab extension. Both properties are
        // settable, and Create reads AssetId each time it runs.
        this.AssetId = System.Guid.Parse("03de6bb3-07f1-4055-8d94-a856eb9e3e8d");
        this.AssetPath = "03de6bb3-07f1-4055-8d94-a856eb9e3e8d.wepprf";
    }

    public System.Guid? AssetId { get; set; }

    public string AssetPath { get; set; }

    public AssetSource Create()
    {
        var prefab = new PrefabSource();
        // Without an AssetId the source gets no header.
        if (this.AssetId.HasValue)
            prefab.Header = new AssetHeader(this.AssetId.Value);
        prefab.PrefabData = new PrefabDataPart();
        // This is deferred: the entity tree and the layer load happen each time the generator
        // runs, not here.
        prefab.PrefabData.RootGenerator = this.CreatePrefabEntityItemModel;

        return prefab;
    }

    public EntityItemModel CreatePrefabEntityItemModel(Dictionary<System.Guid, int> referenceCounter)
    {
        PrefabModel prefabModel = this.CreatePrefabModel();
        // A null dictionary skips the merge. Otherwise each model count is added to the existing
        // value, with TryGetValue giving 0 for a new id. For example, {L:1} merged into {L:2}
        // gives {L:3}.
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


    /// <summary>
    /// Guid.Empty means no asset, so asset becomes default and the method returns false. Any other
    /// id is loaded through AssetsService, cast to TAsset and registered on model with
    /// AddReference. That registration is how it reaches the counts merged by
    /// CreatePrefabEntityItemModel. A loaded object of another type throws InvalidCastException at
    /// the cast.
    /// </summary>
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
    /// ins0 is the model under construction. It is passed to TryLoadAsset so that the layer
    /// reference is recorded on that same model.
    /// </summary>
    private EntityItemModel Create_ins1(ReferenceContainerModel ins0)
    {
        EntityItemModel entity = new EntityItemModel();
        entity.Name = "MeasureLine";
        entity.Tag = null;
        entity.IsEnabled = true;
        entity.IsStatic = false;
        if (entity.Components == null)
            entity.Components = new List<Evergine.Framework.Component>();
        Transform3D transform3D = new Transform3D();
        transform3D.Id = new System.Guid(new byte[] { 214, 142, 40, 252, 137, 118, 42, 66, 170, 65, 249, 113, 136, 67, 194, 54 });
        transform3D.IsEnabled = true;
        transform3D.LocalOrientation = new Quaternion(0F, 0F, 0F, 1F);
        transform3D.LocalPosition = new Vector3(0F, 0F, 0F);
        transform3D.LocalScale = new Vector3(1F, 1F, 1F);
        entity.Components.Add(transform3D);
        LineMesh lineMesh = new LineMesh();
        lineMesh.Id = new System.Guid(new byte[] { 148, 233, 66, 84, 148, 186, 116, 74, 174, 39, 192, 187, 186, 88, 104, 17 });
        lineMesh.DiffuseSampler = null;
        lineMesh.DiffuseTexture = null;
        lineMesh.IsCameraAligned = true;
        lineMesh.IsEnabled = true;
        lineMesh.IsLoop = false;
        // An empty list is created only when none exists, so the mesh starts with no points. The
        // line is open because IsLoop is false.
        if (lineMesh.LinePoints == null)
            lineMesh.LinePoints = new List<LinePointInfo>();
        lineMesh.LineType = LineType.Cylinder;
        lineMesh.Model = null;
        lineMesh.TexcoordOffset = new Vector2(0F, 0F);
        lineMesh.TextureTiling = new Vector2(1F, 1F);
        lineMesh.UseWorldSpace = true;
        entity.Components.Add(lineMesh);
        LineMeshRenderer3D lineMeshRenderer = new LineMeshRenderer3D();
        lineMeshRenderer.Id = new System.Guid(new byte[] { 190, 251, 206, 202, 158, 108, 195, 65, 132, 140, 238, 255, 125, 215, 118, 10 });
        lineMeshRenderer.DebugBoundingbox = true;
        lineMeshRenderer.IsCullingEnabled = true;
        lineMeshRenderer.IsEnabled = true;
        // When TryLoadAsset returns false, Layer keeps whatever value the renderer already had.
        RenderLayerDescription layer;
        if (this.TryLoadAsset<Evergine.Common.Graphics.RenderLayerDescription>(ins0, new System.Guid(new byte[] { 106, 69, 250, 71, 183, 134, 52, 65, 147, 233, 89, 24, 37, 62, 106, 169 }), out layer))
            lineMeshRenderer.Layer = layer;
        lineMeshRenderer.OrderBias = 0;
        lineMeshRenderer.RenderFlags = RenderFlags.None;
        entity.Components.Add(lineMeshRenderer);
        if (entity.Children == null)
            entity.Children = new List<SceneItemModel>();
        // The entity Id is assigned last, after components and children. The fixed bytes keep it
        // identical on every build.
        entity.Id = new System.Guid(new byte[] { 124, 136, 240, 217, 57, 234, 149, 68, 151, 48, 205, 227, 120, 1, 245, 177 });
        return entity;
    }
}
