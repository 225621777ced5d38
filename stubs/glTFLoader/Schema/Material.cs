// Working replacement: glTF 2.0 materials, textures, images and samplers (members the importer reads).
namespace glTFLoader.Schema
{
    /// <summary>
    /// A material; absent values keep the glTF defaults.
    /// </summary>
    public class Material
    {
        public enum AlphaModeEnum
        {
            OPAQUE,
            MASK,
            BLEND,
        }

        public string Name { get; set; }

        public MaterialPbrMetallicRoughness PbrMetallicRoughness { get; set; }

        public TextureInfo NormalTexture { get; set; }

        public TextureInfo OcclusionTexture { get; set; }

        public TextureInfo EmissiveTexture { get; set; }

        public float[] EmissiveFactor { get; set; } = new float[] { 0, 0, 0 };

        public AlphaModeEnum AlphaMode { get; set; } = AlphaModeEnum.OPAQUE;

        public float AlphaCutoff { get; set; } = 0.5f;
    }

    public class MaterialPbrMetallicRoughness
    {
        public float[] BaseColorFactor { get; set; } = new float[] { 1, 1, 1, 1 };

        public TextureInfo BaseColorTexture { get; set; }

        public float MetallicFactor { get; set; } = 1;

        public float RoughnessFactor { get; set; } = 1;

        public TextureInfo MetallicRoughnessTexture { get; set; }
    }

    /// <summary>
    /// A material's reference to a texture.
    /// </summary>
    public class TextureInfo
    {
        public int Index { get; set; }
    }

    public class Texture
    {
        public int? Sampler { get; set; }

        /// <summary>
        /// Index of the image.
        /// </summary>
        public int? Source { get; set; }
    }

    /// <summary>
    /// An image: a data URI, a path relative to the .gltf file, or a buffer view with its mime type.
    /// </summary>
    public class Image
    {
        public enum MimeTypeEnum
        {
            image_jpeg,
            image_png,
        }

        public string Name { get; set; }

        public string Uri { get; set; }

        public MimeTypeEnum? MimeType { get; set; }

        public int? BufferView { get; set; }
    }

    public class Sampler
    {
        public enum WrapSEnum
        {
            REPEAT = 10497,
            CLAMP_TO_EDGE = 33071,
            MIRRORED_REPEAT = 33648,
        }

        public enum WrapTEnum
        {
            REPEAT = 10497,
            CLAMP_TO_EDGE = 33071,
            MIRRORED_REPEAT = 33648,
        }

        public string Name { get; set; }

        public WrapSEnum WrapS { get; set; } = WrapSEnum.REPEAT;

        public WrapTEnum WrapT { get; set; } = WrapTEnum.REPEAT;
    }
}
