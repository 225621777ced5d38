/*
 * Holds a material's settings as plain settable properties: base and emissive linear colors,
 * metallic and roughness factors, five texture-and-sampler pairs, and an alpha mode with its
 * cutout value. It has no logic, defaults or checks of its own.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using TKVector4 = Evergine.Mathematics.Vector4;

namespace Evergine.Framework.Assets.GltfModel
{
    public class ModelMaterialModel
    {
        [DontRenderProperty]
        public string Name { get; set; }

        public LinearColor BaseColor { get; set; }

        public LinearColor EmissiveColor { get; set; }

        public float Metallic { get; set; }

        public float Roughness { get; set; }

        public TextureSamplerPair BaseColorTextureFile { get; set; }

        public TextureSamplerPair NormalTextureFile { get; set; }

        public TextureSamplerPair EmissiveTextureFile { get; set; }

        public TextureSamplerPair MetallicRoughnessTextureFile { get; set; }

        public TextureSamplerPair OcclusionTextureFile { get; set; }

        public AlphaMode AlphaMode { get; set; }

        public float AlphaCutout { get; set; }
    }
}
