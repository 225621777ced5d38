/*
 * Describes one pass of an effect: its name, code blocks, entry points, compiler parameters,
 * required passes, directives, thread group size and render-state overrides. Keyword constants
 * hold the exact strings for the pass settings, and the render-state keywords also seed
 * RenderLayerProperties, a per-pass table of which properties have been found. Only Name, Blocks,
 * CompilerParameters and that table are set on construction; the other arrays and EntryPoints stay
 * null until filled.
 */
using System.Collections.Generic;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects.Models;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public class PassSection : Section
    {
        /// <summary>
        /// Keywords for compilation and pass-level settings; none of these appear in
        /// RenderLayerProperties.
        /// </summary>
        public const string CompilationProfileKeyword = "Profile";
        public const string CompilationModeKeyword = "Mode";
        public const string EntryPointsKeyword = "Entrypoints";
        public const string RequiredWithKeyword = "RequireWith";
        public const string NumThreadsKeyword = "numthreads";
        public const string UsedDirectivesKeyword = "UsedDirectives";

        /// <summary>
        /// Render-state keywords; each one has an entry in RenderLayerProperties, in the same order
        /// as declared here.
        /// </summary>
        public const string FillModeKeyword = "FillMode";
        public const string CullModeKeyword = "CullMode";
        public const string FrontCounterClockwiseKeyword = "FrontCounterClockwise";
        public const string DepthBiasKeyword = "DepthBias";
        public const string DepthBiasClampKeyword = "DepthBiasCLamp";
        public const string SlopeScaledDepthBiasKeyword = "SlopeScaledDepthBias";
        public const string DepthClipEnableKeyword = "DepthClipEnable";
        public const string ScissorEnableKeyword = "ScissorEnable";
        public const string AntialiasedLineEnableKeyword = "AntialiasedLineEnable";
        public const string RT0BlendEnableKeyword = "RT0BlendEnable";
        public const string RT0SourceBlendColorKeyword = "RT0SourceBlendColor";
        public const string RT0DestinationBlendColorKeyword = "RT0DestinationBlendColor";
        public const string RT0BlendOperationColorKeyword = "RT0BlendOperationColor";
        public const string RT0SourceBlendAlphaKeyword = "RT0SourceBlendAlpha";
        public const string RT0DestinationBlendAlphaKeyword = "RT0DestinationBlendAlpha";
        public const string RT0BlendOperationAlphaKeyword = "RT0BlendOperationAlpha";
        public const string RT0ColorWriteChannelsKeyword = "RT0ColorWriteChannels";
        public const string AlphaToCoverageEnableKeyword = "AlphaToCoverageEnable";
        public const string IndependentBlendEnableKeyword = "IndependentBlendEnable";
        public const string DepthEnableKeyword = "DepthEnable";
        public const string DepthWriteMaskKeyword = "DepthWriteMask";
        public const string DepthFunctionKeyword = "DepthFunction";
        public const string StencilEnableKeyword = "StencilEnable";
        public const string StencilReadMaskKeyword = "StencilReadMask";
        public const string StencilWriteMaskKeyword = "StencilWriteMask";
        public const string FrontFaceStencilFailOperationKeyword = "FrontFaceStencilFailOperation";
        public const string FrontFaceStencilDepthFailOperationKeyword = "FrontFaceStencilDepthFailOperation";
        public const string FrontFaceStencilPassOperationKeyword = "FrontFaceStencilPassOperation";
        public const string FrontFaceStencilFunctionKeyword = "FrontFaceStencilFunction";
        public const string BackFaceStencilFailOperationKeyword = "BackFaceStencilFailOperation";
        public const string BackFaceStencilDepthFailOperationKeyword = "BackFaceStencilDepthFailOperation";
        public const string BackFaceStencilPassOperationKeyword = "BackFaceStencilPassOperation";
        public const string BackFaceStencilFunctionKeyword = "BackFaceStencilFunction";
        public const string StencilReferenceKeyword = "StencilReference";

        public string Name;
        public List<CodeBlock> Blocks;
        public EntryPoints EntryPoints;
        /// <summary>
        /// Initialized per instance, so two passes never share a parameters object.
        /// </summary>
        public CompilerParameters CompilerParameters = new CompilerParameters();
        /// <summary>
        /// The field initializer runs for each instance, so every pass gets its own table with all
        /// HasBeenFound flags false. The tuples are value types stored inline in the array, so a
        /// flag must be set through the index, for example RenderLayerProperties[1].HasBeenFound =
        /// true marks CullMode; changing a copied tuple leaves the table untouched.
        /// </summary>
        public (string Name, bool HasBeenFound)[] RenderLayerProperties =
        {
            (FillModeKeyword, false),
            (CullModeKeyword, false),
            (FrontCounterClockwiseKeyword, false),
            (DepthBiasKeyword, false),
            (DepthBiasClampKeyword, false),
            (SlopeScaledDepthBiasKeyword, false),
            (DepthClipEnableKeyword, false),
            (ScissorEnableKeyword, false),
            (AntialiasedLineEnableKeyword, false),
            (RT0BlendEnableKeyword, false),
            (RT0SourceBlendColorKeyword, false),
            (RT0DestinationBlendColorKeyword, false),
            (RT0BlendOperationColorKeyword, false),
            (RT0SourceBlendAlphaKeyword, false),
            (RT0DestinationBlendAlphaKeyword, false),
            (RT0BlendOperationAlphaKeyword, false),
            (RT0ColorWriteChannelsKeyword, false),
            (AlphaToCoverageEnableKeyword, false),
            (IndependentBlendEnableKeyword, false),
            (DepthEnableKeyword, false),
            (DepthWriteMaskKeyword, false),
            (DepthFunctionKeyword, false),
            (StencilEnableKeyword, false),
            (StencilReadMaskKeyword, false),
            (StencilWriteMaskKeyword, false),
            (FrontFaceStencilFailOperationKeyword, false),
            (FrontFaceStencilDepthFailOperationKeyword, false),
            (FrontFaceStencilPassOperationKeyword, false),
            (FrontFaceStencilFunctionKeyword, false),
            (BackFaceStencilFailOperationKeyword, false),
            (BackFaceStencilDepthFailOperationKeyword, false),
            (BackFaceStencilPassOperationKeyword, false),
            (BackFaceStencilFunctionKeyword, false),
            (StencilReferenceKeyword, false),
        };

        /// <summary>
        /// RequiredWith, UsedDirectives, ThreadGroupSize and OverridedRenderLayerProperties are not
        /// set by the constructor and remain null until assigned.
        /// </summary>
        public string[] RequiredWith;
        public string[] UsedDirectives;
        public uint[] ThreadGroupSize;
        public OverridedRenderLayerProperty[] OverridedRenderLayerProperties;

        /// <summary>
        /// Sets Name and an empty Blocks list; RawLines comes from the base constructor.
        /// </summary>
        public PassSection(string name)
            : base()
        {
            this.Name = name;
            this.Blocks = new List<CodeBlock>();
        }
    }
}
