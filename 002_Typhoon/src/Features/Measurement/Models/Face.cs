/*
 * Concrete face and vertex types for the MIConvexHull library. Vertex stores a 3D point as three
 * doubles and can convert it back to an Evergine Vector3.
 */
using Evergine.Mathematics;
using MIConvexHull;

namespace Typhoon.Features.Measurement.Models;

public class Face : ConvexFace<Vertex, Face>
{
}

public class Vertex : IVertex
{
    public Vertex(double x, double y, double z)
    {
        this.Position = [x, y, z];
    }

    public Vertex(Vector3 vector)
    {
        this.Position = [vector.X, vector.Y, vector.Z];
    }

    public double[] Position { get; }

    /// <summary>
    /// Each double is narrowed back to float, so any precision beyond float is lost.
    /// </summary>
    public Vector3 ToVector3() => new((float)this.Position[0], (float)this.Position[1], (float)this.Position[2]);
}
