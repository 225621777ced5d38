using System;

namespace Evergine.Assets.Extensions.DDS
{
    /*
       For the dwFlags field, the following defines are used:
       ------------------------------------------------------------------------------
       Value    Description
       ------------------------------------------------------------------------------
       0x1      DDSD_CAPS       Required in every .dds file.
       0x2      DDSD_HEIGHT     Required in every .dds file.
       0x4      DDSD_WIDTH      Required in every .dds file.
       0x8      DDSD_PITCH      Required when pitch is provided for an uncompressed texture.
       0x1000   DDSD_PIXELFORMAT    Required in every .dds file.
       0x20000  DDSD_MIPMAPCOUNT    Required in a mipmapped texture.
       0x80000  DDSD_LINEARSIZE     Required when pitch is provided for a compressed texture.
       0x800000 DDSD_DEPTH      Required in a depth texture.
     */

    [Flags]
    enum HeaderFlags : uint
    {
        /// <summary>Required in every .dds file.</summary>
        Caps = 0x1,
        /// <summary>Required in every .dds file.</summary>
        Height = 0x2,
        /// <summary>Required in every .dds file.</summary>
        Width = 0x4,
        /// <summary>Required when pitch is provided for an uncompressed texture.</summary>
        Pitch = 0x8,
        /// <summary>Required in every .dds file.</summary>
        PixelFormat = 0x1000,
        /// <summary>Required in a mipmapped texture.</summary>
        MipMapCount = 0x20000,
        /// <summary>Required when pitch is provided for a compressed texture.</summary>
        LinearSize = 0x80000,
        /// <summary>Required in a depth texture.</summary>
        Depth = 0x800000,
    }
}
