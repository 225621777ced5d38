/*
 * Locates one mip level of one array layer inside a resource, with its byte offset, size, pitches
 * and mip dimensions.
 */
namespace Evergine.Common.Graphics
{
    public struct SubResourceInfo
    {
        public uint SizeInBytes;

        public ulong Offset;

        public uint RowPitch;

        public uint SlicePitch;

        public uint MipWidth;

        public uint MipHeight;

        public uint MipDepth;

        public uint MipLevel;

        public uint ArrayLayer;
    }
}
