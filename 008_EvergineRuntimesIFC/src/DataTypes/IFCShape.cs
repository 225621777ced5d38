/*
 * Holds one converted piece of geometry: vertex and index arrays, a world transform and a material
 * index, keyed by a Guid.
 */
using Evergine.Common.Graphics.VertexFormats;
using Evergine.Mathematics;

namespace Evergine.Runtimes.IFC.DataTypes;

public class IFCShape
{
    public Guid Id { get; set; }
    public VertexPositionNormalColor[] Vertices { get; set; }
    public uint[] Indices { get; set; }
    public Matrix4x4 WorldTransform { get; set; }
    public int MaterialIndex { get; set; }
}
