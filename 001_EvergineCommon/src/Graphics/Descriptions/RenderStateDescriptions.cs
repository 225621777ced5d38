/*
 * Describes a graphics pipeline's fixed-function state as plain value types: rasterizer, blend and
 * depth-stencil settings, combined with a stencil reference in RenderStateDescription. Each struct
 * compares and hashes field by field, and nested structs are compared through their own Equals, so
 * two descriptions match only when every field at every level matches. Each Default getter builds
 * a fresh value on every access. The preset classes copy one of those defaults and overwrite a few
 * fields. RenderStateDescription.Default is assembled from three presets, so changing a preset
 * also changes that default.
 */
using System;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// Stencil buffer operations.
    /// </summary>
    public enum StencilOperation : byte
    {
        /// <summary>
        /// Numbering starts at 1, so a zero-initialized field of this type holds 0, which names no
        /// member; the Default getters below assign Keep explicitly for that reason.
        /// </summary>
        Keep = 1,
        Zero = 2,
        Replace = 3,
        IncrementSaturation = 4,
        DecrementSaturation = 5,
        Invert = 6,
        Increment = 7,
        Decrement = 8,
    }

    /// <summary>
    /// How one render target blends the pixel shader output with its contents.
    /// </summary>
    public struct BlendStateRenderTargetDescription : IEquatable<BlendStateRenderTargetDescription>
    {
        public bool BlendEnable;
        public Blend SourceBlendColor;
        public Blend DestinationBlendColor;
        public BlendOperation BlendOperationColor;
        public Blend SourceBlendAlpha;
        public Blend DestinationBlendAlpha;
        public BlendOperation BlendOperationAlpha;
        public ColorWriteChannels ColorWriteChannels;

        /// <summary>
        /// One, Zero and Add give source * 1 + target * 0, which is the source. For example, a
        /// source of 0.3 over a target of 0.9 yields 0.3, so turning BlendEnable on without
        /// changing the factors still writes the source unchanged.
        /// </summary>
        public static BlendStateRenderTargetDescription Default => new BlendStateRenderTargetDescription
        {
            BlendEnable = false,
            SourceBlendColor = Blend.One,
            DestinationBlendColor = Blend.Zero,
            BlendOperationColor = BlendOperation.Add,
            SourceBlendAlpha = Blend.One,
            DestinationBlendAlpha = Blend.Zero,
            BlendOperationAlpha = BlendOperation.Add,
            ColorWriteChannels = ColorWriteChannels.All,
        };

        /// <summary>
        /// Every field counts, including factors that do nothing while BlendEnable is false, so two
        /// disabled targets with different factors are unequal.
        /// </summary>
        public bool Equals(BlendStateRenderTargetDescription other)
        {
            return this.BlendEnable == other.BlendEnable && this.SourceBlendColor == other.SourceBlendColor && this.DestinationBlendColor == other.DestinationBlendColor
                && this.BlendOperationColor == other.BlendOperationColor && this.SourceBlendAlpha == other.SourceBlendAlpha && this.DestinationBlendAlpha == other.DestinationBlendAlpha
                && this.BlendOperationAlpha == other.BlendOperationAlpha && this.ColorWriteChannels == other.ColorWriteChannels;
        }

        /// <summary>
        /// A null, or a boxed value of any other type, fails the pattern match and returns false.
        /// </summary>
        public override bool Equals(object obj) => obj is BlendStateRenderTargetDescription other && this.Equals(other);

        /// <summary>
        /// HashCode.Combine accepts at most eight values, which is exactly this struct's field
        /// count. HashCode is seeded per process, so these hashes are not stable across runs and
        /// must not be stored.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(this.BlendEnable, this.SourceBlendColor, this.DestinationBlendColor, this.BlendOperationColor, this.SourceBlendAlpha, this.DestinationBlendAlpha, this.BlendOperationAlpha, this.ColorWriteChannels);
    }

    /// <summary>
    /// The blend state of the output merger: per render target blending (target 0 for all when
    /// blending is not independent).
    /// </summary>
    public struct BlendStateDescription : IEquatable<BlendStateDescription>
    {
        public bool AlphaToCoverageEnable;
        /// <summary>
        /// The struct summary says that when this is false, RenderTarget0 applies to all targets;
        /// RenderTarget1 to RenderTarget7 are still stored, compared and hashed.
        /// </summary>
        public bool IndependentBlendEnable;
        public BlendStateRenderTargetDescription RenderTarget0;
        public BlendStateRenderTargetDescription RenderTarget1;
        public BlendStateRenderTargetDescription RenderTarget2;
        public BlendStateRenderTargetDescription RenderTarget3;
        public BlendStateRenderTargetDescription RenderTarget4;
        public BlendStateRenderTargetDescription RenderTarget5;
        public BlendStateRenderTargetDescription RenderTarget6;
        public BlendStateRenderTargetDescription RenderTarget7;

        /// <summary>
        /// Only the eight targets are assigned here, so both flags stay false. Unlike
        /// default(BlendStateDescription), which leaves every target zeroed, this getter gives each
        /// target the opaque settings of BlendStateRenderTargetDescription.Default.
        /// </summary>
        public static BlendStateDescription Default => new BlendStateDescription
        {
            RenderTarget0 = BlendStateRenderTargetDescription.Default,
            RenderTarget1 = BlendStateRenderTargetDescription.Default,
            RenderTarget2 = BlendStateRenderTargetDescription.Default,
            RenderTarget3 = BlendStateRenderTargetDescription.Default,
            RenderTarget4 = BlendStateRenderTargetDescription.Default,
            RenderTarget5 = BlendStateRenderTargetDescription.Default,
            RenderTarget6 = BlendStateRenderTargetDescription.Default,
            RenderTarget7 = BlendStateRenderTargetDescription.Default,
        };

        /// <summary>
        /// All eight targets are compared even when IndependentBlendEnable is false. Two
        /// descriptions that differ only in targets 1 to 7 are therefore unequal, even though those
        /// targets are the ones the struct summary says are not used.
        /// </summary>
        public bool Equals(BlendStateDescription other)
        {
            return this.AlphaToCoverageEnable == other.AlphaToCoverageEnable && this.IndependentBlendEnable == other.IndependentBlendEnable
                && this.RenderTarget0.Equals(other.RenderTarget0) && this.RenderTarget1.Equals(other.RenderTarget1) && this.RenderTarget2.Equals(other.RenderTarget2) && this.RenderTarget3.Equals(other.RenderTarget3) && this.RenderTarget4.Equals(other.RenderTarget4) && this.RenderTarget5.Equals(other.RenderTarget5) && this.RenderTarget6.Equals(other.RenderTarget6) && this.RenderTarget7.Equals(other.RenderTarget7);
        }

        public override bool Equals(object obj) => obj is BlendStateDescription other && this.Equals(other);

        /// <summary>
        /// Ten values exceed Combine's limit of eight, so an incremental HashCode is used. The
        /// order of the Add calls affects the result, and each nested target contributes its own
        /// GetHashCode.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(this.AlphaToCoverageEnable);
            hash.Add(this.IndependentBlendEnable);
            hash.Add(this.RenderTarget0);
            hash.Add(this.RenderTarget1);
            hash.Add(this.RenderTarget2);
            hash.Add(this.RenderTarget3);
            hash.Add(this.RenderTarget4);
            hash.Add(this.RenderTarget5);
            hash.Add(this.RenderTarget6);
            hash.Add(this.RenderTarget7);
            return hash.ToHashCode();
        }
    }

    /// <summary>
    /// The stencil operations for one face.
    /// </summary>
    public struct DepthStencilOperationDescription : IEquatable<DepthStencilOperationDescription>
    {
        public StencilOperation StencilFailOperation;
        public StencilOperation StencilDepthFailOperation;
        public StencilOperation StencilPassOperation;
        public ComparisonFunction StencilFunction;

        /// <summary>
        /// With StencilFunction Always, the stencil test passes for every pixel, and Keep on all
        /// three outcomes leaves the stencil buffer unchanged.
        /// </summary>
        public static DepthStencilOperationDescription Default => new DepthStencilOperationDescription
        {
            StencilFailOperation = StencilOperation.Keep,
            StencilDepthFailOperation = StencilOperation.Keep,
            StencilPassOperation = StencilOperation.Keep,
            StencilFunction = ComparisonFunction.Always,
        };

        /// <summary>
        /// Matches on all four fields, regardless of whether the owning state has stencil enabled.
        /// </summary>
        public bool Equals(DepthStencilOperationDescription other)
        {
            return this.StencilFailOperation == other.StencilFailOperation && this.StencilDepthFailOperation == other.StencilDepthFailOperation
                && this.StencilPassOperation == other.StencilPassOperation && this.StencilFunction == other.StencilFunction;
        }

        public override bool Equals(object obj) => obj is DepthStencilOperationDescription other && this.Equals(other);

        public override int GetHashCode() => HashCode.Combine(this.StencilFailOperation, this.StencilDepthFailOperation, this.StencilPassOperation, this.StencilFunction);
    }

    /// <summary>
    /// The depth and stencil tests.
    /// </summary>
    public struct DepthStencilStateDescription : IEquatable<DepthStencilStateDescription>
    {
        public bool DepthEnable;
        public bool DepthWriteMask;
        public ComparisonFunction DepthFunction;
        public bool StencilEnable;
        public byte StencilReadMask;
        public byte StencilWriteMask;
        public DepthStencilOperationDescription FrontFace;
        public DepthStencilOperationDescription BackFace;

        /// <summary>
        /// Masks of 0xFF select all eight stencil bits for reading and writing. Both faces receive
        /// identical copies of the operation defaults.
        /// </summary>
        public static DepthStencilStateDescription Default => new DepthStencilStateDescription
        {
            DepthEnable = true,
            DepthWriteMask = true,
            DepthFunction = ComparisonFunction.LessEqual,
            StencilEnable = false,
            StencilReadMask = 0xFF,
            StencilWriteMask = 0xFF,
            FrontFace = DepthStencilOperationDescription.Default,
            BackFace = DepthStencilOperationDescription.Default,
        };

        /// <summary>
        /// Stencil masks and face operations take part even while StencilEnable is false, so states
        /// that differ only in an unused stencil setup compare unequal.
        /// </summary>
        public bool Equals(DepthStencilStateDescription other)
        {
            return this.DepthEnable == other.DepthEnable && this.DepthWriteMask == other.DepthWriteMask && this.DepthFunction == other.DepthFunction
                && this.StencilEnable == other.StencilEnable && this.StencilReadMask == other.StencilReadMask && this.StencilWriteMask == other.StencilWriteMask
                && this.FrontFace.Equals(other.FrontFace) && this.BackFace.Equals(other.BackFace);
        }

        public override bool Equals(object obj) => obj is DepthStencilStateDescription other && this.Equals(other);

        /// <summary>
        /// Eight values again fit HashCode.Combine. FrontFace and BackFace are hashed through their
        /// own GetHashCode.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(this.DepthEnable, this.DepthWriteMask, this.DepthFunction, this.StencilEnable, this.StencilReadMask, this.StencilWriteMask, this.FrontFace, this.BackFace);
    }

    /// <summary>
    /// How primitives are rasterized.
    /// </summary>
    public struct RasterizerStateDescription : IEquatable<RasterizerStateDescription>
    {
        public FillMode FillMode;
        public CullMode CullMode;
        public bool FrontCounterClockwise;
        public int DepthBias;
        public float DepthBiasClamp;
        public float SlopeScaledDepthBias;
        public bool DepthClipEnable;
        public bool ScissorEnable;
        public bool AntialiasedLineEnable;

        /// <summary>
        /// Depth bias values of zero add no offset, and DepthClipEnable is the only flag set to
        /// true. RasterizerStates.Create starts from this and changes only the fill and cull modes.
        /// </summary>
        public static RasterizerStateDescription Default => new RasterizerStateDescription
        {
            FillMode = FillMode.Solid,
            CullMode = CullMode.Back,
            FrontCounterClockwise = false,
            DepthBias = 0,
            DepthBiasClamp = 0,
            SlopeScaledDepthBias = 0,
            DepthClipEnable = true,
            ScissorEnable = false,
            AntialiasedLineEnable = false,
        };

        /// <summary>
        /// The float fields are compared with ==, so equality is exact: a bias clamp of 0.1f and
        /// one of 0.1000001f are different states.
        /// </summary>
        public bool Equals(RasterizerStateDescription other)
        {
            return this.FillMode == other.FillMode && this.CullMode == other.CullMode && this.FrontCounterClockwise == other.FrontCounterClockwise
                && this.DepthBias == other.DepthBias && this.DepthBiasClamp == other.DepthBiasClamp && this.SlopeScaledDepthBias == other.SlopeScaledDepthBias
                && this.DepthClipEnable == other.DepthClipEnable && this.ScissorEnable == other.ScissorEnable && this.AntialiasedLineEnable == other.AntialiasedLineEnable;
        }

        public override bool Equals(object obj) => obj is RasterizerStateDescription other && this.Equals(other);

        /// <summary>
        /// Nine fields exceed HashCode.Combine's eight-value limit, so they are added one at a
        /// time, in the same order as in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(this.FillMode);
            hash.Add(this.CullMode);
            hash.Add(this.FrontCounterClockwise);
            hash.Add(this.DepthBias);
            hash.Add(this.DepthBiasClamp);
            hash.Add(this.SlopeScaledDepthBias);
            hash.Add(this.DepthClipEnable);
            hash.Add(this.ScissorEnable);
            hash.Add(this.AntialiasedLineEnable);
            return hash.ToHashCode();
        }
    }

    /// <summary>
    /// The fixed-function states of a pipeline.
    /// </summary>
    public struct RenderStateDescription : IEquatable<RenderStateDescription>
    {
        public RasterizerStateDescription RasterizerState;
        public BlendStateDescription BlendState;
        public DepthStencilStateDescription DepthStencilState;
        /// <summary>
        /// Compared and hashed alongside the three nested states, so two descriptions whose only
        /// difference is this value are unequal.
        /// </summary>
        public int StencilReference;

        /// <summary>
        /// Gets the default states: solid back-face culling, opaque, depth read and write.
        /// </summary>
        public static RenderStateDescription Default => new RenderStateDescription
        {
            RasterizerState = RasterizerStates.CullBack,
            BlendState = BlendStates.Opaque,
            DepthStencilState = DepthStencilStates.ReadWrite,
            StencilReference = 0,
        };

        /// <summary>
        /// Delegates to the nested Equals methods, so equality is decided field by field all the
        /// way down.
        /// </summary>
        public bool Equals(RenderStateDescription other)
        {
            return this.RasterizerState.Equals(other.RasterizerState) && this.BlendState.Equals(other.BlendState)
                && this.DepthStencilState.Equals(other.DepthStencilState) && this.StencilReference == other.StencilReference;
        }

        public override bool Equals(object obj) => obj is RenderStateDescription other && this.Equals(other);

        /// <summary>
        /// Four values, three of which are nested structs hashed by their own GetHashCode, so equal
        /// descriptions always produce equal hashes.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(this.RasterizerState, this.BlendState, this.DepthStencilState, this.StencilReference);

        /// <summary>
        /// Only this struct defines == and !=; the nested description structs must be compared with
        /// Equals.
        /// </summary>
        public static bool operator ==(RenderStateDescription a, RenderStateDescription b) => a.Equals(b);

        public static bool operator !=(RenderStateDescription a, RenderStateDescription b) => !a.Equals(b);
    }

    /// <summary>
    /// Preset blend states.
    /// </summary>
    public static class BlendStates
    {
        /// <summary>
        /// No blending: the source replaces the target.
        /// </summary>
        public static readonly BlendStateDescription Opaque = Create(false, Blend.One, Blend.Zero, Blend.One, Blend.Zero);

        /// <summary>
        /// Premultiplied alpha: source + target * (1 - source alpha).
        /// </summary>
        public static readonly BlendStateDescription AlphaBlend = Create(true, Blend.One, Blend.InverseSourceAlpha, Blend.One, Blend.InverseSourceAlpha);

        /// <summary>
        /// Straight alpha: source * source alpha + target * (1 - source alpha).
        /// </summary>
        public static readonly BlendStateDescription NonPremultiplied = Create(true, Blend.SourceAlpha, Blend.InverseSourceAlpha, Blend.SourceAlpha, Blend.InverseSourceAlpha);

        /// <summary>
        /// Additive: source * source alpha + target.
        /// </summary>
        public static readonly BlendStateDescription Additive = Create(true, Blend.SourceAlpha, Blend.One, Blend.SourceAlpha, Blend.One);

        /// <summary>
        /// Multiplicative: source * target.
        /// </summary>
        public static readonly BlendStateDescription Multiplicative = Create(true, Blend.DestinationColor, Blend.Zero, Blend.DestinationAlpha, Blend.Zero);

        /// <summary>
        /// Starts from BlendStateDescription.Default and changes only RenderTarget0.
        /// IndependentBlendEnable stays false, the blend operations remain Add, and all color
        /// channels stay writable. For AlphaBlend, a premultiplied source of 0.4 with alpha 0.5
        /// over a target of 1.0 gives 0.4 + 1.0 * 0.5 = 0.9.
        /// </summary>
        private static BlendStateDescription Create(bool enable, Blend sourceColor, Blend destinationColor, Blend sourceAlpha, Blend destinationAlpha)
        {
            // The copy goes into a local variable so that the nested RenderTarget0 fields can be
            // assigned. Assigning through the Default property directly would modify a temporary
            // copy and does not compile.
            var description = BlendStateDescription.Default;
            description.RenderTarget0.BlendEnable = enable;
            description.RenderTarget0.SourceBlendColor = sourceColor;
            description.RenderTarget0.DestinationBlendColor = destinationColor;
            description.RenderTarget0.SourceBlendAlpha = sourceAlpha;
            description.RenderTarget0.DestinationBlendAlpha = destinationAlpha;
            return description;
        }
    }

    /// <summary>
    /// Preset depth-stencil states (no stencil).
    /// </summary>
    public static class DepthStencilStates
    {
        /// <summary>
        /// No depth test and no depth write.
        /// </summary>
        public static readonly DepthStencilStateDescription None = Create(false, false);

        /// <summary>
        /// Depth test (less or equal) and depth write.
        /// </summary>
        public static readonly DepthStencilStateDescription ReadWrite = Create(true, true);

        /// <summary>
        /// Depth test (less or equal) without depth write.
        /// </summary>
        public static readonly DepthStencilStateDescription Read = Create(true, false);

        /// <summary>
        /// Changes only the two depth flags. DepthFunction stays LessEqual and stencil stays
        /// disabled with full masks, so None keeps a stored comparison function even though depth
        /// testing is off.
        /// </summary>
        private static DepthStencilStateDescription Create(bool depthEnable, bool depthWrite)
        {
            // Each call gets its own copy, so the three presets never share or alter each other's
            // data.
            var description = DepthStencilStateDescription.Default;
            description.DepthEnable = depthEnable;
            description.DepthWriteMask = depthWrite;
            return description;
        }
    }

    /// <summary>
    /// Preset rasterizer states.
    /// </summary>
    public static class RasterizerStates
    {
        /// <summary>
        /// All six presets come from RasterizerStateDescription.Default and differ only in fill and
        /// cull mode. They keep zero depth bias and depth clipping on, with scissor and line
        /// antialiasing off. CullBack equals RasterizerStateDescription.Default field for field.
        /// </summary>
        public static readonly RasterizerStateDescription CullFront = Create(FillMode.Solid, CullMode.Front);

        public static readonly RasterizerStateDescription CullBack = Create(FillMode.Solid, CullMode.Back);

        public static readonly RasterizerStateDescription None = Create(FillMode.Solid, CullMode.None);

        public static readonly RasterizerStateDescription WireframeCullFront = Create(FillMode.Wireframe, CullMode.Front);

        public static readonly RasterizerStateDescription WireframeCullBack = Create(FillMode.Wireframe, CullMode.Back);

        public static readonly RasterizerStateDescription WireframeCullNone = Create(FillMode.Wireframe, CullMode.None);

        /// <summary>
        /// Works on a local copy of the default value, because RasterizerStateDescription is a
        /// struct.
        /// </summary>
        private static RasterizerStateDescription Create(FillMode fillMode, CullMode cullMode)
        {
            var description = RasterizerStateDescription.Default;
            description.FillMode = fillMode;
            description.CullMode = cullMode;
            return description;
        }
    }
}
