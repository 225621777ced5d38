using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects.Analyzer;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics.Effects
{
    /// <summary>
    /// Interface to represent the engine shader parameters.
    /// </summary>
    public interface IEngineShaderParameters
    {
        /// <summary>
        /// Gets the frame ID.
        /// </summary>
        long FrameID { get; }

        /// <summary>
        /// Gets the context ID.
        /// </summary>
        int DrawContextID { get; }

        /// <summary>
        /// Gets the context view ID.
        /// </summary>
        int DrawContextViewIndex { get; }

        /// <summary>
        /// Gets the world matrix.
        /// </summary>
        Matrix4x4 World { get; }

        /// <summary>
        /// Gets the pre world matrix.
        /// </summary>
        Matrix4x4 PreWorld { get; }

        /// <summary>
        /// Gets the view matrix.
        /// </summary>
        Matrix4x4 View { get; }

        /// <summary>
        /// Gets the inverse of the view matrix.
        /// </summary>
        Matrix4x4 ViewInverse { get; }

        /// <summary>
        /// Gets the projection matrix.
        /// </summary>
        Matrix4x4 Projection { get; }

        /// <summary>
        /// Gets the projection without jittering.
        /// </summary>
        Matrix4x4 UnjitteredProjection { get; }

        /// <summary>
        /// Gets the inverse projection matrix.
        /// </summary>
        Matrix4x4 ProjectionInverse { get; }

        /// <summary>
        /// Gets the view projection matrix.
        /// </summary>
        Matrix4x4 ViewProjection { get; }

        /// <summary>
        /// Gets the view-proj without jittering.
        /// </summary>
        Matrix4x4 UnjitteredViewProjection { get; }

        /// <summary>
        /// Gets the view-Projection of last update.
        /// </summary>
        Matrix4x4 PreviousViewProjection { get; }

        /// <summary>
        /// Gets the world view projection.
        /// </summary>
        Matrix4x4 WorldViewProjection { get; }

        /// <summary>
        /// Gets the world view projection inverse matrix.
        /// </summary>
        Matrix4x4 WorldViewProjectionInverse { get; }

        /// <summary>
        /// Gets the world view projection without jittering.
        /// </summary>
        Matrix4x4 UnjitteredWorldViewProjection { get; }

        /// <summary>
        /// Gets the inverse of the world matrix.
        /// </summary>
        Matrix4x4 WorldInverse { get; }

        /// <summary>
        /// Gets the transpose of the inverted world matrix.
        /// </summary>
        Matrix4x4 WorldInverseTranspose { get; }

        /// <summary>
        /// Gets the time.
        /// </summary>
        float Time { get; }

        /// <summary>
        /// Gets the camera for the current draw.
        /// </summary>
        Vector3 CameraPosition { get; }

        /// <summary>
        /// Gets the active camera jitter.
        /// </summary>
        Vector2 CameraJitter { get; }

        /// <summary>
        /// Gets the active camera previous jitter.
        /// </summary>
        Vector2 CameraPreviousJitter { get; }

        /// <summary>
        /// Gets the camera right vector.
        /// </summary>
        Vector3 CameraRight { get; }

        /// <summary>
        /// Gets the camera up vector.
        /// </summary>
        Vector3 CameraUp { get; }

        /// <summary>
        /// Gets the camera forward vector.
        /// </summary>
        Vector3 CameraForward { get; }

        /// <summary>
        /// Gets the camera focal distance in meters.
        /// </summary>
        float CameraFocalDistance { get; }

        /// <summary>
        /// Gets the camera focal length in meters.
        /// </summary>
        float CameraFocalLength { get; }

        /// <summary>
        /// Gets the camera aperture in f-stops.
        /// </summary>
        float CameraAperture { get; }

        /// <summary>
        /// Gets the camera exposure in the 0 to 1 range.
        /// </summary>
        float CameraExposure { get; }

        /// <summary>
        /// Gets the camera field of view angle in radians.
        /// </summary>
        float CameraFieldOfView { get; }

        /// <summary>
        /// Gets the camera far plane.
        /// </summary>
        float CameraFarPlane { get; }

        /// <summary>
        /// Gets the minimum depth of the clip space.
        /// </summary>
        float ClipDepthMin { get; }

        /// <summary>
        /// Gets the maximum depth of the clip space.
        /// </summary>
        float ClipDepthMax { get; }

        /// <summary>
        /// Gets the value 1 if reverse depth or 0 otherwise.
        /// </summary>
        float ReverseDepth { get; }

        /// <summary>
        /// Gets a value to use in lerp to calculate the depth (used if reverse depth is disabled).
        /// </summary>
        float ReverseDepthFactor { get; }

        /// <summary>
        /// Gets the camera near plane value.
        /// </summary>
        float CameraNearPlane { get; }

        /// <summary>
        /// Gets the inverse view-projection matrix.
        /// </summary>
        Matrix4x4 ViewProjectionInverse { get; }

        /// <summary>
        /// Number of valid entries in the Multiview arrays below; entries past this count are not
        /// to be read.
        /// </summary>
        int MultiviewCount { get; }

        /// <summary>
        /// Each Multiview array is indexed per view, in the same order across arrays.
        /// </summary>
        Matrix4x4[] MultiviewProjection { get; }

        Matrix4x4[] MultiviewView { get; }

        Matrix4x4[] MultiviewViewProjection { get; }

        Matrix4x4[] MultiviewViewProjectionInverse { get; }

        /// <summary>
        /// Position is stored as a Vector4 so each element fills a 16-byte row for GPU upload.
        /// </summary>
        Vector4[] MultiviewPosition { get; }

        /// <summary>
        /// One bit per light, up to 64 lights, selecting which lights apply to the current draw.
        /// </summary>
        ulong ForwardLightMask { get; }

        /// <summary>
        /// LightCount counts elements, while LightBufferSize counts bytes; a reader of
        /// LightBufferPtr must stay within LightBufferSize.
        /// </summary>
        uint LightCount { get; }

        /// <summary>
        /// Points at ForwardLightStruct-style data; the pointer is only meaningful while the buffer
        /// it refers to is alive.
        /// </summary>
        nint LightBufferPtr { get; }

        uint LightBufferSize { get; }

        /// <summary>
        /// Entries are indexed by ForwardLightStruct.ShadowProjectionIndex.
        /// </summary>
        nint ShadowViewProjectionBufferPtr { get; }

        uint ShadowViewProjectionBufferSize { get; }

        uint IBLMipMapLevel { get; }

        float IBLLuminance { get; }

        /// <summary>
        /// Raw pointer to spherical-harmonic irradiance data, IrradianceSHBufferSize bytes long.
        /// </summary>
        nint IrradianceSHPtr { get; }

        uint IrradianceSHBufferSize { get; }

        float EV100 { get; }

        float Exposure { get; }

        Vector3 SunDirection { get; }

        Vector3 SunColor { get; }

        float SunIntensity { get; }

        Matrix4x4 SkyboxTransform { get; }

        /// <summary>
        /// Looks up a texture by semantic; textureIndex tells apart several textures that share the
        /// same semantic.
        /// </summary>
        Texture GetTexture(TextureInfo.TextureSemantic textureSemantic, int textureIndex);
    }
}
