/*
 * Computes the volume enclosed by measurement points as their convex hull and shows it on a 3D
 * text label placed among the points. GetConvexHull builds the hull, stores TotalVolume and
 * returns an indexed mesh for drawing it. UpdateVolume only places, scales and rewrites the label
 * from the stored TotalVolume, so it shows the last hull that was built. CreateTextMesh must run
 * first: UpdateVolume returns early without a text transform, and ChangeUnit rewrites the text
 * only when the mesh exists.
 */
using Evergine.Components.Fonts;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Prefabs;
using Evergine.Mathematics;
using MIConvexHull;
using System.Globalization;
using Typhoon.Features.Measurement.Models;
using Vector3 = Evergine.Mathematics.Vector3;

namespace Typhoon.Features.Measurement;

public class MeasureVolume
{
    public float TextSize = 0.1f;

    private Units currentUnit;
    private Transform3D textTransform;
    private Transform3D backgroundTransform;
    private Text3DMesh textMesh;

    /// <summary>
    /// Zero until a hull is built, and kept as is when a later call builds no hull.
    /// </summary>
    public float TotalVolume { get; private set; }

    public void Reset()
    {
    }

    /// <summary>
    /// The label is rewritten at once with the stored volume, so the unit change shows without a
    /// new hull.
    /// </summary>
    public void ChangeUnit()
    {
        var units = Enum.GetValues(typeof(Units));
        var nextIndex = ((int)this.currentUnit + 1) % units.Length;
        this.currentUnit = (Units)units.GetValue(nextIndex);

        if (this.textMesh != null)
        {
            this.UpdateTextContent(this.TotalVolume);
        }
    }

    public void UpdateVolume(List<MeasurePoint> measurePoints, bool isOrtho, Matrix4x4 cameraProjection, Vector3 cameraPosition)
    {
        if (this.textTransform == null)
        {
            return;
        }

        // Update text point
        var position = Vector3.Zero;
        // The label position averages the first n list entries, n being the number of placed
        // points.
        var numPointsComputed = measurePoints.Where(p => p.IsPlaced).Count();
        for (int i = 0; i < numPointsComputed; i++)
        {
            position += measurePoints[i].Position;
        }
        position /= numPointsComputed;
        this.textTransform.Position = position;

        // Scaled from the label position's distance, as in MeasureLine: perspective distance / 5,
        // or 0.5 / M22 for orthographic.
        this.textTransform.Scale = Vector3.One * this.TextSize * this.GetScaleByPos(isOrtho, cameraProjection, cameraPosition, position);

        this.UpdateTextContent(this.TotalVolume);
    }

    /// <summary>
    /// Example: 1 cubic meter gives "61023.74 in3" for Inches and "35.31 ft3" for Feets; any other
    /// value uses cubic meters.
    /// </summary>
    public string GetConvertedVolumeText(float volumeInCubicMeters)
    {
        var culture = CultureInfo.InvariantCulture;

        float value;
        string unitText;

        switch (this.currentUnit)
        {
            case Units.Inches:
                value = volumeInCubicMeters * 61023.744f;
                unitText = "in3";
                break;

            case Units.Feets:
                value = volumeInCubicMeters * 35.3147f;
                unitText = "ft3";
                break;

            case Units.Meters:
            default:
                value = volumeInCubicMeters;
                unitText = "m3";
                break;
        }

        return value.ToString("F2", culture) + " " + unitText;
    }

