using Evergine.Mathematics;

namespace Typhoon.Effects.Selection.GaussianSplatting;

/// <summary>
/// Equivalent of Gpu Gaussian Splatting SplatSourceDataUnpacked
/// </summary>
public struct SplatSourceData
{
     /// <summary>
     /// Packed transform words kept as raw uints.
     /// </summary>
     public UInt4 TransformA;
     public UInt4 Attributes;
}
