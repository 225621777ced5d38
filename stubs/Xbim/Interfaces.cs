// Plain stand-in for the Ifc model API beyond what the BIM import reads; what it reads is real: the Ifc4 entity interfaces the callers query, with the attributes they read.
using System.Collections.Generic;
using Xbim.Common;
using Xbim.Ifc4.MeasureResource;

namespace Xbim.Ifc4.Interfaces
{
    public enum IfcUnitEnum
    {
        ABSORBEDDOSEUNIT, AMOUNTOFSUBSTANCEUNIT, AREAUNIT, DOSEEQUIVALENTUNIT, ELECTRICCAPACITANCEUNIT,
        ELECTRICCHARGEUNIT, ELECTRICCONDUCTANCEUNIT, ELECTRICCURRENTUNIT, ELECTRICRESISTANCEUNIT,
        ELECTRICVOLTAGEUNIT, ENERGYUNIT, FORCEUNIT, FREQUENCYUNIT, ILLUMINANCEUNIT, INDUCTANCEUNIT,
        LENGTHUNIT, LUMINOUSFLUXUNIT, LUMINOUSINTENSITYUNIT, MAGNETICFLUXDENSITYUNIT, MAGNETICFLUXUNIT,
        MASSUNIT, PLANEANGLEUNIT, POWERUNIT, PRESSUREUNIT, RADIOACTIVITYUNIT, SOLIDANGLEUNIT,
        THERMODYNAMICTEMPERATUREUNIT, TIMEUNIT, VOLUMEUNIT, USERDEFINED,
    }

    public enum IfcSIPrefix
    {
        EXA, PETA, TERA, GIGA, MEGA, KILO, HECTO, DECA, DECI, CENTI, MILLI, MICRO, NANO, PICO, FEMTO, ATTO,
    }

    /// <summary>
    /// These interfaces declare only the attributes listed, whereas the xBIM Ifc4 interfaces carry
    /// every schema attribute and inverse of each entity.
    /// </summary>
    public interface IIfcRepresentationItem : IPersistEntity
    {
    }

    public interface IIfcPresentationStyleSelect : IPersistEntity
    {
    }

    public interface IIfcSurfaceStyleElementSelect : IPersistEntity
    {
    }

    /// <summary>
    /// Red, Green and Blue are plain doubles here, where xBIM types them as
    /// IfcNormalisedRatioMeasure.
    /// </summary>
    public interface IIfcColourRgb : IPersistEntity
    {
        double Red { get; }

        double Green { get; }

        double Blue { get; }
    }

    public interface IIfcSurfaceStyleRendering : IIfcSurfaceStyleElementSelect
    {
        IIfcColourRgb SurfaceColour { get; }

        double? Transparency { get; }
    }

    public interface IIfcSurfaceStyle : IIfcPresentationStyleSelect
    {
        string Name { get; }

        IItemSet<IIfcSurfaceStyleElementSelect> Styles { get; }
    }

    public interface IIfcPresentationStyleAssignment : IIfcPresentationStyleSelect
    {
        IItemSet<IIfcPresentationStyleSelect> Styles { get; }
    }

    public interface IIfcStyledItem : IIfcRepresentationItem
    {
        IIfcRepresentationItem Item { get; }

        IItemSet<IIfcPresentationStyleSelect> Styles { get; }
    }

    public interface IIfcCartesianPointList3D : IPersistEntity
    {
        IItemSet<IItemSet<IfcLengthMeasure>> CoordList { get; }
    }

    public interface IIfcColourRgbList : IPersistEntity
    {
        IItemSet<IItemSet<IfcNormalisedRatioMeasure>> ColourList { get; }
    }

    public interface IIfcIndexedColourMap : IPersistEntity
    {
        IIfcTessellatedFaceSet MappedTo { get; }

        IIfcColourRgbList Colours { get; }

        IItemSet<IfcPositiveInteger> ColourIndex { get; }
    }

    public interface IIfcTessellatedFaceSet : IIfcRepresentationItem
    {
        IIfcCartesianPointList3D Coordinates { get; }

        IEnumerable<IIfcIndexedColourMap> HasColours { get; }
    }

    public interface IIfcTriangulatedFaceSet : IIfcTessellatedFaceSet
    {
        IItemSet<IItemSet<IfcPositiveInteger>> CoordIndex { get; }
    }

    public interface IIfcIndexedPolygonalFace : IPersistEntity
    {
        IItemSet<IfcPositiveInteger> CoordIndex { get; }
    }

    public interface IIfcPolygonalFaceSet : IIfcTessellatedFaceSet
    {
        IItemSet<IIfcIndexedPolygonalFace> Faces { get; }
    }

    /// <summary>
    /// RepresentationIdentifier and RepresentationType are plain strings here, where xBIM gives
    /// them as nullable IfcLabel values.
    /// </summary>
    public interface IIfcRepresentation : IPersistEntity
    {
        string RepresentationIdentifier { get; }

        string RepresentationType { get; }

        IItemSet<IIfcRepresentationItem> Items { get; }
    }

    public interface IIfcShapeRepresentation : IIfcRepresentation
    {
    }

    public interface IIfcProductRepresentation : IPersistEntity
    {
        IItemSet<IIfcRepresentation> Representations { get; }
    }

    public interface IIfcCartesianPoint : IPersistEntity
    {
        IItemSet<IfcLengthMeasure> Coordinates { get; }
    }

    public interface IIfcDirection : IPersistEntity
    {
        IItemSet<double> DirectionRatios { get; }
    }

    public interface IIfcAxis2Placement3D : IPersistEntity
    {
        IIfcCartesianPoint Location { get; }

        IIfcDirection Axis { get; }

        IIfcDirection RefDirection { get; }
    }

    public interface IIfcObjectPlacement : IPersistEntity
    {
    }

    public interface IIfcLocalPlacement : IIfcObjectPlacement
    {
        IIfcObjectPlacement PlacementRelTo { get; }

        IIfcAxis2Placement3D RelativePlacement { get; }
    }

    public interface IIfcRepresentationMap : IPersistEntity
    {
        IIfcAxis2Placement3D MappingOrigin { get; }

        IIfcRepresentation MappedRepresentation { get; }
    }

    public interface IIfcMappedItem : IIfcRepresentationItem
    {
        IIfcRepresentationMap MappingSource { get; }
    }

    /// <summary>
    /// GlobalId and Name are plain strings here, where xBIM types them as IfcGloballyUniqueId and
    /// nullable IfcLabel.
    /// </summary>
    public interface IIfcProduct : IPersistEntity
    {
        string GlobalId { get; }

        string Name { get; }

        IIfcObjectPlacement ObjectPlacement { get; }

        IIfcProductRepresentation Representation { get; }
    }

    public interface IIfcSIUnit : IPersistEntity
    {
        IfcUnitEnum? UnitType { get; }

        IfcSIPrefix? Prefix { get; }
    }

    public interface IIfcPresentationLayerAssignment : IPersistEntity
    {
        string Name { get; }

        IItemSet<IPersistEntity> AssignedItems { get; }
    }
}
