/*
 * Generates a UV sphere of the given diameter as a cached primitive. Build uses Tessellation
 * latitude bands and twice that many longitude segments. It adds a repeated pole vertex ring at
 * each end and intermediate rings with a duplicated seam vertex, then indexes pole fans and quad
 * bands between them. The mirror flags reverse the direction in which u and v advance, and all
 * four settings feed the hash.
 */
using Evergine.Common.Attributes;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using System;

namespace Evergine.Components.Graphics3D
{
    /// <summary>
    /// Sphere mesh definition.
    /// </summary>
    public class SphereMesh : PrimitiveBaseMesh
    {
        private float diameter;
        private int tessellation;
        private bool uMirror;
        private bool vMirror;

        [RenderPropertyAsFInput(float.Epsilon, float.MaxValue)]
        public float Diameter
        {
            get
            {
                return this.diameter;
            }

            set
            {
                if (value <= 0)
                {
                    throw new System.ArgumentOutOfRangeException(nameof(Diameter));
                }

                this.diameter = value;
                this.NotifyPropertyChange();
            }
        }

        [RenderPropertyAsInput(3, 50, AsSlider = true, DesiredChange = 1, DesiredLargeChange = 2, DefaultValue = 16)]
        public int Tessellation
        {
            get
            {
                return this.tessellation;
            }

            set
            {
                // Values below 3 throw; the slider range of 3 to 50 applies only to the editor,
                // and larger values are accepted here.
                if (value < 3)
                {
                    throw new System.ArgumentOutOfRangeException(nameof(Tessellation));
                }

                this.tessellation = value;
                this.NotifyPropertyChange();
            }
        }

        public bool UMirror
        {
            get
            {
                return this.uMirror;
            }

            set
            {
                this.uMirror = value;
                this.NotifyPropertyChange();
            }
        }

        public bool VMirror
        {
            get
            {
                return this.vMirror;
            }

            set
            {
                this.vMirror = value;
                this.NotifyPropertyChange();
            }
        }

        public SphereMesh()
        {
            this.diameter = 1;
            this.tessellation = 16;
        }

        protected override int GetPrimitiveHashCode()
        {
            unchecked
            {
                int hashCode = -215791290;
                hashCode = (hashCode * -1521134295) + this.diameter.GetHashCode();
                hashCode = (hashCode * -1521134295) + this.tessellation.GetHashCode();
                hashCode = (hashCode * -1521134295) + this.uMirror.GetHashCode();
                hashCode = (hashCode * -1521134295) + this.vMirror.GetHashCode();
                return hashCode;
            }
        }

