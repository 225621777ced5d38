/*
 * Contact data between two bodies: a distance, a contact normal, and the contact position on each
 * body.
 */
using System.Runtime.InteropServices;
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Sequential layout with 4-byte packing keeps the fields in declared order at fixed offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct InternalContactPoint3D
    {
        public readonly float Distance;
        public readonly Vector3 Normal;
        public readonly Vector3 PositionOnThis;
        public readonly Vector3 PositionOnOther;
    }
}
