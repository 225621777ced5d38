namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Byte-sized, so existing values must keep their order when new members are added.
    /// </summary>
    public enum EffectProfileGraphicsBackend : byte
    {
        /// <summary>
        /// Direct3D 11.
        /// Effect will be exported to hlsl.
        /// </summary>
        DirectX11,
        /// <summary>
        /// Direct3D 12.
        /// Effect will be exported to hlsl.
        /// </summary>
        DirectX12,
        /// <summary>
        /// OpenGL target.
        /// Effect will be exported to glsl (Open Graphics Library).
        /// </summary>
        OpenGL,
        /// <summary>
        /// OpenGL ES 3.0+ target.
        /// Effect will be exported to glsles (Open Graphics Library Embedded System).
        /// </summary>
        OpenGLES,
        /// <summary>
        /// Metal target.
        /// Effect will be exported to msl.
        /// </summary>
        Metal,
        /// <summary>
        /// Vulkan target.
        /// Effect will be exported to spir-v.
        /// </summary>
        Vulkan,
        /// <summary>
        /// WebGL1 target.
        /// Effect will be exported to glsles (Open Graphics Library Embedded System).
        /// </summary>
        WebGL1,
        /// <summary>
        /// WebGL2 target.
        /// Effect will be exported to glsles (Open Graphics Library Embedded System).
        /// </summary>
        WebGL2,
        /// <summary>
        /// WebGPU target.
        /// Effect will be exported to WGSL (WebGPU Shading Language).
        /// </summary>
        WebGPU,
        /// <summary>
        /// Destinations depend on Evergine target platform.
        /// Windows, Linux, Android and iOS: Vulkan backend.
        /// Web: WebGPU backend only if the platform is WebGPU enabled
        /// </summary>
        ByPlatform,
    }
}