        protected override void Build(Components.Primitives.PrimitiveModelBuilder builder)
        {
            // Calculate latitude and longitude initial values
            float latitude = this.tessellation;
            // With the default Tessellation of 16 this gives 16 latitude bands, 32 longitude
            // segments, and steps of 1/32 in u and 1/16 in v.
            float longitude = this.tessellation * 2;
            float longitudeStep = 1.0f / longitude;
            float latitudeStep = 1.0f / latitude;
            float radius = this.diameter / 2.0f;

            // Definition UMirror and VMirror
            longitudeStep *= this.uMirror ? 1 : -1;
            // Unmirrored, u and v start at 1 and step downward; mirrored, they start at 0 and step
            // upward, so each still covers 0..1.
            latitudeStep *= this.vMirror ? 1 : -1;

            float u = (!this.uMirror) ? 1 : 0;
            float v = (!this.vMirror) ? 1 : 0;

            // Create vertices
            // Top vertex
            for (int lon = 0; lon < longitude; lon++)
            {
                // The pole at Vector3.Down is repeated once per segment so each fan triangle gets
                // its own u. u is stepped before use, so unmirrored copies take 31/32 down to 0.
                u += longitudeStep;
                builder.AddVertex(Vector3.Down * radius, Vector3.Down, new Vector2(u, v));
            }

            v = (!this.vMirror) ? 1 : 0;

            for (int lat = 0; lat < latitude - 1; lat++)
            {
                // Calculate latitude
                float latAngle = (float)(((lat + 1) * System.Math.PI / latitude) - System.Math.PI / 2.0);
                // Rings run from just above the Down pole to just below the Up pole, for example
                // latAngle from -7π/16 to 7π/16 for 16 bands, giving latitude - 1 rings.
                u = (!this.uMirror) ? 1 : 0;
                v += latitudeStep;

                // Calculate latitude's variation
                float latitudeVariation = (float)Math.Sin(latAngle);
                float latitudeVariationAbs = (float)Math.Cos(latAngle);

                for (int lon = 0; lon <= longitude; lon++)
                {
                    // Generate a point on the sphere
                    float longAngle = (float)(lon * (2.0 * System.Math.PI) / longitude);
                    // The unit direction is both the normal and, scaled by radius, the position.
                    // The loop runs longitude + 1 times, so the last vertex repeats the first
                    // position at 2π but takes the other end of the u range.
                    float planeVariation = (float)Math.Cos(longAngle) * latitudeVariationAbs;
                    float planeVariationZ = (float)Math.Sin(longAngle) * latitudeVariationAbs;

                    Vector3 normal = new Vector3(planeVariation, latitudeVariation, planeVariationZ);
                    Vector2 uv = new Vector2(u, v);

                    u += longitudeStep;
                    builder.AddVertex(normal * radius, normal, uv);
                }
            }

            // Bottom vertex
            v = this.vMirror ? 1 : 0;
            // The Up pole ring takes the v value opposite the Down pole's, which is 0 when
            // unmirrored.
            u = (!this.uMirror) ? 1 : 0;
            for (int lon = 0; lon < longitude; lon++)
            {
                u += longitudeStep;
                builder.AddVertex(Vector3.Up * radius, Vector3.Up, new Vector2(u, v));
            }

            // Create indices
            // Top triangles
            for (int lon = 0; lon < longitude; lon++)
            {
                // Down-pole copy lon joins ring 0, which starts at index longitude, at that ring's
                // vertices lon and lon + 1.
                builder.AddIndex(lon);
                builder.AddIndex(1 + lon + (int)longitude);
                builder.AddIndex(lon + (int)longitude);
            }

            // Middle triangles
            for (int lat = 0; lat < latitude - 2; lat++)
            {
                // Ring r starts at longitude + r·(longitude + 1), and each quad between two
                // adjacent rings becomes two triangles; 16 bands give 14 bands of 32 quads.
                for (int lon = 0; lon < longitude; lon++)
                {
                    int nextLat = lat + 1;
                    int nextLon = lon + 1;
                    int verticesPerFace = (int)longitude + 1;

                    int current = (int)longitude + (lat * verticesPerFace) + lon;
                    int next = (int)longitude + (lat * verticesPerFace) + nextLon;
                    int nextCurrent = (int)longitude + (nextLat * verticesPerFace) + lon;
                    int nextNext = nextCurrent + 1;

                    builder.AddIndex(current);
                    builder.AddIndex(next);
                    builder.AddIndex(nextCurrent);

                    builder.AddIndex(next);
                    builder.AddIndex(nextNext);
                    builder.AddIndex(nextCurrent);
                }
            }

            // Bottom triangles
            for (int lon = 0; lon < longitude; lon++)
            {
                // VerticesCount is read after all vertices are added: the last longitude vertices
                // are the Up-pole copies, and the other two indices pick adjacent vertices of the
                // final ring. Defaults give 32 + 15·33 + 32 = 559 vertices.
                builder.AddIndex(builder.VerticesCount - 1 - lon);
                builder.AddIndex(builder.VerticesCount - (int)longitude - 2 - lon);
                builder.AddIndex(builder.VerticesCount - (int)longitude - 1 - lon);
            }
        }
    }
}
