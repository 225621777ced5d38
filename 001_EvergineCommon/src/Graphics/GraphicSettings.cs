using System.Runtime.InteropServices;
using Evergine.Mathematics;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// Classic directional light structure layout used for OpenGL
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 32)]
    public struct DirectionalLightStruct
    {
        /// <summary>
        /// Direction of the light
        /// </summary>
        [FieldOffset(0)]
        public Vector3 Direction;

        /// <summary>
        /// Color of the light
        /// </summary>
        [FieldOffset(16)]
        public Vector3 Color;
    }

    /// <summary>
    /// Classic light structure layout used for OpenGL
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 12)]
    public struct LightStruct
    {
        /// <summary>
        /// Each Vector3 takes 12 bytes and is followed by a float to fill a 16-byte row. Position
        /// and ConeAngle fill 0 to 15, Color and LightRange 16 to 31, Direction and Intensity 32 to
        /// 47.
        /// </summary>
        [FieldOffset(0)]
        public Vector3 Position;
        [FieldOffset(12)]
        public float ConeAngle;

        [FieldOffset(16)]
        public Vector3 Color;
        [FieldOffset(28)]
        public float LightRange;

        [FieldOffset(32)]
        public Vector3 Direction;
        [FieldOffset(44)]
        public float Intensity;

        /// <summary>
        /// Starts at the next 16-byte boundary; sixteen floats occupy bytes 48 to 111.
        /// </summary>
        [FieldOffset(48)]
        public Matrix4x4 World;
    }

    /// <summary>
    /// ElementSemanticType to identify the usage of the vertex element. This is used for mapping in the graphics backends.
    /// </summary>
    public enum ElementSemanticType : byte
    {
        /// <summary>
        /// Maps to POSITION in DirectX or location=0 in GLSL
        /// </summary>
        Position,

        /// <summary>
        /// Maps to TEXCOORD in DirectX or location=1 in GLSL
        /// </summary>
        TexCoord,

        /// <summary>
        /// Maps to NORMAL in DirectX or location=2 in GLSL
        /// </summary>
        Normal,

        /// <summary>
        /// Maps to TANGENT in DirectX or location=3 in GLSL
        /// </summary>
        Tangent,

        /// <summary>
        /// Maps to BINORMAL in DirectX or location=4 in GLSL
        /// </summary>
        Binormal,

        /// <summary>
        /// Maps to COLOR in DirectX or location=5 in GLSL
        /// </summary>
        Color,

        /// <summary>
        /// Maps to BLENDINDICES in DirectX or location=6 in GLSL
        /// </summary>
        BlendIndices,

        /// <summary>
        /// Maps to BLENDWEIGHT in DirectX or location=7 in GLSL
        /// </summary>
        BlendWeight,

        /// <summary>
        /// Special value used to know how many items are in the enumeration. Use it for arrays.
        /// </summary>
        Count
    }

}
