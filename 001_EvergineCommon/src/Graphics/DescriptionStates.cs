using Evergine.Common.Graphics;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// Available Blend state flags.
    /// </summary>
    public enum BlendStateEnum
    {
        /// <summary>
        /// Opaque
        /// </summery>
        Opaque = 0,

        /// <summary>
        /// Alpha blend
        /// </summery>
        AlphaBlend = 1,

        /// <summary>
        /// Alpha non premultiplied
        /// </summery>
        AlphaNonPremultiplied = 2,

        /// <summary>
        /// Additive
        /// </summery>
        Additive = 3,

        /// <summary>
        /// Multiplicative
        /// </summery>
        Multiplicative = 4,

        /// <summary>
        /// Custom
        /// </summery>
        Custom = 5,
    }

    /// <summary>
    /// An enumeration which specifies the blend options (pixel shader values).
    /// </summary>
    public enum Blend : byte
    {
        /// <summary>
        /// Blend factor is (0, 0, 0, 0).
        /// </summary>
        Zero = 1,

        /// <summary>
        /// Blend factor is (1, 1, 1, 1).
        /// </summary>
        One = 2,

        /// <summary>
        /// Color blend factor (rs, gs, bs, as).
        /// </summary>
        SourceColor = 3,

        /// <summary>
        /// Color blend factor (1-rs, gs-1, bs-1, as-1).
        /// </summary>
        InverseSourceColor = 4,

        /// <summary>
        /// Alpha blend factor (as, as, as, as).
        /// </summary>
        SourceAlpha = 5,

        /// <summary>
        /// Alpha blend factor (1-as, 1-as, 1-as, 1-as).
        /// </summary>
        InverseSourceAlpha = 6,

        /// <summary>
        /// Alpha blend factor (ad, ad, ad, ad).
        /// </summary>
        DestinationAlpha = 7,

        /// <summary>
        /// Alpha blend factor (1-ad, 1-ad, 1-ad, 1-ad).
        /// </summary>
        InverseDestinationAlpha = 8,

        /// <summary>
        /// Color blend factor (rd, gd, bd, ad).
        /// </summary>
        DestinationColor = 9,

        /// <summary>
        /// Color blend factor (1-rd, 1-gd, 1-bd, 1-ad).
        /// </summary>
        InverseDestinationColor = 10,

        /// <summary>
        /// Color blend factor (f,f,f,1), where f = min(rs, 1-rd)
        /// </summary>
        SourceAlphaSaturate = 11,

        /// <summary>
        /// Constant color blend factor.
        /// </summary>
        BlendFactor = 14,

        /// <summary>
        /// Inverted constant color blend factor.
        /// </summary>
        InverseBlendFactor = 15,

        /// <summary>
        /// Second source color blend factor.
        /// </summary>
        SecondarySourceColor = 16,

        /// <summary>
        /// Inverted source color blend factor.
        /// </summary>
        InverseSecondarySourceColor = 17,

        /// <summary>
        /// Second source alpha blend factor.
        /// </summary>
        SecondarySourceAlpha = 18,

        /// <summary>
        /// Inverted secondary source alpha blend factor.
        /// </summary>
        InverseSecondarySourceAlpha = 19,
    }

    /// <summary>
    /// An enumeration which specifies RGB or alpha light type.
    /// </summary>
    public enum BlendOperation : byte
    {
        /// <summary>
        /// Add source 1 and source 2.
        /// </summary>
        Add = 1,

        /// <summary>
        /// Subtract source 1 from source 2.
        /// </summary>
        Substract,

        /// <summary>
        /// Subtract source 2 from source 1.
        /// </summary>
        ReverseSubstract,

        /// <summary>
        /// Find the minimum of source 1 and source 2.
        /// </summary>
        Min,

        /// <summary>
        /// Find the maximum of source 1 and source 2.
        /// </summary>
        Max,
    }

    /// <summary>
    /// Containes blender mode options.
    /// </summary>
    public enum BlendMode : byte
    {
        /// <summary>
        /// Opaque
        /// </summery>
        Opaque = 0,

        /// <summary>
        /// Alpha blend
        /// </summery>
        AlphaBlend = 1,

        /// <summary>
        /// Additive
        /// </summery>
        Additive = 2,

        /// <summary>
        /// Non premultiplied
        /// </summery>
        NonPremultiplied = 3,
    }
}
