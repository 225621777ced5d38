/*
 * Turns xbim IFC geometry into Evergine vertex and index arrays, and those arrays into GPU meshes.
 * xbim shape triangulations go through ConvertFromShapeTriangulationSmoothNormals, which unrolls
 * each triangle into three vertices of its own and can blend the normals of nearby faces that meet
 * at the same position. Tessellated face sets go through ConvertFromTessellatedFaceSet to a
 * polygonal or a triangulated reader. Both readers feed CreateVertex and then pass their results
 * to IFCColorHelpers. CreateEvergineMesh uploads either kind of result, and GenerateVertexNormals
 * works apart from the rest on plain lists.
 */
using Evergine.Common.Graphics;
using Evergine.Common.Graphics.VertexFormats;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using System.Runtime.CompilerServices;
using Xbim.Common;
using Xbim.Common.Geometry;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.PresentationOrganizationResource;

namespace Evergine.Runtimes.IFC.Helpers;

public class IFCMeshHelpers
{
    /// <summary>
    /// Generates per-vertex normals by averaging face normals for all faces that share each vertex index.
    /// </summary>
    public static List<Vector3> GenerateVertexNormals(List<Vector3> vertices, List<int> indices)
    {
        // One zero accumulator per vertex, so every index read below must be below vertices.Count.
        var normals = new List<Vector3>(vertices.Count);
        // Init accumulators
        for (int i = 0; i < vertices.Count; i++)
            normals.Add(Vector3.Zero);

        // Accumulate face normals into each vertex index
        for (int i = 0; i < indices.Count; i += 3)
        {
            // Indices are read in triples, so indices.Count must be a multiple of three, or
            // indices[i + 1] or indices[i + 2] throws.
            int i0 = indices[i];
            int i1 = indices[i + 1];
            int i2 = indices[i + 2];

            Vector3 v0 = vertices[i0];
            Vector3 v1 = vertices[i1];
            Vector3 v2 = vertices[i2];

            // Compute face normal
            Vector3 edge1 = v1 - v0;
            Vector3 edge2 = v2 - v0;
            Vector3 faceNormal = Vector3.Cross(edge1, edge2);
            // A degenerate triangle keeps a zero cross product and adds nothing. Other face
            // normals are made unit length first, so each face weighs the same whatever its area.
            if (faceNormal.LengthSquared() > 0)
                faceNormal = Vector3.Normalize(faceNormal);

            // Accumulate into each vertex
            normals[i0] += faceNormal;
            normals[i1] += faceNormal;
            normals[i2] += faceNormal;
        }

        // Normalize accumulated vectors or fallback to -Y
        for (int i = 0; i < normals.Count; i++)
        {
            // The result is the negated average. For the single triangle (0,0,0),(1,0,0),(0,1,0),
            // the cross product is (0,0,1) and the stored normal is (0,0,-1). A vertex that no
            // face touches, or whose contributions cancel, gets -UnitY.
            if (normals[i].LengthSquared() > 0)
                normals[i] = -Vector3.Normalize(normals[i]);
            else
                normals[i] = -Vector3.UnitY;
        }

        return normals;
    }

    public static Evergine.Framework.Graphics.Mesh CreateEvergineMesh(
        GraphicsContext graphicsContext,
        VertexPositionNormalColor[] vertices,
        uint[] indices)
    {
        // Vertex buffer
        var vertexBufferDescription = new BufferDescription((uint)(Unsafe.SizeOf<VertexPositionNormalColor>() * vertices.Length), BufferFlags.VertexBuffer, ResourceUsage.Default);
        // The byte size is the struct size times the vertex count, and the VertexBuffer is given
        // that same size as its length.
        var vertexBuffer = new VertexBuffer(
            graphicsContext?.Factory.CreateBuffer(vertices, ref vertexBufferDescription),
            VertexPositionNormalColor.VertexFormat,
            0,
            (int)vertexBufferDescription.SizeInBytes);

        // Cast to uint[]
        uint[] indexArray = indices.Select(i => (uint)i).ToArray();

        // Index buffer
        var indexBufferDescription = new BufferDescription
        {
            SizeInBytes = (uint)(sizeof(uint) * indexArray.Length),
            Flags = BufferFlags.IndexBuffer,
            Usage = ResourceUsage.Default
        };

        // The buffer holds the Select copy of indices, four bytes per entry, matching
        // IndexFormat.UInt32.
        var indexBuffer = new IndexBuffer(
            graphicsContext?.Factory.CreateBuffer(indexArray, ref indexBufferDescription),
            IndexFormat.UInt32,
            0);

        // Every mesh built here has FlipWinding set on its index buffer, so the converters'
        // triangle order is read with this setting applied.
        indexBuffer.FlipWinding = true;

        // BoundingBox computation
        var min = Vector3.One * float.MaxValue;
        // float.MinValue is the most negative float, so any real position moves max. An empty
        // vertex array leaves the box inverted, with min at MaxValue and max at MinValue.
        var max = Vector3.One * float.MinValue;
        for (int i = 0; i < vertices.Length; i++)
        {
            var pos = vertices[i].Position;
            min = Vector3.Min(min, pos);
            max = Vector3.Max(max, pos);
        }

        // A single vertex buffer and a triangle-list topology, so each three indices form one
        // triangle.
        return new Evergine.Framework.Graphics.Mesh(
            [vertexBuffer],
            indexBuffer,
            PrimitiveTopology.TriangleList)
        {
            BoundingBox = new BoundingBox(min, max)
        };
    }