    /// <summary>
    /// With three points or fewer, or when the library returns no hull, both outputs are empty
    /// arrays and TotalVolume is not touched.
    /// </summary>
    public void GetConvexHull(List<MeasurePoint> points, out Vector3[] vectors, out ushort[] indices)
    {
        var vectorsFinal = new List<Vector3>();
        var indicesFinal = new List<ushort>();

        if (points.Count > 3)
        {
            // Hull vertices are wrapped in Vertex and faces in Face; 1e-10 is the tolerance passed
            // to the library.
            var convexResult = ConvexHull.Create<Vertex, Face>(points.Select(p => new Vertex(p.Position)).ToList(), 1e-10);
            var hull = convexResult.Result;
            if (hull != null)
            {
                // Compute centroid (inside the hull)
                Vector3 centroid = Vector3.Zero;
                int count = 0;
                foreach (var v in hull.Points)
                {
                    centroid += v.ToVector3();
                    count++;
                }
                centroid /= count;

                // Compute volume
                this.TotalVolume = this.ComputeConvexHullVolume(convexResult.Result, centroid);

                // Compute mesh
                var vectorUniqueRefs = new Dictionary<Vector3, ushort>();
                foreach (var face in convexResult.Result.Faces)
                {
                    foreach (var v in face.Vertices)
                    {
                        Vector3 pos = v.ToVector3();
                        ushort index;
                        if (!vectorUniqueRefs.TryGetValue(pos, out index))
                        {
                            index = (ushort)vectorsFinal.Count;
                            vectorsFinal.Add(pos);
                            vectorUniqueRefs[pos] = index;
                        }

                        indicesFinal.Add(index);
                    }
                }
            }
        }

        vectors = vectorsFinal.ToArray();
        indices = indicesFinal.ToArray();
    }

    /// <summary>
    /// Caches the label text and background found by the tags measureTextContent and
    /// measureTextBackground, then parents the entity under parent.
    /// </summary>
    public void CreateTextMesh(Prefab textPrefab, Entity parent)
    {
        var textEntity = textPrefab.Instantiate();
        this.textTransform = textEntity.FindComponent<Transform3D>();
        this.textMesh = textEntity.FindComponentInChildren<Text3DMesh>(tag: "measureTextContent");
        this.backgroundTransform = textEntity.FindComponentInChildren<Transform3D>(tag: "measureTextBackground");

        parent.AddChild(textEntity);
    }

    /// <summary>
    /// Text comes from TotalVolume; the background is sized to 1.5 times the text extents in X and
    /// Y with depth 1.
    /// </summary>
    private void UpdateTextContent(float totalVolume)
    {
        this.textMesh.Text = this.GetConvertedVolumeText(this.TotalVolume);
        var textSize = this.textMesh.TextSize;
        this.backgroundTransform.LocalScale = (Vector3.UnitX * Math.Abs(textSize.X) * 1.5f) + (Vector3.UnitY * Math.Abs(textSize.Y) * 1.5f) + Vector3.UnitZ;
    }

    private float GetScaleByPos(bool isOrtho, Matrix4x4 cameraProjection, Vector3 cameraPosition, Vector3 position)
    {
        float scaleInWorld = 1;
        if (isOrtho)
        {
            scaleInWorld = 0.5f / cameraProjection.M22;
        }
        else
        {
            var distance = Vector3.Distance(cameraPosition, position);
            var distanceMeasureInWorld = 5;
            scaleInWorld = distance / distanceMeasureInWorld;
        }

        return scaleInWorld;
    }

    /// <summary>
    /// Sums the signed volumes of tetrahedra that join the centroid to each face's first three
    /// vertices. The absolute value makes the result independent of which way the faces wind.
    /// </summary>
    private float ComputeConvexHullVolume(ConvexHull<Vertex, Face> hull, Vector3 centroid)
    {
        float volume = 0f;
        foreach (var face in hull.Faces)
        {
            var v0 = face.Vertices[0].Position;
            var v1 = face.Vertices[1].Position;
            var v2 = face.Vertices[2].Position;

            volume += this.SignedTetrahedronVolume(centroid, v0, v1, v2);
        }

        return Math.Abs(volume);
    }

    /// <summary>
    /// One sixth of the scalar triple product of the edges from o, computed in double and converted
    /// at the end. With o at the origin and a, b, c the unit axes, the result is 1/6 ≈ 0.1667.
    /// </summary>
    private float SignedTetrahedronVolume(Vector3 o, double[] a, double[] b, double[] c)
    {
        // Vector from origin to vertices
        double ax = a[0] - o.X;
        double ay = a[1] - o.Y;
        double az = a[2] - o.Z;

        double bx = b[0] - o.X;
        double by = b[1] - o.Y;
        double bz = b[2] - o.Z;

        double cx = c[0] - o.X;
        double cy = c[1] - o.Y;
        double cz = c[2] - o.Z;

        // Scalar triple product
        double determinant =
              ax * (by * cz - bz * cy)
            - ay * (bx * cz - bz * cx)
            + az * (bx * cy - by * cx);

        return 0.16666667f * (float)determinant;
    }
}
