using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using Evergine.Runtimes.IFC.DataTypes;
using Evergine.Runtimes.IFC.Helpers;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;

namespace Evergine.Runtimes.IFC;

/// <summary>
/// Reads an IFC file into a model: one child node per tessellated face set of every placed
/// product, under a root node that turns the Z-up IFC axes into Y-up and applies the length unit.
/// </summary>
public class IFCRuntime
{
    public static IFCRuntime Instance { get; } = new IFCRuntime();

    /// <summary>
    /// Reports the reading of the file, 0 to 100.
    /// </summary>
    public IProgress<int> OpenProgress { get; set; }

    /// <summary>
    /// Reports the gathering of the placed shapes of the products, 0 to 100.
    /// </summary>
    public IProgress<int> ContextProgress { get; set; }

    /// <summary>
    /// Reports the conversion of the shapes into vertices, 0 to 100.
    /// </summary>
    public IProgress<int> GeometryProgress { get; set; }

    public async Task<Model> Read(string filePath)
    {
        var (shapes, lengthScale) = await Task.Run(() => this.ReadShapes(filePath));
        var graphicsContext = Application.Current?.Container.Resolve<GraphicsContext>();
        return CreateModel(graphicsContext, Path.GetFileNameWithoutExtension(filePath), shapes, lengthScale);
    }

    private (List<IFCShape> Shapes, float LengthScale) ReadShapes(string filePath)
    {
        using var model = IfcStore.Open(filePath, (progress, _) => this.OpenProgress?.Report(progress));

        var items = new List<(IIfcTessellatedFaceSet FaceSet, Matrix4x4 Transform)>();
        var products = model.Instances.OfType<IIfcProduct>().Where(p => p.Representation != null).ToList();
        for (int i = 0; i < products.Count; i++)
        {
            var placement = GetPlacement(products[i].ObjectPlacement);
            foreach (var representation in products[i].Representation.Representations.OfType<IIfcShapeRepresentation>())
            {
                CollectItems(representation, placement, items);
            }

            this.ContextProgress?.Report((i + 1) * 100 / products.Count);
        }

        var shapes = new List<IFCShape>();
        for (int i = 0; i < items.Count; i++)
        {
            var (faceSet, transform) = items[i];
            IFCMeshHelpers.ConvertFromTessellatedFaceSet(faceSet, model, out var vertices, out var indices, false);
            if (vertices.Length > 0)
            {
                shapes.Add(new IFCShape
                {
                    Id = Guid.NewGuid(),
                    Vertices = vertices,
                    Indices = indices,
                    WorldTransform = transform,
                    MaterialIndex = GetMaterialIndex(faceSet, model),
                });
            }

            this.GeometryProgress?.Report((i + 1) * 100 / items.Count);
        }

        return (shapes, GetLengthScale(model));
    }

    /// <summary>
    /// Face sets are taken directly or through mapped representations, whose origin is placed
    /// relative to the product.
    /// </summary>
    private static void CollectItems(IIfcRepresentation representation, Matrix4x4 transform, List<(IIfcTessellatedFaceSet, Matrix4x4)> items)
    {
        foreach (var item in representation.Items)
        {
            if (item is IIfcTessellatedFaceSet faceSet)
            {
                items.Add((faceSet, transform));
            }
            else if (item is IIfcMappedItem mapped && mapped.MappingSource?.MappedRepresentation != null)
            {
                CollectItems(mapped.MappingSource.MappedRepresentation, GetAxisPlacement(mapped.MappingSource.MappingOrigin) * transform, items);
            }
        }
    }

    private static int GetMaterialIndex(IIfcTessellatedFaceSet faceSet, IfcStore model)
    {
        var style = model.Instances.OfType<IIfcStyledItem>()
            .Where(si => si.Item == faceSet)
            .SelectMany(si => si.Styles)
            .FirstOrDefault();

        return style == null ? IFCColorHelpers.OPAQUE_INDEX : IFCColorHelpers.GetMaterialIndexFromStyle(style.EntityLabel, model);
    }

