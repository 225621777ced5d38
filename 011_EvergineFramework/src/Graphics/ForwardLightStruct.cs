using System.Runtime.InteropServices;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Fields are paired so each Vector3 is followed by a 4-byte scalar, filling 16-byte rows as
    /// shader constant buffers expect; for example Position plus Falloff is 12 + 4 = 16 bytes.
    /// Adding, removing or reordering a field shifts every later offset and must be matched in the
    /// shader-side struct. LightType is an int-sized enum here, so changing its underlying type
    /// would also break the layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ForwardLightStruct
    {
        /// <summary>
        /// World position (point and spot).
        /// </summary>
        public Mathematics.Vector3 Position;

        /// <summary>
        /// Falloff exponent (point and spot).
        /// </summary>
        public float Falloff;

        /// <summary>
        /// Light color.
        /// </summary>
        public Mathematics.Vector3 Color;

        /// <summary>
        /// Intensity.
        /// </summary>
        public float Intensity;

        /// <summary>
        /// Direction in view space (spot).
        /// </summary>
        public Mathematics.Vector3 Direction;

        /// <summary>
        /// Shadow bias value in world space (usually the texel size).
        /// </summary>
        public float ShadowBias;

        /// <summary>
        /// Scale and offset (spot).
        /// </summary>
        public Mathematics.Vector2 Scale;

        /// <summary>
        /// Light type.
        /// </summary>
        public LightType LightType;

        /// <summary>
        /// Light radius.
        /// </summary>
        public float Radius;

        /// <summary>
        /// Left vector in world space (area lights).
        /// </summary>
        public Mathematics.Vector3 Left;

        /// <summary>
        /// Shadow map index in the packed shadow map atlas.
        /// </summary>
        public int ShadowMapIndex;

        /// <summary>
        /// Shadow map resolution (single tile or per cascade).
        /// </summary>
        public int ShadowMapResolution;

        /// <summary>
        /// Shadow opacity.
        /// </summary>
        public float ShadowOpacity;

        /// <summary>
        /// Index of matrix used for shadow in the shadow projections buffer.
        /// </summary>
        public int ShadowProjectionIndex;

        /// <summary>
        /// Debug render mode.
        /// </summary>
        public int DebugMode;

        /// <summary>
        /// The distances to each cascade end.
        /// </summary>
        public Mathematics.Vector3 CascadeSplits;

        /// <summary>
        /// Contains the near plane to use in the shadow map.
        /// </summary>
        public float ShadowNearPlane;

        /// <summary>
        /// Contains the depth to use for each cascade given the light-relative depth min and max.
        /// This has the distance in view-space Z for a directional light.
        /// </summary>
        public Mathematics.Vector4 ShadowFarPlanes;
    }
}