    public static void ConvertFromShapeTriangulationSmoothNormals(XbimShapeTriangulation mesh, out VertexPositionNormalColor[] vertices, out uint[] indices,
        Evergine.Common.Graphics.Color vertexColor, bool useSmoothNormals)
    {
        // cos 45° ≈ 0.7071. A neighbouring normal joins the blend only when its angle to this
        // triangle's normal is under 45°.
        float normalThreshold = MathF.Cos(MathF.PI / 4); // 45 degrees
        var xbimVertices = mesh.Vertices;
        var faces = mesh.Faces;
        // Despite its name, this value is the triangle count times three, which is the output
        // vertex count. For example, faces with 4 and 2 triangles give 18 vertices and 18 indices.
        int totalTriangles = faces.Sum(f => f.TriangleCount) * 3;
        vertices = new VertexPositionNormalColor[totalTriangles];
        indices = new uint[totalTriangles];

        // Positions that Vector3Comparer treats as equal share one list, which collects the normal
        // of every triangle touching that position, repeats included.
        var smoothNormalsPos = new Dictionary<Vector3, List<Vector3>>(new Vector3Comparer());
        var facesPos = new List<(Vector3, Vector3, Vector3)>();
        var normalsPos = new List<Vector3>();

        // The first pass turns double coordinates into floats. It stores each triangle and its
        // normal at the same position in facesPos and normalsPos.
        for (int f = 0; f < faces.Count; f++)
        {
            var facePos = faces[f];
            var tri = facePos.Indices;

            for (int i = 0; i < tri.Count; i += 3)
            {
                var p0 = xbimVertices[tri[i]];
                var p1 = xbimVertices[tri[i + 1]];
                var p2 = xbimVertices[tri[i + 2]];

                var v0 = new Vector3((float)p0.X, (float)p0.Y, (float)p0.Z);
                var v1 = new Vector3((float)p1.X, (float)p1.Y, (float)p1.Z);
                var v2 = new Vector3((float)p2.X, (float)p2.Y, (float)p2.Z);

                // The normal follows the corner order v0, v1, v2, so reversing two corners flips
                // it.
                var faceNormalPos = Vector3.Normalize(Vector3.Cross(v1 - v0, v2 - v0));

                facesPos.Add((v0, v1, v2));
                normalsPos.Add(faceNormalPos);

                if (useSmoothNormals)
                {
                    // A triangle with two coincident corners adds its normal to the same list
                    // twice.
                    foreach (var v in new[] { v0, v1, v2 })
                    {
                        if (!smoothNormalsPos.TryGetValue(v, out var list))
                        {
                            smoothNormalsPos[v] = list = new List<Vector3>();
                        }
                        list.Add(faceNormalPos);
                    }
                }
            }
        }

        uint index = 0;
        // The second pass walks the triangles in first-pass order, so facesPos[faceIdx] and
        // normalsPos[faceIdx] describe the same triangle.
        for (int faceIdx = 0; faceIdx < facesPos.Count; faceIdx++)
        {
            var (v0, v1, v2) = facesPos[faceIdx];
            var faceNormalPos = normalsPos[faceIdx];

            foreach (var v in new[] { v0, v1, v2 })
            {
                Vector3 finalNormal;

                if (useSmoothNormals)
                {
                    var sum = Vector3.Zero;
                    int count = 0;
                    // The lookup finds a list because the first pass inserted every corner from
                    // the same Vector3 value.
                    foreach (var n in smoothNormalsPos[v])
                    {
                        // With a face normal of (0,0,1), the normal (0,0.5,0.866) has a dot
                        // product of 0.866 and is summed, while (0,1,0) has 0 and is skipped. The
                        // triangle's own normal scores 1, so it normally counts.
                        if (Vector3.Dot(n, faceNormalPos) > normalThreshold)
                        {
                            sum += n;
                            count++;
                        }
                    }
                    // If nothing passed the threshold, the triangle's own normal is used.
                    finalNormal = count > 0 ? Vector3.Normalize(sum) : faceNormalPos;
                }
                else
                {
                    finalNormal = faceNormalPos;
                }

                vertices[index].Position = v;
                vertices[index].Normal = finalNormal;
                vertices[index].Color = vertexColor;
                // Vertices are never shared: index n points at vertex n.
                indices[index] = index;
                index++;
            }
        }
    }

