/*
 * Turns IFC style and colour data from an xBIM store into Evergine colours and coloured vertex
 * arrays. A style label resolves to an opacity slot or a single colour. A tessellated face set
 * gets per-face colours from an indexed colour map; failing that, a uniform colour from styled
 * items in its shape representation; failing that, white. Those colours feed GenerateFlatColors,
 * which emits three unshared vertices per triangle with a face normal. GenerateSmoothColors
 * instead builds one vertex per position from supplied normals and averaged colours. All members
 * are static and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Common.Graphics;
using Evergine.Common.Graphics.VertexFormats;
using Evergine.Mathematics;
using Xbim.Common;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;

namespace Evergine.Runtimes.IFC.Helpers;

public class IFCColorHelpers
{
    /// <summary>
    /// Material slot numbers returned by GetMaterialIndexFromStyle: 1 selects the opaque material
    /// and 0 the transparent one.
    /// </summary>
    public const int OPAQUE_INDEX = 1;
    public const int TRANSPARENT_INDEX = 0;

    /// <summary>
    /// Obtiene el índice de opacidad a partir de la etiqueta de estilo.
    /// </summary>
    /// <param name="styleLabel">La etiqueta del estilo.</param>
    /// <returns>El índice de opacidad.</returns>
    public static int GetMaterialIndexFromStyle(int styleLabel, IfcStore model)
    {
        var entity = model.Instances[styleLabel];

        IIfcSurfaceStyleRendering? rendering = null;

        if (entity is IIfcSurfaceStyle surfaceStyle)
        {
            // Only the first rendering entry of the surface style counts; other style kinds in
            // Styles are ignored.
            rendering = surfaceStyle.Styles.OfType<IIfcSurfaceStyleRendering>().FirstOrDefault();
        }
        else if (entity is IIfcPresentationStyleAssignment presentationStyle)
        {
            // For a presentation-style assignment, the renderings of all nested surface styles are
            // flattened and the first one found wins.
            rendering = presentationStyle.Styles
                .OfType<IIfcSurfaceStyle>()
                .SelectMany(s => s.Styles)
                .OfType<IIfcSurfaceStyleRendering>()
                .FirstOrDefault();
        }

        if (rendering == null)
        {
            // Styles without rendering data are drawn opaque.
            return OPAQUE_INDEX;
        }

        // A missing Transparency counts as 0. Only values strictly above 0.5 pick the transparent
        // slot, so 0.5 itself stays opaque.
        return (rendering.Transparency ?? 0.0) > 0.5 ? TRANSPARENT_INDEX : OPAQUE_INDEX;
    }

    /// <summary>
    /// Obtiene el color de una etiqueta de estilo.
    /// </summary>
    /// <param name="styleLabel">La etiqueta del estilo.</param>
    /// <returns>El color de la etiqueta de estilo.</returns>
    public static Color GetColorByStyleLabel(int styleLabel, IfcStore model)
    {
        var entity = model.Instances[styleLabel];

        IIfcSurfaceStyle? surfaceStyle = entity as IIfcSurfaceStyle;
        if (surfaceStyle == null)
        {
            // Unlike GetMaterialIndexFromStyle, only the first surface style of the assignment is
            // examined; later ones are never searched for a rendering.
            if (entity is IIfcPresentationStyleAssignment presentationStyle)
                surfaceStyle = presentationStyle.Styles.OfType<IIfcSurfaceStyle>().FirstOrDefault();
        }

        if (surfaceStyle == null)
        {
            return Color.White;
        }

        var rendering = surfaceStyle.Styles.OfType<IIfcSurfaceStyleRendering>().FirstOrDefault();
        if (rendering == null || rendering.SurfaceColour == null)
        {
            return Color.White;
        }

        var alphaFloat = rendering.Transparency ?? 0.0;
        // Transparency is inverted into alpha and truncated: 0.25 gives (1 - 0.25) * 255 = 191.25,
        // stored as 191, and a missing value gives 255.
        var alpha = (byte)((1 - alphaFloat) * 255);
        // IFC colour components are normalised ratios from 0 to 1, so 0.5 becomes 127 after
        // truncation.
        var red = (byte)(rendering.SurfaceColour.Red * 255);
        var green = (byte)(rendering.SurfaceColour.Green * 255);
        var blue = (byte)(rendering.SurfaceColour.Blue * 255);

        return new Color(red, green, blue, alpha);
    }

    /// <summary>
    /// Genera los índices de color para las caras de un conjunto de caras triangulado.
    /// </summary>
    /// <param name="faceSet">El conjunto de caras triangulado.</param>
    /// <param name="model">El modelo IFC.</param>
    /// <param name="count">El número de coordenadas.</param>
    /// <returns>Lista de colores de las caras.</returns>
    public static List<Color> ExtractFaceColors(IIfcTessellatedFaceSet faceSet, IfcStore model, int count)
    {

        // 1. Colores explícitos (IIfcIndexedColourMap)
        var colourMap = faceSet.HasColours.FirstOrDefault()
                         ?? model.Instances.OfType<IIfcIndexedColourMap>()
                                           .FirstOrDefault(m => m.MappedTo == faceSet);

        List<Color> faceColours = [];

        if (colourMap is not null)
        {
            // Only an RGB list is read; a colour map with any other Colours type falls through to
            // the uniform-colour search.
            var ifcColour = colourMap.Colours as IIfcColourRgbList;
            if (ifcColour is not null)
            {
                // Each ColourIndex entry belongs to one face of the set and picks a row of
                // ColourList. In this branch the result length follows ColourIndex, not count.
                var indices = colourMap.ColourIndex;
                for (int i = 0; i < indices.Count; i++)
                {
                    // The entries are 1-based, so an entry of 3 selects ColourList[2].
                    int idx = (int)(long)indices[i] - 1;
                    var vals = ifcColour.ColourList[idx];
                    double r = (double)vals[0];
                    double g = (double)vals[1];
                    double b = (double)vals[2];

                    // Convertir a bytes (rango 0–255)
                    byte rb = (byte)(r * 255);
                    byte gb = (byte)(g * 255);
                    byte bb = (byte)(b * 255);

                    // Alpha opaco
                    faceColours.Add(new Color(rb, gb, bb, (byte)255));
                }

                // Opacity data on the map is not read, so every colour from this branch is fully
                // opaque.
                return faceColours;
            }
        }

        // 2. Color uniforme desde IIfcStyledItem
        var uniform = GetUniformColourFromSurfaceStyle(faceSet, model);
        if (uniform.HasValue)
        {
            // The caller's count alone fixes the list length here, one identical entry per
            // element.
            faceColours.AddRange(Enumerable.Repeat(uniform.Value, count));
            return faceColours;
        }

        // 3. Fallback: color blanco
        faceColours.AddRange(Enumerable.Repeat(Color.White, count));
        return faceColours;
    }

    /// <summary>
    /// Intenta extraer un color uniforme desde IIfcStyledItem → IIfcSurfaceStyle → IIfcSurfaceStyleRendering.
    /// </summary>
    private static Color? GetUniformColourFromSurfaceStyle(IIfcTessellatedFaceSet faceSet, IfcStore model)
    {
        // Every shape representation in the model is scanned, and the first one whose Items
        // contains this face set is used.
        var shapeRep = model.Instances.OfType<IIfcShapeRepresentation>()
            .FirstOrDefault(r => r.Items.Contains(faceSet));

        if (shapeRep == null)
            return null;

        var todosLosRepItems = shapeRep.Items.OfType<IIfcRepresentationItem>().ToList();

        // Collects the styled items attached to any item of that representation, the face set
        // itself included.
        var styledItems = model.Instances.OfType<IIfcStyledItem>()
            .Where(si => todosLosRepItems.Contains(si.Item))
            .ToList();

        // Ordenamos buscando primero estilos asignados directamente
        var direct = styledItems.Where(si => si.Item == faceSet);

        foreach (var si in direct)
        {
            foreach (var surfaceStyle in si.Styles.OfType<IIfcSurfaceStyle>())
            {
                var rendering = surfaceStyle.Styles.OfType<IIfcSurfaceStyleRendering>().FirstOrDefault();
                // Only RGB surface colours are accepted; a rendering with another colour kind is
                // skipped and the search goes on.
                if (rendering?.SurfaceColour is IIfcColourRgb cRgb)
                    return ColorFromIfcColourRgb(cRgb);
            }

            // Styles wrapped in a presentation-style assignment are searched after the surface
            // styles placed directly on the styled item.
            foreach (var assignment in si.Styles.OfType<IIfcPresentationStyleAssignment>())
            {
                foreach (var surfaceStyle in assignment.Styles.OfType<IIfcSurfaceStyle>())
                {
                    var rendering = surfaceStyle.Styles.OfType<IIfcSurfaceStyleRendering>().FirstOrDefault();
                    if (rendering?.SurfaceColour is IIfcColourRgb cRgb)
                        return ColorFromIfcColourRgb(cRgb);
                }
            }
        }

        // Luego los heredados (cascading)
        var inherited = styledItems.Except(direct);
        // Sibling items' styles are used only when no direct style yields an RGB colour. The first
        // match in model instance order wins.
        foreach (var si in inherited)
        {
            foreach (var surfaceStyle in si.Styles.OfType<IIfcSurfaceStyle>())
            {
                var rendering = surfaceStyle.Styles.OfType<IIfcSurfaceStyleRendering>().FirstOrDefault();
                if (rendering?.SurfaceColour is IIfcColourRgb cRgb)
                    return ColorFromIfcColourRgb(cRgb);
            }

            foreach (var assignment in si.Styles.OfType<IIfcPresentationStyleAssignment>())
            {
                foreach (var surfaceStyle in assignment.Styles.OfType<IIfcSurfaceStyle>())
                {
                    var rendering = surfaceStyle.Styles.OfType<IIfcSurfaceStyleRendering>().FirstOrDefault();
                    if (rendering?.SurfaceColour is IIfcColourRgb cRgb)
                        return ColorFromIfcColourRgb(cRgb);
                }
            }
        }

        // A null result makes ExtractFaceColors fill the list with white.
        return null;
    }

    /// <summary>
    /// Alpha is always 255. Components are truncated, so a component of 0.999 becomes 254.
    /// </summary>
    private static Color ColorFromIfcColourRgb(IIfcColourRgb rgb)
    {
        // Suponemos que Red, Green y Blue son double en el rango 0–1
        byte r = (byte)(rgb.Red * 255);
        byte g = (byte)(rgb.Green * 255);
        byte b = (byte)(rgb.Blue * 255);
        return new Color(r, g, b, (byte)255);
    }

    /// <summary>
    /// Genera un array de vértices con color plano (FlatShading).
    /// </summary>
    public static VertexPositionNormalColor[] GenerateFlatColors(List<Vector3> allVertices, List<uint> indexList, List<Color> faceColors, IList<IIfcIndexedPolygonalFace> ?faces = null, IItemSet<IItemSet<IfcPositiveInteger>> ?coordIndexList = null)
    {
        var vertexList = new List<VertexPositionNormalColor>();
        int globalFaceIndex = 0;
        int polygonIndex = 0;
        int trianglesInPolygon = 0;

        // indexList is read as consecutive triples, each one triangle indexing into allVertices.
        for (int t = 0; t < indexList.Count; t += 3)
        {
            var aIdx = (int)indexList[t];
            var bIdx = (int)indexList[t + 1];
            var cIdx = (int)indexList[t + 2];

            var v0 = allVertices[aIdx];
            var v1 = allVertices[bIdx];
            var v2 = allVertices[cIdx];

            // The normal follows the triangle's winding: for counter-clockwise corners it points
            // toward the viewer.
            var normal = Vector3.Normalize(Vector3.Cross(v1 - v0, v2 - v0));
            // Colours are taken one per triangle in index-buffer order, or one per polygonal face
            // when faces are given (a face of n corners spans n - 2 triangles, and one of fewer
            // than 3 corners none); once triangles outnumber colours, every later triangle reuses
            // the last colour.
            var colorIndex = globalFaceIndex;
            if (faces != null && faces.Count > 0)
            {
                // Example: faces with 4 and 3 corners. Triangle 0 leaves trianglesInPolygon at 1,
                // below 2, so it takes colour 0. Triangle 1 reaches 2, takes colour 0 and advances
                // to face 1. Triangle 2 takes colour 1, reaches 1 and advances to 2.
                while (polygonIndex < faces.Count && faces[polygonIndex].CoordIndex.Count < 3)
                {
                    polygonIndex++;
                }

                colorIndex = polygonIndex;
                if (polygonIndex < faces.Count && ++trianglesInPolygon >= faces[polygonIndex].CoordIndex.Count - 2)
                {
                    polygonIndex++;
                    trianglesInPolygon = 0;
                }
            }
            // faceColors must hold at least one colour, since the clamp only caps the index from
            // above.
            var finalColor = faceColors[Math.Min(colorIndex, faceColors.Count - 1)];

            // Vertices are never shared, so the output holds exactly indexList.Count vertices and
            // each triangle keeps its own flat colour and normal.
            vertexList.Add(new VertexPositionNormalColor(v0, normal, finalColor));
            vertexList.Add(new VertexPositionNormalColor(v1, normal, finalColor));
            vertexList.Add(new VertexPositionNormalColor(v2, normal, finalColor));

            globalFaceIndex++;
        }

        return vertexList.ToArray();
    }

    /// <summary>
    /// Genera un array de vértices con color suavizado (SmoothShading).
    /// </summary>
    public static VertexPositionNormalColor[] GenerateSmoothColors(
    List<Vector3> allVertices,
    Dictionary<int, Vector3> vertexNormals,
    Dictionary<int, List<Color>> vertexColors)
    {
        // One output vertex per input position at the same index, so an index buffer built against
        // allVertices still applies.
        var vertexData = new VertexPositionNormalColor[allVertices.Count];

        for (int i = 0; i < allVertices.Count; i++)
        {
            var position = allVertices[i];
            // The stored normal is normalised here; a vertex with no entry falls back to UnitZ.
            var normal = vertexNormals.ContainsKey(i)
                ? Vector3.Normalize(vertexNormals[i])
                : Vector3.UnitZ;

            var color = Color.White;
            // A vertex with no colour list, or an empty one, stays white.
            if (vertexColors.TryGetValue(i, out var cols) && cols.Count > 0)
            {
                // Promediar colores (RGB)
                float r = 0, g = 0, b = 0;
                // Example: (255, 0, 0) and (0, 0, 255) average to (127.5, 0, 127.5), truncated to
                // (127, 0, 127). Source alpha is dropped and the result is always opaque.
                foreach (var c in cols)
                {
                    r += c.R;
                    g += c.G;
                    b += c.B;
                }

                r /= cols.Count;
                g /= cols.Count;
                b /= cols.Count;

                color = new Color((byte)r, (byte)g, (byte)b, (byte)255);
            }

            vertexData[i] = new VertexPositionNormalColor(position, normal, color);
        }

        return vertexData;
    }
}
