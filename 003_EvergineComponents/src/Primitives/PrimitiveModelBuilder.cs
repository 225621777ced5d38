using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Evergine.Common.Graphics;
using Evergine.Common.Graphics.VertexFormats;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Evergine.Components.Primitives
{
    /// <summary>
    /// Collects the vertices and triangle-list indices a primitive's Build method adds, and turns
    /// them into a one-mesh model. Vertices added without a tangent get one computed from the
    /// triangles and texture coordinates.
    /// </summary>
    public class PrimitiveModelBuilder
    {
        private readonly List<VertexPositionNormalTangentTexture> vertices = new List<VertexPositionNormalTangentTexture>();
        private readonly List<int> indices = new List<int>();
        private bool computeTangents;

        /// <summary>
        /// Gets the number of vertices added so far (the index the next vertex gets).
        /// </summary>
        public int VerticesCount => this.vertices.Count;

        /// <summary>
        /// Gets the number of indices added so far.
        /// </summary>
        public int IndicesCount => this.indices.Count;

        /// <summary>
        /// Reserves room for the given number of indices and vertices.
        /// </summary>
        public void SetCapacity(int indexCount, int vertexCount)
        {
            this.indices.Capacity = Math.Max(this.indices.Capacity, indexCount);
            this.vertices.Capacity = Math.Max(this.vertices.Capacity, vertexCount);
        }

        /// <summary>
        /// Adds an index; every three indices make a triangle.
        /// </summary>
        public void AddIndex(int index)
        {
            this.indices.Add(index);
        }

        /// <summary>
        /// Adds a vertex whose tangent is computed when the model is created.
        /// </summary>
        public void AddVertex(Vector3 position, Vector3 normal, Vector2 texCoord)
        {
            this.computeTangents = true;
            this.vertices.Add(new VertexPositionNormalTangentTexture(position, normal, Vector3.Zero, texCoord));
        }

        /// <summary>
        /// Adds a vertex with its tangent.
        /// </summary>
        public void AddVertex(Vector3 position, Vector3 normal, Vector3 tangent, Vector2 texCoord)
        {
            this.vertices.Add(new VertexPositionNormalTangentTexture(position, normal, tangent, texCoord));
        }

        /// <summary>
        /// Creates the GPU buffers and a model named <paramref name="name"/> that owns them.
        /// Indices are 16-bit while every vertex fits, 32-bit otherwise.
        /// </summary>
        public Model CreateModel(GraphicsContext graphicsContext, string name)
        {
            var vertexData = this.vertices.ToArray();
            if (this.computeTangents)
            {
                this.ComputeTangents(vertexData);
            }

            var vertexDescription = new BufferDescription((uint)(Unsafe.SizeOf<VertexPositionNormalTangentTexture>() * vertexData.Length), BufferFlags.VertexBuffer, ResourceUsage.Default);
            Buffer vertexBuffer = graphicsContext.Factory.CreateBuffer(vertexData, ref vertexDescription);

            Buffer indexBuffer;
            IndexFormat indexFormat;
            if (vertexData.Length <= ushort.MaxValue + 1)
            {
                var indexData = new ushort[this.indices.Count];
                for (int i = 0; i < indexData.Length; i++)
                {
                    indexData[i] = (ushort)this.indices[i];
                }

                var indexDescription = new BufferDescription((uint)(sizeof(ushort) * indexData.Length), BufferFlags.IndexBuffer, ResourceUsage.Default);
                indexBuffer = graphicsContext.Factory.CreateBuffer(indexData, ref indexDescription);
                indexFormat = IndexFormat.UInt16;
            }
            else
            {
                var indexData = new uint[this.indices.Count];
                for (int i = 0; i < indexData.Length; i++)
                {
                    indexData[i] = (uint)this.indices[i];
                }

                var indexDescription = new BufferDescription((uint)(sizeof(uint) * indexData.Length), BufferFlags.IndexBuffer, ResourceUsage.Default);
                indexBuffer = graphicsContext.Factory.CreateBuffer(indexData, ref indexDescription);
                indexFormat = IndexFormat.UInt32;
            }

            var mesh = new Mesh(
                new[] { new VertexBuffer(vertexBuffer, VertexPositionNormalTangentTexture.VertexFormat) },
                new IndexBuffer(indexBuffer, indexFormat),
                PrimitiveTopology.TriangleList)
            {
                BoundingBox = ComputeBoundingBox(vertexData),
            };

            return new Model(name, mesh)
            {
                OwnMeshBuffers = true,
            };
        }

        private static BoundingBox ComputeBoundingBox(VertexPositionNormalTangentTexture[] vertexData)
        {
            if (vertexData.Length == 0)
            {
                return new BoundingBox(Vector3.Zero, Vector3.Zero);
            }

            Vector3 min = vertexData[0].Position;
            Vector3 max = min;
            for (int i = 1; i < vertexData.Length; i++)
            {
                min = Vector3.Min(min, vertexData[i].Position);
                max = Vector3.Max(max, vertexData[i].Position);
            }

            return new BoundingBox(min, max);
        }

        /// <summary>
        /// Accumulates each triangle's texture-space U direction on the vertices that were added
        /// without a tangent, then makes it perpendicular to the normal.
        /// </summary>
        private void ComputeTangents(VertexPositionNormalTangentTexture[] vertexData)
        {
            var accumulated = new Vector3[vertexData.Length];
            for (int i = 0; i + 2 < this.indices.Count; i += 3)
            {
                int i0 = this.indices[i], i1 = this.indices[i + 1], i2 = this.indices[i + 2];
                Vector3 edge1 = vertexData[i1].Position - vertexData[i0].Position;
                Vector3 edge2 = vertexData[i2].Position - vertexData[i0].Position;
                Vector2 duv1 = vertexData[i1].TexCoord - vertexData[i0].TexCoord;
                Vector2 duv2 = vertexData[i2].TexCoord - vertexData[i0].TexCoord;
                float det = (duv1.X * duv2.Y) - (duv2.X * duv1.Y);
                if (Math.Abs(det) < 1e-12f)
                {
                    continue;
                }

                Vector3 tangent = ((edge1 * duv2.Y) - (edge2 * duv1.Y)) * (1.0f / det);
                accumulated[i0] += tangent;
                accumulated[i1] += tangent;
                accumulated[i2] += tangent;
            }

            for (int i = 0; i < vertexData.Length; i++)
            {
                if (vertexData[i].Tangent != Vector3.Zero)
                {
                    continue;
                }

                Vector3 normal = vertexData[i].Normal;
                Vector3 tangent = accumulated[i] - (normal * Vector3.Dot(normal, accumulated[i]));
                if (tangent.LengthSquared() < 1e-12f)
                {
                    // No usable UV gradient (poles, caps): any direction perpendicular to the normal.
                    tangent = Vector3.Cross(normal, Math.Abs(normal.Y) < 0.99f ? Vector3.UnitY : Vector3.UnitX);
                }

                vertexData[i].Tangent = Vector3.Normalize(tangent);
            }
        }
    }
}
