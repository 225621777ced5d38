/*
 * Mirrors a native contact record that Bullet writes directly by pointer, so field order and types
 * must match the native layout.
 */
using System;
using Evergine.Framework.Physics3D;

namespace Evergine.Bullet
{
    public struct BulletContactPoint3D
    {
        public readonly IntPtr BodyA;
        public readonly IntPtr BodyB;
        public readonly int PartIdA;
        public readonly int PartIdB;
        public readonly int IndexA;
        public readonly int IndexB;

        public InternalContactPoint3D ContactPoint3D;

        /// <summary>
        /// A negative part id selects the index instead, e.g. PartIdA -1 and IndexA 2 give shape id
        /// 2.
        /// </summary>
        public int ShapeIdA => this.PartIdA < 0 ? this.IndexA : this.PartIdA;

        public int ShapeIdB => this.PartIdB < 0 ? this.IndexB : this.PartIdB;
    }
}
