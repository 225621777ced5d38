/*
 * Geometry flags whose implicit values 0, 1 and 2 give each flag its own bit.
 */
using System;

namespace Evergine.Common.Graphics.Raytracing
{
    [Flags]
    public enum AccelerationStructureGeometryFlags
    {
        None,
        Opaque,
        NoDuplicateAnyhitInverseOcation,
    }
}
