/*
 * Builds a native triangle mesh from a mesh's index and position buffers, wraps it in a bounding
 * volume hierarchy shape and then in a scaled shape. The engine sees the unscaled inner shape when
 * the scale is exactly one and the scaled wrapper otherwise, and an instance-changed event fires
 * whenever that choice flips so a compound parent swaps its child. The shape is concave, so it
 * offers no convex shape for rigid bodies and is not debug drawn.
 */
using System;
using BulletSharp;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    public sealed class BulletMeshCollider3D : BulletCollider3D<ScaledBvhTriangleMeshShape>, IMeshColliderShape3D
    {
        private Mesh mesh;
        private TriangleMesh triangleMesh;
        private Vector3 size;
        /// <summary>
        /// Already includes the world resolution, so the getter returns the value multiplied by it.
        /// </summary>
        private Vector3 scaling;

        public Vector3 Size
        {
            get => this.size;
            set
            {
                this.size = value;
                // The dimension step here is empty, so this only triggers the rigid owner's mass
                // update.
                this.RefreshShapeDimension();
            }
        }

        internal override bool DebugDraw => false;
        public Mesh Mesh
        {
            get => this.mesh;
            set
            {
                this.mesh = value;
                this.CreateShape();
                this.Shape.UserObject = this;
                // Reapplies the current scale, since CreateShape always builds the wrapper at unit
                // scale.
                this.Shape.LocalScaling = this.scaling;
                this.FireOnShapeInstanceChanged();
            }
        }

        public bool Convex { get; set; }

        public override Vector3 LocalScaling
        {
            get => this.scaling;
            set
            {
                // Example: with resolution 1, a scale of (1, 1, 1) keeps the inner shape, while
                // (2, 2, 2) switches to the wrapper.
                this.scaling = value * this.Simulation3D.PhysicWorldResolution;
                this.RefreshScaling();
            }
        }
        internal override CollisionShape InternalShape
        {
            get
            {
                // The inner shape's UserObject is set to this collider too, so compound lookups
                // work with either choice.
                if (this.Shape.LocalScaling == Vector3.One)
                {
                    return this.Shape.ChildShape;
                }

                return this.Shape;
            }
        }

        public BulletMeshCollider3D(Mesh mesh)
        {
            this.mesh = mesh;
            this.scaling = Vector3.One;
            this.CreateShape();
            if (this.Shape != null)
            {
                this.Shape.UserObject = this;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        private void CreateShape()
        {
            // A mesh without an index buffer builds no shape, leaving Shape null; the physic
            // manager then gives no collider for it.
            if (this.mesh.IndexBuffer == null)
            {
                return;
            }

            Evergine.Common.Graphics.ElementDescription elementDescription = default;
            int index = 0;
            if (this.mesh.InputLayouts.FindLayoutElementByUsage(Evergine.Common.Graphics.ElementSemanticType.Position, 0, ref elementDescription, ref index))
            {
                // Only 3-component float or half-float positions are accepted; other formats leave
                // Shape unchanged.
                if (elementDescription.Format == ElementFormat.Float3 || elementDescription.Format == ElementFormat.Float16x3)
                {
                    // The index format picks both the index type and its byte size, 4 for 32-bit
                    // and 2 for 16-bit.
                    bool is32Index = this.mesh.IndexBuffer.IndexFormat == IndexFormat.UInt32;
                    this.triangleMesh = new TriangleMesh(is32Index, elementDescription.Format == ElementFormat.Float16x3);
                    var vertexBuffer = this.mesh.VertexBuffers[index];

                    var primitiveTopology = this.mesh.PrimitiveTopology;

                    // The native mesh reads vertices and indices straight from the buffer memory
                    // without copying them.
                    IndexedMesh indexedMesh = new IndexedMesh
                    {
                        NumVertices = vertexBuffer.VertexCount,
                        NumTriangles = this.mesh.PrimitiveCount,
                        VertexStride = (int)vertexBuffer.LayoutDescription.Stride,
                        VertexBase = vertexBuffer.Data + elementDescription.Offset,
                        VertexType = PhyScalarType.Single,
                        TriangleIndexBase = this.mesh.IndexBuffer.Data
                    };

                    PhyScalarType scalarType = is32Index ? PhyScalarType.Int32 : PhyScalarType.Int16;
                    int scalarSize = is32Index ? 4 : 2;

                    switch (primitiveTopology)
                    {
                        case PrimitiveTopology.TriangleList:
                            // Example: 32-bit triangle lists step 12 bytes per triangle, 16-bit
                            // lists 6.
                            indexedMesh.TriangleIndexStride = scalarSize * 3;
                            break;
                        case PrimitiveTopology.TriangleStrip:
                            indexedMesh.TriangleIndexStride = scalarSize;
                            break;
                        case PrimitiveTopology.PointList:
                            indexedMesh.TriangleIndexStride = scalarSize;
                            break;
                        case PrimitiveTopology.LineList:
                            indexedMesh.TriangleIndexStride = scalarSize * 2;
                            break;
                        case PrimitiveTopology.LineStrip:
                            indexedMesh.TriangleIndexStride = scalarSize;
                            break;
                        default:
                            indexedMesh.TriangleIndexStride = scalarSize;
                            break;
                    }

                    this.triangleMesh.AddIndexedMesh(indexedMesh, scalarType);
                    // The two true arguments are passed to the native BVH constructor.
                    var bvhTriangleMesh = new BvhTriangleMeshShape(this.triangleMesh, true, true);
                    this.Shape = new ScaledBvhTriangleMeshShape(bvhTriangleMesh, Vector3.One)
                    {
                        ChildShape =
                        {
                            UserObject = this
                        }
                    };
                }
            }
        }

        internal override BulletCollider3D GetConvexShape()
        {
            // Concave shape, not suitable for rigid bodies
            return null;
        }

        protected override void InternalRefreshShapeDimension()
        {
        }

        private void RefreshScaling()
        {
            // The shape choice before the change is kept to compare afterwards.
            var originalInternalShape = this.InternalShape;
            this.Shape.LocalScaling = this.scaling;

            if (originalInternalShape != this.InternalShape)
            {
                this.FireOnShapeInstanceChanged();
            }

            // Raised in every case, after any instance change.
            this.FireOnLocalScalingChanged();
        }
    }
}
