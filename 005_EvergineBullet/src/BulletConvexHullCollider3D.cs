/*
 * Builds a native convex hull from a mesh's position data and sizes it by multiplying size, local
 * scaling and world resolution into the native scale. Replacing the mesh rebuilds the hull,
 * resizes it and raises the instance-changed event so a compound parent swaps in the new shape.
 */
using BulletSharp;
using Evergine.Framework.Graphics;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    public sealed class BulletConvexHullCollider3D : BulletCollider3D<ConvexHullShape>, IMeshColliderShape3D
    {
        private Mesh mesh;
        private Vector3 size;
        /// <summary>
        /// Held here instead of on the native shape, because the native scale also includes size
        /// and resolution.
        /// </summary>
        private Vector3 localScaling;

        public Vector3 Size
        {
            get => this.size;
            set
            {
                this.size = value;
                this.RefreshShapeDimension();
            }
        }

        public override Vector3 LocalScaling
        {
            get => this.localScaling;
            set
            {
                this.localScaling = value;
                this.RefreshShapeDimension();
            }
        }

        internal override bool DebugDraw => true;
        public Mesh Mesh
        {
            get => this.mesh;
            set
            {
                this.mesh = value;
                this.CreateShape();
                // The fresh native shape needs its UserObject so compound lookups can find this
                // collider.
                this.Shape.UserObject = this;
                // Sizing runs before the event so a parent re-adds an already scaled shape.
                this.RefreshShapeDimension();
                this.FireOnShapeInstanceChanged();
            }
        }

        public bool Convex { get; set; }

        public BulletConvexHullCollider3D(Mesh mesh)
        {
            this.mesh = mesh;
            this.localScaling = Vector3.One;
            this.size = Vector3.One;
            this.CreateShape();
            this.Shape.UserObject = this;
        }

        private void CreateShape()
        {
            Evergine.Common.Graphics.ElementDescription elementDescription = default;
            int index = 0;
            // Only the first position element is used; without one no shape is created and Shape
            // keeps its previous value.
            if (this.mesh.InputLayouts.FindLayoutElementByUsage(Evergine.Common.Graphics.ElementSemanticType.Position, 0, ref elementDescription, ref index))
            {
                var vertexBuffer = this.mesh.VertexBuffers[index];
                // The native hull reads vertices straight from the buffer memory, starting at the
                // position offset and stepping by the vertex stride.
                this.Shape = new ConvexHullShape(vertexBuffer.Data + elementDescription.Offset, vertexBuffer.VertexCount, (int)vertexBuffer.LayoutDescription.Stride);
            }
        }

        protected override void InternalRefreshShapeDimension()
        {
            // Example: size (2, 1, 1), scaling (1, 3, 1) and resolution 1 give a native scale of
            // (2, 3, 1).
            this.Shape.LocalScaling = (this.size * this.localScaling) * this.Simulation3D.PhysicWorldResolution;
        }
    }
}
