using System;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// An enumeration which describes backend to use:
    /// DirectX11, DirectX12, OpenGL, Vulkan, WebGPU
    /// </summary>
    public enum GraphicsBackend : byte
    {
        /// <summary>
        /// Values come from declaration order, DirectX11 being 0, and are stored as a byte;
        /// inserting a member renumbers those after it.
        /// </summary>
        DirectX11,
        DirectX12,
        OpenGL,
        OpenGLES,
        Metal,
        Vulkan,
        WebGL1,
        WebGL2,
        WebGPU,
        // Appended last so the members above keep their values.
        DirectX9,
    }

    /// <summary>
    /// An enumeration which describe the graphics profiles.
    /// </summary>
    public enum GraphicsProfile : byte
    {
        // DX10-11
        Level_9_1,
        Level_9_2,
        Level_9_3,
        Level_10_0,
        Level_10_1,
        Level_11_0,
        Level_11_1,

        // DX12
        Level_12_0,
        /// <summary>
        /// Numbering continues from the list above, so Level_12_0 is 7 and every DX12 level
        /// compares greater than Level_11_1 (6).
        /// </summary>
        Level_12_1,
        Level_12_2,
        Level_12_3,
        Level_12_4,
        Level_12_5,
        Level_12_6,
        Level_12_7,
    }

      /// <summary>
      /// Enum to control fill mode for Rasterizer.
      /// </summary>
      public enum FillMode : byte
      {
            /// <summary>
            /// Wireframe mode.
            /// </summary>
            Wireframe = 2,

            /// <summary>
            /// Solid mode.
            /// </summary>
            Solid = 3
      }
}
