using Evergine.Common.Graphics;
using Evergine.Components.Graphics3D;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using System.Collections.Generic;

namespace Evergine.Framework.Particles.Helpers
{
    /// <summary>
    /// The mesh of a source entity (and its children) that particles are emitted from or attracted
    /// to. Static meshes are read as triangle lists in the space of their own transform; skinned
    /// meshes are only counted, their vertices live in the skinning output.
    /// </summary>
    public abstract class EntityMeshData
    {
        /// <summary>
        /// The vertex positions, in the space of their mesh's transform.
        /// </summary>
        protected readonly List<Vector3> positions = new List<Vector3>();

        /// <summary>
        /// For each vertex, the index of its transform in <see cref="transforms"/>.
        /// </summary>
        protected readonly List<int> owners = new List<int>();

        /// <summary>
        /// The triangle list indices into <see cref="positions"/>.
        /// </summary>
        protected readonly List<uint> indices = new List<uint>();

        /// <summary>
        /// The transforms of the static meshes.
        /// </summary>
        protected readonly List<Transform3D> transforms = new List<Transform3D>();

        /// <summary>
        /// The skinned renderers of the entity.
        /// </summary>
        protected readonly List<SkinnedMeshRenderer> skinnedRenderers = new List<SkinnedMeshRenderer>();

        /// <summary>
        /// Gets the number of static vertices.
        /// </summary>
        public uint NumVertices => (uint)this.positions.Count;

        /// <summary>
        /// Gets the number of static indices.
        /// </summary>
        public uint NumIndices => (uint)this.indices.Count;

        /// <summary>
        /// Gets the number of skinned vertices.
        /// </summary>
        public uint NumSkinnedVertices { get; private set; }

        /// <summary>
        /// Gets the world transform of the root joint of the first skinned mesh, or identity.
        /// </summary>
        public Matrix4x4 RootJointTransform
        {
            get
            {
                var rootJoint = this.skinnedRenderers.Count > 0 ? this.skinnedRenderers[0].RootJoint : null;
                return rootJoint?.WorldTransform ?? Matrix4x4.Identity;
            }
        }

        /// <summary>
        /// Reads the meshes of an entity and its children.
        /// </summary>
        /// <param name="entity">The source entity.</param>
        public virtual void RefreshEntity(Entity entity)
        {
            this.ClearEntity();
            if (entity == null)
            {
                return;
            }

            foreach (var meshComponent in entity.FindComponentsInChildren<MeshComponent>(false))
            {
                var owner = meshComponent.Owner;
                var skinned = owner.FindComponent<SkinnedMeshRenderer>(false);
                if (skinned != null)
                {
                    this.skinnedRenderers.Add(skinned);
                    this.NumSkinnedVertices += skinned.NumSkinnedVertices;
                    continue;
                }

                var transform = owner.FindComponent<Transform3D>(false);
                if (transform == null || meshComponent.Meshes == null)
                {
                    continue;
                }

                this.transforms.Add(transform);
                foreach (var mesh in meshComponent.Meshes)
                {
                    this.ReadMesh(mesh, this.transforms.Count - 1);
                }
            }
        }

        /// <summary>
        /// Releases the entity data.
        /// </summary>
        public virtual void ClearEntity()
        {
            this.positions.Clear();
            this.owners.Clear();
            this.indices.Clear();
            this.transforms.Clear();
            this.skinnedRenderers.Clear();
            this.NumSkinnedVertices = 0;
        }

        private unsafe void ReadMesh(Mesh mesh, int owner)
        {
            ElementDescription element = default;
            int bufferIndex = 0;
            if (mesh.PrimitiveTopology != PrimitiveTopology.TriangleList ||
                !mesh.InputLayouts.FindLayoutElementByUsage(ElementSemanticType.Position, 0, ref element, ref bufferIndex) ||
                (element.Format != ElementFormat.Float3 && element.Format != ElementFormat.Float4))
            {
                return;
            }

            var vertexBuffer = mesh.VertexBuffers[bufferIndex];
            uint stride = vertexBuffer.LayoutDescription.Stride;
            byte* vertexData = (byte*)vertexBuffer.Data + element.Offset;
            uint baseVertex = (uint)this.positions.Count;
            int vertexCount = vertexBuffer.VertexCount;
            for (int i = 0; i < vertexCount; i++)
            {
                this.positions.Add(*(Vector3*)(vertexData + (i * stride)));
                this.owners.Add(owner);
            }

            var indexBuffer = mesh.IndexBuffer;
            for (int i = 0; i < mesh.ElementCount; i++)
            {
                long index;
                if (indexBuffer == null)
                {
                    index = i;
                }
                else if (indexBuffer.IndexFormat == IndexFormat.UInt32)
                {
                    index = ((uint*)indexBuffer.Data)[mesh.IndexOffset + i];
                }
                else
                {
                    index = ((ushort*)indexBuffer.Data)[mesh.IndexOffset + i];
                }

                this.indices.Add(baseVertex + (uint)(index + mesh.VertexOffset));
            }
        }
    }
}
