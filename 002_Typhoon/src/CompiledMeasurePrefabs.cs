/*
 * Builds the two measure prefabs in code rather than from prefab files. Each factory fixes its
 * asset id to an EvergineContent constant and derives its path from that id. Create passes a
 * tree-building lambda to CompiledMeasurePrefabs.Create, which stores it as the prefab's root
 * generator, so every call of the generator builds new entities and components. Entity nests the
 * tree and gives every node a Transform3D ahead of the parts passed in.
 */
using System;
using System.Collections.Generic;
using Evergine.Components.Fonts;
using Evergine.Components.Graphics3D;
using Evergine.Framework;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources.Entities;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Graphics;
using Evergine.Framework.Services;
using Evergine.Mathematics;

namespace Typhoon;

/// <summary>
/// Builds the measure point prefab: a small sphere whose back part (tag measurePointBack) takes
/// the hover material.
/// </summary>
public class CompiledMeasurePoint : IAssetSourceFactory
{
    public CompiledMeasurePoint(AssetsService assetsService)
    {
        this.AssetId = EvergineContent.Prefabs.Measures.MeasurePoint_weprefab;
        // The path is the id's text form with the .wepprf extension added.
        this.AssetPath = $"{this.AssetId}.wepprf";
    }

    public Guid? AssetId { get; set; }

    public string AssetPath { get; set; }

    /// <summary>
    /// The root carries no tag; the tagged Back child holds the material, a sphere 0.05 units
    /// across and its renderer.
    /// </summary>
    public AssetSource Create() => CompiledMeasurePrefabs.Create(this.AssetId.Value, () =>
        CompiledMeasurePrefabs.Entity("MeasurePoint", null,
            CompiledMeasurePrefabs.Entity("Back", "measurePointBack",
                new MaterialComponent(), new SphereMesh { Diameter = 0.05f }, new MeshRenderer())));
}

/// <summary>
/// Builds the measure text prefab: the text (tag measureTextContent) over a background plane (tag
/// measureTextBackground).
/// </summary>
public class CompiledMeasureText : IAssetSourceFactory
{
    public CompiledMeasureText(AssetsService assetsService)
    {
        this.AssetId = EvergineContent.Prefabs.Measures.MeasureText_weprefab;
        this.AssetPath = $"{this.AssetId}.wepprf";
    }

    public Guid? AssetId { get; set; }

    public string AssetPath { get; set; }

    public AssetSource Create() => CompiledMeasurePrefabs.Create(this.AssetId.Value, () =>
        CompiledMeasurePrefabs.Entity("MeasureText", null,
            CompiledMeasurePrefabs.Entity("Content", "measureTextContent", new Text3DMesh(), new Text3DRenderer()),
            CompiledMeasurePrefabs.Entity("Background", "measureTextBackground", new MaterialComponent(), new PlaneMesh(), new MeshRenderer())));
}

internal static class CompiledMeasurePrefabs
{
    internal static PrefabSource Create(Guid id, Func<EntityItemModel> root)
    {
        var prefab = new PrefabSource { Header = new AssetHeader(id) };
        prefab.PrefabData = new PrefabDataPart();
        // The generator ignores its argument and runs root again on each call, so two instances
        // never share entity or component objects.
        prefab.PrefabData.RootGenerator = _ => root();
        return prefab;
    }

    internal static EntityItemModel Entity(string name, string tag, params object[] parts)
    {
        // Transform3D is always the first component, ahead of those passed in.
        var entity = new EntityItemModel
        {
            Name = name,
            Tag = tag,
            IsEnabled = true,
            Components = new List<Component> { new Transform3D() },
            Children = new List<SceneItemModel>(),
        };

        foreach (var part in parts)
        {
            // Parts keep their order: components are appended after the transform and anything
            // else becomes a child entity; a part of any other type makes the cast throw
            // InvalidCastException.
            if (part is Component component)
            {
                entity.Components.Add(component);
            }
            else
            {
                entity.Children.Add((SceneItemModel)part);
            }
        }

        return entity;
    }
}