    private static Matrix4x4 GetPlacement(IIfcObjectPlacement placement)
    {
        if (placement is IIfcLocalPlacement local)
        {
            return GetAxisPlacement(local.RelativePlacement) * GetPlacement(local.PlacementRelTo);
        }

        return Matrix4x4.Identity;
    }

    /// <summary>
    /// Axis is the local Z and RefDirection the local X (made normal to Z); they default to the
    /// world axes.
    /// </summary>
    private static Matrix4x4 GetAxisPlacement(IIfcAxis2Placement3D placement)
    {
        if (placement == null)
        {
            return Matrix4x4.Identity;
        }

        var z = ToVector(placement.Axis?.DirectionRatios, Vector3.UnitZ);
        var x = ToVector(placement.RefDirection?.DirectionRatios, Vector3.UnitX);
        z = Vector3.Normalize(z);
        x = Vector3.Normalize(x - (z * Vector3.Dot(x, z)));
        var y = Vector3.Cross(z, x);
        var location = ToVector(placement.Location?.Coordinates?.Select(c => (double)c).ToList(), Vector3.Zero);

        return new Matrix4x4(
            x.X, x.Y, x.Z, 0,
            y.X, y.Y, y.Z, 0,
            z.X, z.Y, z.Z, 0,
            location.X, location.Y, location.Z, 1);
    }

    private static Vector3 ToVector(IList<double> values, Vector3 defaultValue)
    {
        if (values == null || values.Count < 2)
        {
            return defaultValue;
        }

        return new Vector3((float)values[0], (float)values[1], values.Count > 2 ? (float)values[2] : 0);
    }

    /// <summary>
    /// Metres per model length unit, from the SI length unit and its prefix.
    /// </summary>
    private static float GetLengthScale(IfcStore model)
    {
        var unit = model.Instances.OfType<IIfcSIUnit>().FirstOrDefault(u => u.UnitType == IfcUnitEnum.LENGTHUNIT);
        return unit?.Prefix switch
        {
            IfcSIPrefix.KILO => 1000f,
            IfcSIPrefix.DECI => 0.1f,
            IfcSIPrefix.CENTI => 0.01f,
            IfcSIPrefix.MILLI => 0.001f,
            IfcSIPrefix.MICRO => 0.000001f,
            _ => 1f,
        };
    }

    /// <summary>
    /// The root node turns the Z-up IFC axes into Y-up with a quarter turn about X (IFC +Y, north,
    /// becomes -Z) and scales the model length unit to metres.
    /// </summary>
    private static Model CreateModel(GraphicsContext graphicsContext, string name, List<IFCShape> shapes, float lengthScale)
    {
        var root = new NodeContent
        {
            Name = name,
            Orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -MathHelper.PiOver2),
            Scale = new Vector3(lengthScale),
        };

        var nodes = new List<NodeContent> { root };
        var containers = new List<MeshContainer>();
        foreach (var shape in shapes)
        {
            var mesh = IFCMeshHelpers.CreateEvergineMesh(graphicsContext, shape.Vertices, shape.Indices);
            mesh.MaterialIndex = shape.MaterialIndex;

            var container = new MeshContainer
            {
                Name = shape.Id.ToString(),
                Meshes = new List<Mesh> { mesh },
            };
            containers.Add(container);

            nodes.Add(new NodeContent
            {
                Name = container.Name,
                Parent = root,
                Mesh = container,
                Translation = shape.WorldTransform.Translation,
                Orientation = shape.WorldTransform.Orientation,
                Children = Array.Empty<NodeContent>(),
                ChildIndices = Array.Empty<int>(),
            });
        }

        root.Children = nodes.Skip(1).ToArray();
        root.ChildIndices = Enumerable.Range(1, shapes.Count).ToArray();

        var model = new Model
        {
            Id = Guid.NewGuid(),
            AllNodes = nodes.ToArray(),
            RootNodes = new[] { 0 },
            MeshContainers = containers.ToArray(),
            OwnMeshBuffers = true,
            Materials = new List<(string AssignedTo, Guid MaterialID)>
            {
                ("Transparent", DefaultResourcesIDs.DefaultMaterialID),
                ("Opaque", DefaultResourcesIDs.DefaultMaterialID),
            },
        };
        model.RefreshBoundingBox();
        return model;
    }
}
