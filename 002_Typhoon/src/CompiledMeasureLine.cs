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
        this.AssetId = System.Guid.Parse("03de6bb3-07f1-4055-8d94-a856eb9e3e8d");
        this.AssetPath = "03de6bb3-07f1-4055-8d94-a856eb9e3e8d.wepprf";
    }

    public System.Guid? AssetId { get; set; }

    public string AssetPath { get; set; }

    public AssetSource Create()
    {
        var prefab = new PrefabSource();
        if (this.AssetId.HasValue)
            prefab.Header = new AssetHeader(this.AssetId.Value);
        prefab.PrefabData = new PrefabDataPart();
        prefab.PrefabData.RootGenerator = this.CreatePrefabEntityItemModel;

        return prefab;
    }

    public EntityItemModel CreatePrefabEntityItemModel(Dictionary<System.Guid, int> referenceCounter)
    {
        PrefabModel prefabModel = this.CreatePrefabModel();
        if (referenceCounter != null)
        {
            foreach (KeyValuePair<System.Guid, int> keyValuePair in (IEnumerable<KeyValuePair<System.Guid, int>>)((ReferenceContainerModel)prefabModel).ReferenceCounter)
            {
                int num;
                referenceCounter.TryGetValue(keyValuePair.Key, out num);
                referenceCounter[keyValuePair.Key] = num + keyValuePair.Value;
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
        EntityItemModel roote65f4c094c74cb58e25b536a7f60c9ee = this.Create_ins1(model);
        model.Root = roote65f4c094c74cb58e25b536a7f60c9ee;
        return model;
    }

    private EntityItemModel Create_ins1(ReferenceContainerModel ins0)
    {
        EntityItemModel entity1678c555d6a44eebb6ddb0a52fa8b94f = new EntityItemModel();
        entity1678c555d6a44eebb6ddb0a52fa8b94f.Name = "MeasureLine";
        entity1678c555d6a44eebb6ddb0a52fa8b94f.Tag = null;
        entity1678c555d6a44eebb6ddb0a52fa8b94f.IsEnabled = true;
        entity1678c555d6a44eebb6ddb0a52fa8b94f.IsStatic = false;
        if (entity1678c555d6a44eebb6ddb0a52fa8b94f.Components == null)
            entity1678c555d6a44eebb6ddb0a52fa8b94f.Components = new List<Evergine.Framework.Component>();
        Transform3D comp9da9460ea8a44ffd93b3d4ad477cc22b = new Transform3D();
        comp9da9460ea8a44ffd93b3d4ad477cc22b.Id = new System.Guid(new byte[] { 214, 142, 40, 252, 137, 118, 42, 66, 170, 65, 249, 113, 136, 67, 194, 54 });
        comp9da9460ea8a44ffd93b3d4ad477cc22b.IsEnabled = true;
        comp9da9460ea8a44ffd93b3d4ad477cc22b.LocalOrientation = new Quaternion(0F, 0F, 0F, 1F);
        comp9da9460ea8a44ffd93b3d4ad477cc22b.LocalPosition = new Vector3(0F, 0F, 0F);
        comp9da9460ea8a44ffd93b3d4ad477cc22b.LocalScale = new Vector3(1F, 1F, 1F);
        entity1678c555d6a44eebb6ddb0a52fa8b94f.Components.Add(comp9da9460ea8a44ffd93b3d4ad477cc22b);
        LineMesh comp2b61d74395fa482c89221e91e162c59f = new LineMesh();
        comp2b61d74395fa482c89221e91e162c59f.Id = new System.Guid(new byte[] { 148, 233, 66, 84, 148, 186, 116, 74, 174, 39, 192, 187, 186, 88, 104, 17 });
        comp2b61d74395fa482c89221e91e162c59f.DiffuseSampler = null;
        comp2b61d74395fa482c89221e91e162c59f.DiffuseTexture = null;
        comp2b61d74395fa482c89221e91e162c59f.IsCameraAligned = true;
        comp2b61d74395fa482c89221e91e162c59f.IsEnabled = true;
        comp2b61d74395fa482c89221e91e162c59f.IsLoop = false;
        if (comp2b61d74395fa482c89221e91e162c59f.LinePoints == null)
            comp2b61d74395fa482c89221e91e162c59f.LinePoints = new List<LinePointInfo>();
        comp2b61d74395fa482c89221e91e162c59f.LineType = LineType.Cylinder;
        comp2b61d74395fa482c89221e91e162c59f.Model = null;
        comp2b61d74395fa482c89221e91e162c59f.TexcoordOffset = new Vector2(0F, 0F);
        comp2b61d74395fa482c89221e91e162c59f.TextureTiling = new Vector2(1F, 1F);
        comp2b61d74395fa482c89221e91e162c59f.UseWorldSpace = true;
        entity1678c555d6a44eebb6ddb0a52fa8b94f.Components.Add(comp2b61d74395fa482c89221e91e162c59f);
        LineMeshRenderer3D comp40a39ec49e6cc341848cee7dd77600a = new LineMeshRenderer3D();
        comp40a39ec49e6cc341848cee7dd77600a.Id = new System.Guid(new byte[] { 190, 251, 206, 202, 158, 108, 195, 65, 132, 140, 238, 255, 125, 215, 118, 10 });
        comp40a39ec49e6cc341848cee7dd77600a.DebugBoundingbox = true;
        comp40a39ec49e6cc341848cee7dd77600a.IsCullingEnabled = true;
        comp40a39ec49e6cc341848cee7dd77600a.IsEnabled = true;
        RenderLayerDescription target1407d8872cd54420bd6888c3841ebdce;
        if (this.TryLoadAsset<Evergine.Common.Graphics.RenderLayerDescription>(ins0, new System.Guid(new byte[] { 106, 69, 250, 71, 183, 134, 52, 65, 147, 233, 89, 24, 37, 62, 106, 169 }), out target1407d8872cd54420bd6888c3841ebdce))
            comp40a39ec49e6cc341848cee7dd77600a.Layer = target1407d8872cd54420bd6888c3841ebdce;
        comp40a39ec49e6cc341848cee7dd77600a.OrderBias = 0;
        comp40a39ec49e6cc341848cee7dd77600a.RenderFlags = RenderFlags.None;
        entity1678c555d6a44eebb6ddb0a52fa8b94f.Components.Add(comp40a39ec49e6cc341848cee7dd77600a);
        if (entity1678c555d6a44eebb6ddb0a52fa8b94f.Children == null)
            entity1678c555d6a44eebb6ddb0a52fa8b94f.Children = new List<SceneItemModel>();
        entity1678c555d6a44eebb6ddb0a52fa8b94f.Id = new System.Guid(new byte[] { 124, 136, 240, 217, 57, 234, 149, 68, 151, 48, 205, 227, 120, 1, 245, 177 });
        return entity1678c555d6a44eebb6ddb0a52fa8b94f;
    }
}
