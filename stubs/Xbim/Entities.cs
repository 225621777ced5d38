// Plain stand-in for the Ifc model API beyond what the BIM import reads; what it reads is real: typed views of the queried Ifc instances, attributes read by position from the STEP record.
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Common.Step21;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.PresentationOrganizationResource;

namespace Xbim.Ifc.Entities
{
    public abstract class Entity : IPersistEntity
    {
        private readonly Dictionary<int, object> cache = new Dictionary<int, object>();
        private StepRecord record;

        internal IfcStore Model;

        public int EntityLabel => this.record.Label;

        public string ExpressTypeName => this.record.Type;

        internal void Init(StepRecord record, IfcStore model)
        {
            this.record = record;
            this.Model = model;
        }

        protected object Arg(int i) => i < this.record.Args.Count ? this.Model.Resolve(this.record.Args[i]) : null;

        protected T Ref<T>(int i)
            where T : class => this.Arg(i) as T;

        protected string Str(int i) => this.Arg(i) as string;

        protected double? Num(int i) => ToDouble(this.Arg(i));

        protected TEnum? Enum<TEnum>(int i)
            where TEnum : struct => this.Arg(i) is StepEnum e && System.Enum.TryParse(e.Value, out TEnum v) ? v : (TEnum?)null;

        protected IItemSet<T> List<T>(int i, Func<object, T> convert) => this.Cached(i, () => ToSet(this.Arg(i), convert));

        protected IItemSet<IItemSet<T>> Lists<T>(int i, Func<object, T> convert) =>
            this.Cached(i, () => ToSet(this.Arg(i), inner => ToSet(inner, convert)));

        protected IItemSet<T> Refs<T>(int i)
            where T : class => this.List(i, v => this.Model.Resolve(v) as T);

        protected T Cached<T>(int key, Func<T> create)
        {
            if (!this.cache.TryGetValue(key, out var value))
            {
                value = create();
                this.cache[key] = value;
            }

            return (T)value;
        }

        internal static double? ToDouble(object value) => value switch
        {
            double d => d,
            long l => l,
            StepTyped t => ToDouble(t.Value),
            _ => null,
        };

        private static IItemSet<T> ToSet<T>(object value, Func<object, T> convert)
        {
            var set = new ItemSet<T>();
            if (value is List<object> list)
            {
                foreach (var item in list)
                {
                    var converted = convert(item);
                    if (converted != null)
                    {
                        set.Add(converted);
                    }
                }
            }

            return set;
        }

        protected static IfcPositiveInteger Int(object v) => (long)(ToDouble(v) ?? 0);

        protected static IfcLengthMeasure Length(object v) => ToDouble(v) ?? 0;

        protected static IfcNormalisedRatioMeasure Ratio(object v) => ToDouble(v) ?? 0;
    }

    internal static class EntityFactory
    {
        public static IPersistEntity Create(StepRecord record, IfcStore model, Dictionary<int, string> types)
        {
            Entity entity = record.Type switch
            {
                "IFCCARTESIANPOINTLIST3D" => new CartesianPointList3D(),
                "IFCTRIANGULATEDFACESET" => new TriangulatedFaceSet(),
                "IFCPOLYGONALFACESET" => new PolygonalFaceSet(),
                "IFCINDEXEDPOLYGONALFACE" or "IFCINDEXEDPOLYGONALFACEWITHVOIDS" => new IndexedPolygonalFace(),
                "IFCINDEXEDCOLOURMAP" => new IndexedColourMap(),
                "IFCCOLOURRGBLIST" => new ColourRgbList(),
                "IFCCOLOURRGB" => new ColourRgb(),
                "IFCSTYLEDITEM" => new StyledItem(),
                "IFCSURFACESTYLE" => new SurfaceStyle(),
                "IFCSURFACESTYLERENDERING" => new SurfaceStyleRendering(),
                "IFCPRESENTATIONSTYLEASSIGNMENT" => new PresentationStyleAssignment(),
                "IFCSHAPEREPRESENTATION" => new ShapeRepresentation(),
                "IFCPRODUCTDEFINITIONSHAPE" => new ProductDefinitionShape(),
                "IFCLOCALPLACEMENT" => new LocalPlacement(),
                "IFCAXIS2PLACEMENT3D" => new Axis2Placement3D(),
                "IFCCARTESIANPOINT" => new CartesianPoint(),
                "IFCDIRECTION" => new Direction(),
                "IFCMAPPEDITEM" => new MappedItem(),
                "IFCREPRESENTATIONMAP" => new RepresentationMap(),
                "IFCSIUNIT" => new SIUnit(),
                "IFCPRESENTATIONLAYERASSIGNMENT" => new IfcPresentationLayerAssignment(),
                _ => IsProduct(record, types) ? new Product() : new UntypedEntity(),
            };

            entity.Init(record, model);
            return entity;
        }

