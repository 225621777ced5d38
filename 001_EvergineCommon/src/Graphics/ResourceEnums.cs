/*
 * Byte-sized enums that describe a resource's CPU access, binding kind and usage.
 */
using System;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// Implicit values 0, 1 and 2 give Write and Read separate bits, so both together combine as 3.
    /// </summary>
    [Flags]
    public enum ResourceCpuAccess : byte
    {
        None,
        Write,
        Read
    }

    public enum ResourceType : byte
    {
        ConstantBuffer,
        StructuredBuffer,
        StructuredBufferReadWrite,
        Texture,
        TextureReadWrite,
        Sampler,
        AccelerationStructure,
    }

    public enum ResourceUsage : byte
    {
        Default,

        Immutable,
        Dynamic,
        Staging,
    }
}
