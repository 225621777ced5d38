namespace Evergine.Framework.Assets.Importers
{
    /// <summary>
    /// This class contains all Evergine's asset extensions.
    /// </summary>
    public static class EvergineAssetFileExtensions
    {
        /// <summary>
        /// The texture file extension
        /// </summary>
        public static readonly string TextureFileExtension = ".weptx";

        /// <summary>
        /// The sound file extension
        /// </summary>
        public static readonly string SoundFileExtension = ".wepsn";

        /// <summary>
        /// The scene file extension
        /// </summary>
        public static readonly string SceneFileExtension = ".wepsc";

        /// <summary>
        /// The sampler file extension
        /// </summary>
        public static readonly string SamplerFileExtension = ".wepsp";

        /// <summary>
        /// The render layer file extension
        /// </summary>
        public static readonly string RenderLayerFileExtension = ".weprl";

        /// <summary>
        /// The reflection probe file extension
        /// </summary>
        public static readonly string ReflectionProbeFileExtension = ".weprp";

        /// <summary>
        /// The post processing graph file extension
        /// </summary>
        public static readonly string PostProcessingGraphFileExtension = ".weppp";

        /// <summary>
        /// The model file extension
        /// </summary>
        public static readonly string ModelFileExtension = ".wepmd";

        /// <summary>
        /// The particles file extension
        /// </summary>
        public static readonly string ParticleSystemFileExtension = ".wepps";

        /// <summary>
        /// The material file extension
        /// </summary>
        public static readonly string MaterialFileExtension = ".wepmt";

        /// <summary>
        /// The framebuffer file extension
        /// </summary>
        public static readonly string FrameBufferFileExtension = ".wepfb";

        /// <summary>
        /// The effect file extension
        /// </summary>
        public static readonly string EffectFileExtension = ".wepfx";

        /// <summary>
        /// The prefab file extension
        /// </summary>
        public static readonly string PrefabFileExtension = ".wepprf";

        /// <summary>
        /// The font file extension
        /// </summary>
        public static readonly string FontFileExtension = ".wepft";
    }
}