        /// <summary>
        /// Every product kind starts with GlobalId, OwnerHistory, Name, Description, ObjectType,
        /// ObjectPlacement and Representation, the last one naming a product definition shape.
        /// </summary>
        private static bool IsProduct(StepRecord record, Dictionary<int, string> types)
        {
            return record.Args.Count >= 7 &&
                record.Args[0] is string &&
                record.Args[6] is StepRef representation &&
                types.TryGetValue(representation.Label, out var type) &&
                type == "IFCPRODUCTDEFINITIONSHAPE";
        }
    }

    internal sealed class UntypedEntity : Entity
    {
    }

    internal sealed class CartesianPointList3D : Entity, IIfcCartesianPointList3D
    {
        public IItemSet<IItemSet<IfcLengthMeasure>> CoordList => this.Lists(0, Length);
    }

    internal abstract class TessellatedFaceSet : Entity, IIfcTessellatedFaceSet
    {
        public IIfcCartesianPointList3D Coordinates => this.Ref<IIfcCartesianPointList3D>(0);

        public IEnumerable<IIfcIndexedColourMap> HasColours =>
            this.Cached(-1, () => this.Model.Instances.OfType<IIfcIndexedColourMap>().Where(m => m.MappedTo == this).ToList());
    }

    internal sealed class TriangulatedFaceSet : TessellatedFaceSet, IIfcTriangulatedFaceSet
    {
        public IItemSet<IItemSet<IfcPositiveInteger>> CoordIndex => this.Lists(3, Int);
    }

    internal sealed class PolygonalFaceSet : TessellatedFaceSet, IIfcPolygonalFaceSet
    {
        public IItemSet<IIfcIndexedPolygonalFace> Faces => this.Refs<IIfcIndexedPolygonalFace>(2);
    }

    internal sealed class IndexedPolygonalFace : Entity, IIfcIndexedPolygonalFace
    {
        public IItemSet<IfcPositiveInteger> CoordIndex => this.List(0, Int);
    }

    internal sealed class IndexedColourMap : Entity, IIfcIndexedColourMap
    {
        public IIfcTessellatedFaceSet MappedTo => this.Ref<IIfcTessellatedFaceSet>(0);

        public IIfcColourRgbList Colours => this.Ref<IIfcColourRgbList>(2);

        public IItemSet<IfcPositiveInteger> ColourIndex => this.List(3, Int);
    }

    internal sealed class ColourRgbList : Entity, IIfcColourRgbList
    {
        public IItemSet<IItemSet<IfcNormalisedRatioMeasure>> ColourList => this.Lists(0, Ratio);
    }

    internal sealed class ColourRgb : Entity, IIfcColourRgb
    {
        public double Red => this.Num(1) ?? 0;

        public double Green => this.Num(2) ?? 0;

        public double Blue => this.Num(3) ?? 0;
    }

    internal sealed class StyledItem : Entity, IIfcStyledItem
    {
        public IIfcRepresentationItem Item => this.Ref<IIfcRepresentationItem>(0);

        public IItemSet<IIfcPresentationStyleSelect> Styles => this.Refs<IIfcPresentationStyleSelect>(1);
    }

