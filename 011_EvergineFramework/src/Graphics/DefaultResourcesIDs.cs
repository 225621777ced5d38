/*
 * Holds fixed Guid values that identify the engine's default effects, compute effects, render
 * layers, samplers, font, material and post-processing graph, so other code can name each resource
 * by a stable identifier. Each field is static readonly and parsed from its string literal once,
 * when the class is first initialized. Nothing here is computed or changed at run time, and the
 * class has no methods.
 */
using System;

namespace Evergine.Framework
{
    /// <summary>
    /// Identifiers of the default resources the engine loads through the assets service. The effect
    /// ids match the ids their material and compute decorators are registered with.
    /// </summary>
    public static class DefaultResourcesIDs
    {
        /// <summary>
        /// Guid cannot be a compile-time constant, so these fields are static readonly rather than
        /// const. If a literal were malformed, the Guid constructor would throw a FormatException,
        /// which would surface as a TypeInitializationException the first time the class is used.
        /// </summary>
        public static readonly Guid AlphaRenderLayerID = new Guid("fa1dabcd-18a7-5bb1-a455-e80f81384ffd");

        public static readonly Guid AtmosphericEffectID = new Guid("d551eb2b-202d-454d-a059-c3ddce284636");

        public static readonly Guid AtmosphericQuadEffectID = new Guid("d68b16ac-1b98-4b1a-95f6-eb39a41b70ec");

        public static readonly Guid BillboardEffectID = new Guid("dbb1f60a-82ad-40fc-8fbb-7b85caa6de0a");

        public static readonly Guid ComputeAtmosphereID = new Guid("df2ab68e-2005-4a33-af58-1f9bcf68fe27");

        public static readonly Guid ComputeIBLIrradianceID = new Guid("0a86c4bc-1891-4776-8971-04f894169bc1");

        public static readonly Guid ComputeIBLRadianceID = new Guid("d0cd29fb-701e-4e2e-b6af-d9d138675e06");

        public static readonly Guid DefaultFontID = new Guid("543f1eb9-f03e-5e4d-8680-539330de0232");

        public static readonly Guid DefaultMaterialID = new Guid("9f4c318b-14d1-527f-9aa1-6edbca2902c8");

        public static readonly Guid DefaultPostProcessingGraphID = new Guid("90ab2d57-3937-5d32-86ec-499ac1e56954");

        public static readonly Guid DepthBoundsID = new Guid("d9736e8c-45e9-4cb4-97ab-a671b03b59b1");

        public static readonly Guid DragComputeEffectID = new Guid("287c070e-868c-5af0-8493-0fed53317a58");

        public static readonly Guid HistogramID = new Guid("d743adde-eb54-4f0b-8bc3-e431a34f762d");

        public static readonly Guid LUTID = new Guid("2a0ae4bf-57e2-5ef4-bce2-24eeec099f54");

        /// <summary>
        /// This literal shares every group but the first with BillboardEffectID and
        /// StandardEffectID. An edit to any of the three must keep them distinct, because identical
        /// values could not tell the resources apart.
        /// </summary>
        public static readonly Guid LineBatchEffectID = new Guid("dcb1f60a-82ad-40fc-8fbb-7b85caa6de0a");

        public static readonly Guid LinearClampSamplerID = new Guid("4c78f811-8318-5338-9628-6a3be0db6733");

        public static readonly Guid LinearWrapSamplerID = new Guid("056f46f7-309b-5420-8992-c8eddee1ae62");

        public static readonly Guid LuminanceAvgID = new Guid("d7cba48c-3058-4386-9a0a-27bf8925bfaf");

        public static readonly Guid MSDFTextEffectID = new Guid("e6f51776-1e8e-449d-8fc4-c0a3a4e4de5c");

        public static readonly Guid OpaqueRenderLayerID = new Guid("b6d14ea4-0861-50b7-8ecc-c4430a1937ef");

        public static readonly Guid ParticleComputeEffectID = new Guid("eaab0be8-80fc-47c8-8fc1-06bf5920ac7a");

        public static readonly Guid ParticleEffectID = new Guid("5d0ed39b-6526-4c39-8de0-d00d78ba5de0");

        public static readonly Guid PointAttractorComputeEffectID = new Guid("f79873b0-80c4-49ef-b7ae-2044b59c5324");

        public static readonly Guid SkyboxRenderLayerID = new Guid("25969f3f-bb7d-5ba0-92a9-19501d5cab7f");

        public static readonly Guid SpriteBatchEffectID = new Guid("3d2d6e4b-0a96-5f7d-8de5-0c6e1013e71b");

        public static readonly Guid StandardEffectID = new Guid("daa1f60a-82ad-40fc-8fbb-7b85caa6de0a");

        public static readonly Guid Translucency = new Guid("3fb639d6-3366-5dfc-8993-d52c936dadaa");

        public static readonly Guid WindComputeEffectID = new Guid("032c8ffc-15ff-5584-b447-ede14566f366");
    }
}
