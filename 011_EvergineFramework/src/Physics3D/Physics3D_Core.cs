/*
 * Data types shared by the 3D physics layer: an abstract view of one collision between two bodies
 * and its contact points, and the settings used to create bodies, with their defaults.
 */
using Evergine.Framework;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// A collision seen from ThisBody; its contacts can be read by index or copied into a
    /// collection or an array.
    /// </summary>
    public abstract class CollisionInfo3D
    {
        public abstract int Id { get; }

        public abstract CollisionInfo3DState State { get; }

        public abstract PhysicBody3D ThisBody { get; }

        public abstract PhysicBody3D OtherBody { get; }

        public abstract int NumContacts { get; }

        public abstract System.Boolean GetContact(int index, out ContactPoint3D contact);

        public abstract void GetContacts(System.Collections.Generic.ICollection<ContactPoint3D> contacts);

        public abstract int GetContacts(ContactPoint3D[] contacts);
    }

    /// <summary>
    /// Defaults are category Cat1 colliding with All, friction 0.5 and swept sphere radius 0.2; the
    /// other numbers start at zero and IsSensor at false.
    /// </summary>
    public class PhysicBodyDef3D
    {
        public Vector3 Position = Vector3.Zero;

        public Quaternion Orientation = Quaternion.Identity;

        public CollisionCategory3D CollisionCategories = CollisionCategory3D.Cat1;

        public CollisionCategory3D MaskBits = CollisionCategory3D.All;

        public Matrix4x4 CenterOfMassOffset = Matrix4x4.Identity;

        public float Friction = 0.5f;

        public float RollingFriction;

        public float Restitution;

        public float CcdMotionThreshold;

        public float CcdSweptSphereRadius = 0.2f;

        public PhysicBody3D BodyComponent;

        public bool IsSensor;
    }

    /// <summary>
    /// Adds no fields; only tags the settings with the body interface type T.
    /// </summary>
    public class PhysicBodyDef3D<T>
        : PhysicBodyDef3D
        where T : IPhysicBody3D
    {
    }

    public class GhostBodyDef3D : PhysicBodyDef3D<IGhostBody3D>
    {
    }
}