    internal sealed class SurfaceStyle : Entity, IIfcSurfaceStyle
    {
        public string Name => this.Str(0);

        public IItemSet<IIfcSurfaceStyleElementSelect> Styles => this.Refs<IIfcSurfaceStyleElementSelect>(2);
    }

    internal sealed class SurfaceStyleRendering : Entity, IIfcSurfaceStyleRendering
    {
        public IIfcColourRgb SurfaceColour => this.Ref<IIfcColourRgb>(0);

        public double? Transparency => this.Num(1);
    }

    internal sealed class PresentationStyleAssignment : Entity, IIfcPresentationStyleAssignment
    {
        public IItemSet<IIfcPresentationStyleSelect> Styles => this.Refs<IIfcPresentationStyleSelect>(0);
    }

    internal sealed class ShapeRepresentation : Entity, IIfcShapeRepresentation
    {
        public string RepresentationIdentifier => this.Str(1);

        public string RepresentationType => this.Str(2);

        public IItemSet<IIfcRepresentationItem> Items => this.Refs<IIfcRepresentationItem>(3);
    }

    internal sealed class ProductDefinitionShape : Entity, IIfcProductRepresentation
    {
        public IItemSet<IIfcRepresentation> Representations => this.Refs<IIfcRepresentation>(2);
    }

    internal sealed class LocalPlacement : Entity, IIfcLocalPlacement
    {
        public IIfcObjectPlacement PlacementRelTo => this.Ref<IIfcObjectPlacement>(0);

        public IIfcAxis2Placement3D RelativePlacement => this.Ref<IIfcAxis2Placement3D>(1);
    }

    internal sealed class Axis2Placement3D : Entity, IIfcAxis2Placement3D
    {
        public IIfcCartesianPoint Location => this.Ref<IIfcCartesianPoint>(0);

        public IIfcDirection Axis => this.Ref<IIfcDirection>(1);

        public IIfcDirection RefDirection => this.Ref<IIfcDirection>(2);
    }

    internal sealed class CartesianPoint : Entity, IIfcCartesianPoint
    {
        public IItemSet<IfcLengthMeasure> Coordinates => this.List(0, Length);
    }

    internal sealed class Direction : Entity, IIfcDirection
    {
        public IItemSet<double> DirectionRatios => this.List(0, v => ToDouble(v) ?? 0);
    }

    internal sealed class MappedItem : Entity, IIfcMappedItem
    {
        public IIfcRepresentationMap MappingSource => this.Ref<IIfcRepresentationMap>(0);
    }

    internal sealed class RepresentationMap : Entity, IIfcRepresentationMap
    {
        public IIfcAxis2Placement3D MappingOrigin => this.Ref<IIfcAxis2Placement3D>(0);

        public IIfcRepresentation MappedRepresentation => this.Ref<IIfcRepresentation>(1);
    }

    internal sealed class SIUnit : Entity, IIfcSIUnit
    {
        public IfcUnitEnum? UnitType => this.Enum<IfcUnitEnum>(1);

        public IfcSIPrefix? Prefix => this.Enum<IfcSIPrefix>(2);
    }

    internal sealed class Product : Entity, IIfcProduct
    {
        public string GlobalId => this.Str(0);

        public string Name => this.Str(2);

        public IIfcObjectPlacement ObjectPlacement => this.Ref<IIfcObjectPlacement>(5);

        public IIfcProductRepresentation Representation => this.Ref<IIfcProductRepresentation>(6);
    }
}

namespace Xbim.Ifc4.PresentationOrganizationResource
{
    /// <summary>
    /// A layer and the items assigned to it.
    /// </summary>
    public class IfcPresentationLayerAssignment : Xbim.Ifc.Entities.Entity, IIfcPresentationLayerAssignment
    {
        internal IfcPresentationLayerAssignment()
        {
        }

        public string Name => this.Str(0);

        public IItemSet<IPersistEntity> AssignedItems => this.Refs<IPersistEntity>(2);
    }
}
