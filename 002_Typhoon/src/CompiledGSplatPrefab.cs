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
        this.AssetId = System.Guid.Parse("5e62a532-6b6a-4c75-8069-588bf980627d");
        this.AssetPath = "5e62a532-6b6a-4c75-8069-588bf980627d.wepprf";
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
        EntityItemModel entity3aa30c920ce1412fa1da02f3b1f48337 = new EntityItemModel();
        entity3aa30c920ce1412fa1da02f3b1f48337.Name = "SplatScene";
        entity3aa30c920ce1412fa1da02f3b1f48337.Tag = null;
        entity3aa30c920ce1412fa1da02f3b1f48337.IsEnabled = true;
        entity3aa30c920ce1412fa1da02f3b1f48337.IsStatic = false;
        if (entity3aa30c920ce1412fa1da02f3b1f48337.Components == null)
            entity3aa30c920ce1412fa1da02f3b1f48337.Components = new List<Evergine.Framework.Component>();
        Transform3D comp4e1e99475c233d4ea2348cf7d3370e71 = new Transform3D();
        comp4e1e99475c233d4ea2348cf7d3370e71.Id = new System.Guid(new byte[] { 181, 90, 11, 153, 69, 61, 35, 78, 162, 52, 140, 247, 211, 55, 206, 113 });
        comp4e1e99475c233d4ea2348cf7d3370e71.IsEnabled = true;
        comp4e1e99475c233d4ea2348cf7d3370e71.LocalOrientation = new Quaternion(0F, 0F, 0F, 1F);
        comp4e1e99475c233d4ea2348cf7d3370e71.LocalPosition = new Vector3(0F, 0F, 0F);
        comp4e1e99475c233d4ea2348cf7d3370e71.LocalScale = new Vector3(1F, 1F, 1F);
        entity3aa30c920ce1412fa1da02f3b1f48337.Components.Add(comp4e1e99475c233d4ea2348cf7d3370e71);
        GSplatMesh comp6dff79b930b84f4aae3bcfca4ec3dd43 = new GSplatMesh();
        comp6dff79b930b84f4aae3bcfca4ec3dd43.Id = new System.Guid(new byte[] { 185, 121, 255, 125, 48, 184, 15, 72, 187, 74, 207, 74, 78, 202, 219, 67 });
        comp6dff79b930b84f4aae3bcfca4ec3dd43.IsEnabled = true;
        comp6dff79b930b84f4aae3bcfca4ec3dd43.SHBands = 3U;
        comp6dff79b930b84f4aae3bcfca4ec3dd43.SplatPath = "";
        entity3aa30c920ce1412fa1da02f3b1f48337.Components.Add(comp6dff79b930b84f4aae3bcfca4ec3dd43);
        GSplatRenderer comp5283fde75a88b24b8126 = new GSplatRenderer();
        comp5283fde75a88b24b8126.Id = new System.Guid(new byte[] { 135, 163, 253, 231, 90, 136, 178, 75, 129, 38, 59, 243, 110, 124, 88, 111 });
        comp5283fde75a88b24b8126.DebugBoundingbox = true;
        comp5283fde75a88b24b8126.IsCullingEnabled = true;
        comp5283fde75a88b24b8126.IsEnabled = true;
        comp5283fde75a88b24b8126.Layer = null;
        comp5283fde75a88b24b8126.OrderBias = 0;
        comp5283fde75a88b24b8126.RenderFlags = RenderFlags.Cull;
        entity3aa30c920ce1412fa1da02f3b1f48337.Components.Add(comp5283fde75a88b24b8126);
        GSplatPointRenderer comp4a72d9d8f3acb1479af68c6c6fc993d8 = new GSplatPointRenderer();
        comp4a72d9d8f3acb1479af68c6c6fc993d8.Id = new System.Guid(new byte[] { 216, 153, 101, 223, 179, 35, 2, 74, 163, 122, 183, 254, 108, 201, 147, 40 });
        comp4a72d9d8f3acb1479af68c6c6fc993d8.Color = new Evergine.Common.Graphics.Color((byte)0, (byte)0, (byte)255, (byte)255);
        comp4a72d9d8f3acb1479af68c6c6fc993d8.DebugBoundingbox = true;
        comp4a72d9d8f3acb1479af68c6c6fc993d8.IsCullingEnabled = true;
        comp4a72d9d8f3acb1479af68c6c6fc993d8.IsEnabled = false;
        comp4a72d9d8f3acb1479af68c6c6fc993d8.Layer = null;
        comp4a72d9d8f3acb1479af68c6c6fc993d8.OrderBias = 0;
        comp4a72d9d8f3acb1479af68c6c6fc993d8.PointSize = 1F;
        comp4a72d9d8f3acb1479af68c6c6fc993d8.RenderFlags = RenderFlags.Cull;
        entity3aa30c920ce1412fa1da02f3b1f48337.Components.Add(comp4a72d9d8f3acb1479af68c6c6fc993d8);
        GSplatCursorFollower compb50baa378b1b4c4d96086a897e9f970e = new GSplatCursorFollower();
        compb50baa378b1b4c4d96086a897e9f970e.Id = new System.Guid(new byte[] { 55, 170, 11, 143, 6, 27, 85, 73, 151, 8, 97, 138, 126, 159, 151, 14 });
        compb50baa378b1b4c4d96086a897e9f970e.IsEnabled = false;
        entity3aa30c920ce1412fa1da02f3b1f48337.Components.Add(compb50baa378b1b4c4d96086a897e9f970e);
        if (entity3aa30c920ce1412fa1da02f3b1f48337.Children == null)
            entity3aa30c920ce1412fa1da02f3b1f48337.Children = new List<SceneItemModel>();
        entity3aa30c920ce1412fa1da02f3b1f48337.Id = new System.Guid(new byte[] { 67, 196, 194, 82, 180, 6, 77, 79, 146, 182, 38, 135, 37, 192, 167, 252 });
        return entity3aa30c920ce1412fa1da02f3b1f48337;
    }
}