    public static void ConvertFromTessellatedFaceSet(
        IIfcTessellatedFaceSet faceSet,
        IfcStore model,
        out VertexPositionNormalColor[] vertices,
        out uint[] indices,
        bool useSmoothNormals)
    {
        // Polygonal sets are checked first, then triangulated ones. Any other tessellated type
        // gives empty arrays.
        if (faceSet is IIfcPolygonalFaceSet polygonalFaceSet)
        {
            ConvertFromIfcPolygonalFaceSet(polygonalFaceSet, model, out vertices, out indices, useSmoothNormals);
        }
        
        else if (faceSet is IIfcTriangulatedFaceSet triangulatedFaceSet)
        {
            ConvertFromIfcTriangulatedFaceSet(triangulatedFaceSet, model, out vertices, out indices, useSmoothNormals);
        }

        else
        {
            vertices = Array.Empty<VertexPositionNormalColor>();
            indices = Array.Empty<uint>();
        }
    }

    /// <summary>
    /// Two points are equal when they lie within 1e-5 of each other. The hash divides each
    /// coordinate by the tolerance and truncates, so x = 0.000034 becomes 3.
    /// </summary>
    private class Vector3Comparer : IEqualityComparer<Vector3>
    {
        private const float Tolerance = 1e-5f;
        public bool Equals(Vector3 a, Vector3 b)
        {
            return Vector3.DistanceSquared(a, b) < Tolerance * Tolerance;
        }
        public int GetHashCode(Vector3 v)
        {
            int xHash = (int)(v.X / Tolerance);
            int yHash = (int)(v.Y / Tolerance);
            int zHash = (int)(v.Z / Tolerance);
            return HashCode.Combine(xHash, yHash, zHash);
        }
    }

    /// <summary>
    /// Appends one triangle's three indices. In smooth mode it also adds the face normal to each
    /// index's running sum and records baseColor for that index. i0, i1 and i2 are zero-based
    /// positions in allVertices.
    /// </summary>
    private static void CreateVertex(
            List<Vector3> allVertices,
            Dictionary<int, Vector3>? vertexNormals,
            Dictionary<int, List<Evergine.Common.Graphics.Color>>? vertexColors,
            List<uint> indexList,
            Evergine.Common.Graphics.Color baseColor,
            int i0, int i1, int i2,
            bool useSmoothNormals)
    {
        var v0 = allVertices[i0];
        var v1 = allVertices[i1];
        var v2 = allVertices[i2];

        // A degenerate triangle stays a zero vector. Any other normal is made unit length, so each
        // triangle adds equal weight.
        var faceNormal = Vector3.Cross(v1 - v0, v2 - v0);
        if (faceNormal.LengthSquared() > 0)
            faceNormal = Vector3.Normalize(faceNormal);

        if (useSmoothNormals)
        {
            // The dictionaries are dereferenced only here. Callers create them exactly when
            // useSmoothNormals is true, which is when this branch runs.
            foreach (var i in new[] { i0, i1, i2 })
            {
                if (!vertexNormals!.ContainsKey(i))
                    vertexNormals[i] = Vector3.Zero;
                vertexNormals[i] += faceNormal;

                if (!vertexColors!.ContainsKey(i))
                    vertexColors[i] = new List<Evergine.Common.Graphics.Color>();
                vertexColors[i].Add(baseColor);
            }
        }

        // Indices go in a, b, c order in both modes.
        indexList.Add((uint)i0);
        indexList.Add((uint)i1);
        indexList.Add((uint)i2);
    }

