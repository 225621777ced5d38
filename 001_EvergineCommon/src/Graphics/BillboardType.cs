using System;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// Contains billboarding type options.
    /// </summary>
    [Flags]
    public enum BillboardType : byte
    {
        /// <summary>
        /// Point orientation with spherical pivot determined by offsets.
        /// </summary>
        PointOrientation = 0,

        /// <summary>
        /// Axial orientation with cylindrical pivot determined by rotation axis.
        /// </summary>
        Axial_Orientation = 0x01
    }
}
