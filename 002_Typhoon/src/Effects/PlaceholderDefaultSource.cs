/*
 * Each default resource is a factory that pairs a fixed id with a closure, and Create runs that
 * closure, so every call returns a newly built source. AssetPath is null because nothing is read
 * from disk. All yields the factories lazily and in a fixed order: two samplers, three render
 * layers, the material and the font. The material refers to the opaque layer among them and to the
 * standard effect, which is not among them.
 */
using System;
using System.Collections.Generic;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetParts.Fonts;
using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Assets.Importers;

namespace Typhoon.Effects
{
    /// <summary>
    /// Hands the asset system the engine's default resources the program loads by id
    /// (DefaultResourcesIDs): samplers, render layers, the default material and font. The content
    /// that holds them is not part of the project, so they are blank placeholders; their effects
    /// come from Content/Effects like this project's own (see PlaceholderEffectSource).
    /// </summary>
    public class PlaceholderDefaultSource : IAssetSourceFactory
    {
        /// <summary>
        /// Builds the source on each Create; the factory keeps no other state.
        /// </summary>
        private readonly Func<AssetSource> create;

        public PlaceholderDefaultSource(Guid id, Func<AssetSource> create)
        {
            this.AssetId = id;
            this.create = create;
        }

        public Guid? AssetId { get; }

        public string AssetPath => null;

        /// <summary>
        /// An iterator: no factory is built until enumerated, and every enumeration makes new
        /// instances.
        /// </summary>
        public static IEnumerable<PlaceholderDefaultSource> All()
        {
            yield return Sampler(DefaultResourcesIDs.LinearClampSamplerID, TextureAddressMode.Clamp);
            yield return Sampler(DefaultResourcesIDs.LinearWrapSamplerID, TextureAddressMode.Wrap);
            // Orders 0, 1 and 2 put opaque before skybox before alpha. Opaque sorts front to back
            // with the default state; skybox draws unsorted, unculled and opaque while reading
            // depth; alpha sorts back to front, culls back faces and alpha-blends, also reading
            // depth.
            yield return Layer(DefaultResourcesIDs.OpaqueRenderLayerID, 0, SortMode.FrontToBack, RenderStateDescription.Default);
            yield return Layer(DefaultResourcesIDs.SkyboxRenderLayerID, 1, SortMode.None, new RenderStateDescription { RasterizerState = RasterizerStates.None, BlendState = BlendStates.Opaque, DepthStencilState = DepthStencilStates.Read });
            yield return Layer(DefaultResourcesIDs.AlphaRenderLayerID, 2, SortMode.BackToFront, new RenderStateDescription { RasterizerState = RasterizerStates.CullBack, BlendState = BlendStates.AlphaBlend, DepthStencilState = DepthStencilStates.Read });
            // The material is drawn in the opaque layer with no directives active.
            yield return new PlaceholderDefaultSource(DefaultResourcesIDs.DefaultMaterialID, () => new MaterialSource
            {
                Header = new AssetHeader(DefaultResourcesIDs.DefaultMaterialID),
                MaterialInfo = new MaterialInfoPart { EffectID = DefaultResourcesIDs.StandardEffectID, Layer = DefaultResourcesIDs.OpaqueRenderLayerID, ActiveDirectives = new string[0] },
            });

            // A font without glyphs on a one-pixel atlas.
            yield return new PlaceholderDefaultSource(DefaultResourcesIDs.DefaultFontID, () => new FontSource
            {
                Header = new AssetHeader(DefaultResourcesIDs.DefaultFontID),
                FontInfo = new FontInfoPart(),
                FontData = new FontDataPart
                {
                    AtlasData = new MSDFSchema
                    {
                        atlas = new Atlas { type = "msdf", distanceRange = 2, size = 32, width = 1, height = 1, yOrigin = "bottom" },
                        metrics = new Metrics { emSize = 1, lineHeight = 1.2f, ascender = 1, descender = -0.2f },
                        glyphs = new Glyph[0],
                        kerning = new Kerning[0],
                    },
                    AtlasTexture = new byte[3],
                },
            });
        }

        public AssetSource Create() => this.create();

        private static PlaceholderDefaultSource Sampler(Guid id, TextureAddressMode addressMode)
        {
            // Starts from the default sampler description and sets the U, V and W address modes
            // alike, so the clamp and wrap samplers differ only in addressing.
            var description = SamplerStateDescription.Default;
            description.AddressU = description.AddressV = description.AddressW = addressMode;
            return new PlaceholderDefaultSource(id, () => new SamplerSource { Header = new AssetHeader(id), SamplerInfo = new SamplerInfoPart { Description = description } });
        }

        /// <summary>
        /// Order, sort mode and render state go straight into the layer part; the header carries
        /// the same id the factory is registered under.
        /// </summary>
        private static PlaceholderDefaultSource Layer(Guid id, int order, SortMode sortMode, RenderStateDescription renderState)
        {
            return new PlaceholderDefaultSource(id, () => new RenderLayerSource
            {
                Header = new AssetHeader(id),
                RenderLayerInfo = new RenderLayerInfoPart { Order = order, SortMode = sortMode, RenderState = renderState },
            });
        }
    }
}