    private static void ConvertFromIfcPolygonalFaceSet(IIfcPolygonalFaceSet faceSet, IfcStore model, out VertexPositionNormalColor[] vertices,
                                               out uint[] indices, bool useSmoothNormals)
    {
        // allVertices[k] matches IFC coordinate index k + 1.
        var allVertices = faceSet.Coordinates.CoordList.Select(p =>
                    new Vector3((float)p[0], (float)p[1], (float)p[2])).ToList();

        var faces = faceSet.Faces;
        // Colors are requested for every face, and the lookups below clamp faceIndex to the last
        // color.
        var faceColors = IFCColorHelpers.ExtractFaceColors(faceSet, model, faces.Count);

        var vertexNormals = useSmoothNormals ? new Dictionary<int, Vector3>() : null;
        var vertexColors = useSmoothNormals ? new Dictionary<int, List<Evergine.Common.Graphics.Color>>() : null;
        var indexList = new List<uint>();

        // Crea vertici e triangola le facce
        for (int faceIndex = 0; faceIndex < faces.Count; faceIndex++)
        {
            // IFC coordinate indices start at 1, so subtracting 1 gives allVertices positions.
            var coordIndices = faces[faceIndex].CoordIndex.Select(x => (int)x - 1).ToList();

            // Faces with fewer than three points add no triangles. faceIndex still advances, so
            // color lookup stays per face.
            if (coordIndices.Count < 3)
                continue;

            // Prende colore della faccia o usa default
            var baseColor = faceColors[Math.Min(faceIndex, faceColors.Count - 1)];

            // Fan triangulation
            for (int i = 1; i < coordIndices.Count - 1; i++)
            {
                // Fan from the first corner: the polygon [0,1,2,3,4] gives (0,1,2), (0,2,3) and
                // (0,3,4), which is n − 2 triangles.
                int a = coordIndices[0];
                int b = coordIndices[i];
                int c = coordIndices[i + 1];

                CreateVertex(allVertices, vertexNormals, vertexColors, indexList, baseColor, a, b, c, useSmoothNormals);
            }
        }

        // In smooth mode, indices point into shared positions whose sums and colors are held per
        // index. In flat mode, the returned vertices get their own sequential indices.
        if (useSmoothNormals)
        {
            // Genera vertici con normali e colori smooth basati sulla media dei colori contribuenti
            vertices = IFCColorHelpers.GenerateSmoothColors(allVertices, vertexNormals, vertexColors);
            indices = indexList.ToArray();
        }
        else
        {
            // Genera vertici flat con un vertice per faccia, colori piatti per faccia e indici progressivi
            vertices = IFCColorHelpers.GenerateFlatColors(allVertices, indexList, faceColors, faces, null);
            // One index per returned vertex, 0 to Length − 1.
            indices = GenerateFlatIndices(vertices.Length);
        }
    }

    private static void ConvertFromIfcTriangulatedFaceSet(IIfcTriangulatedFaceSet faceSet, IfcStore model, out VertexPositionNormalColor[] vertices,
                                               out uint[] indices, bool useSmoothNormals)
    {
        var allVertices = faceSet.Coordinates.CoordList.Select(p =>
                    new Vector3((float)p[0], (float)p[1], (float)p[2])).ToList();

        // Each CoordIndex entry is one triangle's list of 1-based coordinate indices.
        var faces = faceSet.CoordIndex;
        var faceColors = IFCColorHelpers.ExtractFaceColors(faceSet, model, faces.Count);


        var vertexNormals = useSmoothNormals ? new Dictionary<int, Vector3>() : null;
        var vertexColors = useSmoothNormals ? new Dictionary<int, List<Evergine.Common.Graphics.Color>>() : null;
        var indexList = new List<uint>();

        for (int faceIndex = 0; faceIndex < faces.Count; faceIndex++)
        {
            var coordIndices = faces[faceIndex].Select(x => (int)x - 1).ToList();

            // Entries without exactly three indices are skipped, but faceIndex still advances.
            if (coordIndices.Count != 3)
                continue;

            var baseColor = faceColors[Math.Min(faceIndex, faceColors.Count - 1)];

            int a = coordIndices[0];
            int b = coordIndices[1];
            int c = coordIndices[2];

            CreateVertex(allVertices, vertexNormals, vertexColors, indexList, baseColor, a, b, c, useSmoothNormals);
            
        }

        if (useSmoothNormals)
        {
            // Genera vertici con normali e colori smooth basati sulla media dei colori contribuenti
            vertices = IFCColorHelpers.GenerateSmoothColors(allVertices, vertexNormals, vertexColors);
            indices = indexList.ToArray();
        }
        else
        {
            // Genera vertici flat con un vertice per faccia, colori piatti per faccia e indici progressivi
            vertices = IFCColorHelpers.GenerateFlatColors(allVertices, indexList, faceColors, null, faces);
            indices = GenerateFlatIndices(vertices.Length);
        }
    }

    /// <summary>
    /// Builds the identity sequence 0, 1, …, vertexCount − 1. A count of zero gives an empty array.
    /// </summary>
    private static uint[] GenerateFlatIndices(int vertexCount)
    {
        var flatIndices = new uint[vertexCount];
        for (uint i = 0; i < vertexCount; i++)
        {
            flatIndices[i] = i;
        }
        return flatIndices;
    }
}
