/*
 * A plain value layout for one contact manifold: an integer id, two pointer-sized body handles and
 * a contact count, with no behaviour of its own.
 */
using System;

namespace Evergine.Bullet
{
    /// <summary>
    /// Represents a manifold internal.
    /// </summary>
    public struct BulletManifoldInternal
    {
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
        public int Id;

        public IntPtr BodyA;

        public IntPtr BodyB;

        public int NumContacts;
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
    }
}
