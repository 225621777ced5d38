using System;

namespace Evergine.Common.Graphics.Raytracing
{
    /// <summary>
    /// Instances defaults to null in a zeroed struct.
    /// </summary>
    public struct TopLevelASDescription
    {
        /// <summary>
        /// Specifies additional options for the acceleration structure.
        /// </summary>
        public AccelerationStructureFlags Flags;

        /// <summary>
        /// Specifies the offset in bytes from the start of instanceDatato the rest of instance descriptors
        /// <note type="node">
        ///  This value is mandatory in Vulkan, is not used in DX12
        /// </note>
        /// </summary>
        public uint Offset;

        /// <summary>
        /// Specifies an array of AccelerationStructureInstance
        /// </summary>
        public AccelerationStructureInstance[] Instances;
    }
}
