/*
 * Adds per-vertex tangents to a mesh primitive during model export by reading positions, normals,
 * texture coordinates and indices straight from the source buffers' unmanaged memory.
 * GeneratePrimitiveTangentSpace uses FindElement and GetBufferViewPointer to turn buffer views
 * into raw addresses. It sums per-triangle tangent and bitangent vectors, orthogonalizes each
 * tangent against its normal, and writes Float4 values into a newly allocated buffer. The caller's
 * view and buffer counters advance together only when a tangent buffer is produced.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Evergine.Common.Graphics;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources.Nodes;
using Evergine.Framework.Assets.GltfModel;
using Evergine.Mathematics;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Tangent generation for one mesh primitive.
    /// </summary>
    public partial class ModelExporter
    {
        /// <summary>
        /// Returns the vertex index at position index, read from an index stream at startPointer
        /// with the given byte stride; one of ReadNoIndex, ReadUInt16 or ReadUInt32 is chosen
        /// below.
        /// </summary>
        private delegate uint IndexReader(long startPointer, int stride, int index);

        /// <summary>
        /// Builds a Float4 tangent (xyz, w = bitangent sign) per vertex from positions, normals and
        /// the first texture coordinates of an indexed or plain triangle list. The tangents go to a
        /// new buffer with its own buffer view, and the copy of the primitive gets one more vertex
        /// buffer. Returns false, changing nothing, when the primitive already has tangents, is
        /// not a triangle list or lacks one of those attributes.
        /// </summary>
        private unsafe bool GeneratePrimitiveTangentSpace(
            MeshPrimitiveContent primitive,
            ModelSource source,
            ModelInfoPart modelInfo,
            ref int modelViewStartIndex,
            ref int bufferStartIndex,
            out BufferPart tangentBuffer,
            out MeshPrimitiveContent tangentMeshPrimitive)
        {
            tangentBuffer = null;
            tangentMeshPrimitive = null;

            // Both out values are already null here, so every early false leaves the caller with
            // nothing to add.
            if (primitive.Topology != PrimitiveTopology.TriangleList || primitive.VertexBuffers == null || primitive.VertexBuffers.Length == 0)
            {
                return false;
            }

            if (primitive.VertexBuffers.Any(vb => vb.LayoutDescription.Elements.Any(e => e.Semantic == ElementSemanticType.Tangent)))
            {
                return false;
            }

            if (!this.FindElement(primitive, source, modelInfo, ElementSemanticType.Position, ElementFormat.Float3, out long positions, out uint positionStride) ||
                !this.FindElement(primitive, source, modelInfo, ElementSemanticType.Normal, ElementFormat.Float3, out long normals, out uint normalStride) ||
                !this.FindElement(primitive, source, modelInfo, ElementSemanticType.TexCoord, ElementFormat.Float2, out long texCoords, out uint texCoordStride))
            {
                return false;
            }

            // The vertex count of the first vertex buffer sizes the accumulators, the output
            // buffer and the new vertex buffer.
            uint vertexCount = primitive.VertexBuffers[0].VertexCount;

            // With no index buffer, indexCount equals vertexCount and ReadNoIndex is used, so the
            // primitive is read as consecutive vertex triples.
            IndexReader readIndex = this.ReadNoIndex;
            long indices = 0;
            int indexStride = 0;
            int indexCount = (int)vertexCount;
            if (primitive.IndexBuffer != null)
            {
                var indexView = modelInfo.BufferViews[primitive.IndexBuffer.BufferViewIndex];
                // The index address is the view's address in its source buffer plus the index
                // buffer's own byte offset.
                indices = this.GetBufferViewPointer(source, indexView) + primitive.IndexBuffer.Offset;
                indexCount = (int)primitive.IndexBuffer.IndicesCount;
                if (primitive.IndexBuffer.IndexFormat == IndexFormat.UInt16)
                {
                    readIndex = this.ReadUInt16;
                    indexStride = sizeof(ushort);
                }
                else
                {
                    readIndex = this.ReadUInt32;
                    indexStride = sizeof(uint);
                }
            }

            // The arrays start at zero, and each triangle adds its unnormalized vectors to its
            // three corners, so a vertex shared by several triangles sums their contributions.
            var tangents = new Vector3[vertexCount];
            var bitangents = new Vector3[vertexCount];
            // Any trailing indices that do not form a whole triangle are skipped; for example, an
            // indexCount of 7 handles triangles starting at 0 and 3, and index 6 is ignored.
            for (int i = 0; i + 2 < indexCount; i += 3)
            {
                uint i0 = readIndex(indices, indexStride, i);
                uint i1 = readIndex(indices, indexStride, i + 1);
                uint i2 = readIndex(indices, indexStride, i + 2);

                var p0 = this.ReadVector3(positions, positionStride, i0);
                var edge1 = this.ReadVector3(positions, positionStride, i1) - p0;
                var edge2 = this.ReadVector3(positions, positionStride, i2) - p0;

                var uv0 = this.ReadVector2(texCoords, texCoordStride, i0);
                var uv1 = this.ReadVector2(texCoords, texCoordStride, i1);
                var uv2 = this.ReadVector2(texCoords, texCoordStride, i2);
                float du1 = uv1.X - uv0.X;
                float dv1 = uv1.Y - uv0.Y;
                float du2 = uv2.X - uv0.X;
                float dv2 = uv2.Y - uv0.Y;

                // A triangle with degenerate texture coordinates has no tangent direction.
                float determinant = (du1 * dv2) - (du2 * dv1);
                if (determinant == 0)
                {
                    continue;
                }

                // With uv0=(0,0), uv1=(1,0) and uv2=(0,1), du1=1, dv1=0, du2=0 and dv2=1, so the
                // determinant and r are 1, the tangent equals edge1 and the bitangent equals
                // edge2.
                float r = 1.0f / determinant;
                var tangent = ((edge1 * dv2) - (edge2 * dv1)) * r;
                var bitangent = ((edge2 * du1) - (edge1 * du2)) * r;

                tangents[i0] += tangent;
                tangents[i1] += tangent;
                tangents[i2] += tangent;
                bitangents[i0] += bitangent;
                bitangents[i1] += bitangent;
                bitangents[i2] += bitangent;
            }

            // The unmanaged block from AllocHGlobal is not released here; it stays with the
            // returned BufferPart.
            int bufferSize = (int)vertexCount * Vector4Size;
            tangentBuffer = new BufferPart
            {
                Id = Guid.NewGuid(),
                BufferSize = bufferSize,
                DataPtr = Marshal.AllocHGlobal(bufferSize),
            };

            var output = (Vector4*)tangentBuffer.DataPtr;
            for (uint v = 0; v < vertexCount; v++)
            {
                var normal = this.ReadVector3(normals, normalStride, v);

                // Gram-Schmidt: the tangent is made perpendicular to the normal.
                var tangent = tangents[v] - (normal * Vector3.Dot(normal, tangents[v]));
                // A vertex that no usable triangle touched keeps a zero tangent, and the length
                // check skips normalizing that zero vector.
                if (tangent.LengthSquared() > 0)
                {
                    tangent.Normalize();
                }

                // For a normal of (0,0,1) and a tangent of (1,0,0), the cross product is (0,1,0),
                // so a bitangent pointing toward +y gives w=1 and a mirrored one gives w=-1; a
                // zero bitangent gives 1.
                float handedness = Vector3.Dot(Vector3.Cross(normal, tangent), bitangents[v]) < 0 ? -1.0f : 1.0f;
                output[v] = new Vector4(tangent, handedness);
            }

            // The new view is appended at the end of the list, while the vertex buffer below
            // refers to it through modelViewStartIndex.
            modelInfo.BufferViews.Add(new BufferViewModel
            {
                BufferId = tangentBuffer.Id,
                BufferIndex = bufferStartIndex,
                BufferOffset = 0,
                BufferLength = bufferSize,
                Stride = Vector4Size,
                Flags = BufferFlags.VertexBuffer,
            });

            var tangentVertexBuffer = new VertexBufferContent
            {
                BufferViewIndex = modelViewStartIndex,
                VertexOffsetInBytes = 0,
                VertexCount = vertexCount,
                LayoutDescription = new LayoutDescription().Add(new ElementDescription(ElementFormat.Float4, ElementSemanticType.Tangent)),
            };

            // The copy shares the index buffer and the existing vertex buffer objects with the
            // original, which is left unchanged; only the vertex buffer array is new.
            tangentMeshPrimitive = new MeshPrimitiveContent
            {
                BoundingBox = primitive.BoundingBox,
                MaterialIndex = primitive.MaterialIndex,
                MorphTargetSlots = primitive.MorphTargetSlots,
                IsSkinned = primitive.IsSkinned,
                IndexBuffer = primitive.IndexBuffer,
                Topology = primitive.Topology,
                VertexBuffers = primitive.VertexBuffers.Concat(new[] { tangentVertexBuffer }).ToArray(),
            };

            // Both counters move past the view and buffer just created, so the next successful
            // call uses the indices after this one.
            modelViewStartIndex++;
            bufferStartIndex++;
            return true;
        }

        /// <summary>
        /// Address of the first value of the attribute (semantic index 0, given format) and the
        /// stride of its vertex buffer.
        /// </summary>
        private bool FindElement(MeshPrimitiveContent primitive, ModelSource source, ModelInfoPart modelInfo, ElementSemanticType semantic, ElementFormat format, out long startPointer, out uint stride)
        {
            // The first matching element across the primitive's vertex buffers wins, and the
            // stride is that of the whole vertex layout, so interleaved attributes are stepped
            // correctly.
            foreach (var vertexBuffer in primitive.VertexBuffers)
            {
                foreach (var element in vertexBuffer.LayoutDescription.Elements)
                {
                    if (element.Semantic == semantic && element.SemanticIndex == 0 && element.Format == format)
                    {
                        var view = modelInfo.BufferViews[vertexBuffer.BufferViewIndex];
                        startPointer = this.GetBufferViewPointer(source, view) + vertexBuffer.VertexOffsetInBytes + element.Offset;
                        stride = vertexBuffer.LayoutDescription.Stride;
                        return true;
                    }
                }
            }

            startPointer = 0;
            stride = 0;
            return false;
        }

        private long GetBufferViewPointer(ModelSource source, BufferViewModel view)
        {
            // First throws if no source buffer has the view's id; the result is that buffer's data
            // address plus the view's byte offset.
            var buffer = source.Buffers.First(b => b.Id == view.BufferId);
            return (long)buffer.DataPtr + view.BufferOffset;
        }
    }
}
