/*
 * Generates a capsule along the Y axis: a hemispherical cap below, an open cylinder of length
 * Height in the middle, and a hemispherical cap above. The full extent is Height + 2 * Radius, so
 * the defaults 1 and 0.5 give a capsule from y = -1 to y = 1. Setters validate their values and
 * call NotifyPropertyChange, and GetPrimitiveHashCode folds the three fields together. Build
 * writes into the PrimitiveModelBuilder in a fixed order: lower cap rings, cylinder strip, upper
 * cap rings, then the two pole fans. The index arithmetic depends on that order and on the vertex
 * count each section leaves behind.
 */
using System;
using Evergine.Common.Attributes;
using Evergine.Components.Graphics3D;
using Evergine.Mathematics;

namespace Evergine.Components.Primitives
{
    /// <summary>
    /// Create predefined capsule shaped mesh.
    /// </summary>
    public class CapsuleMesh : PrimitiveBaseMesh
    {
        private float height;
        private float radius;
        private int tessellation;

        /// <summary>
        /// Initializes a new instance of the <see cref="CapsuleMesh"/> class.
        /// </summary>
        public CapsuleMesh()
        {
            this.height = 1.0f;
            this.radius = 0.5f;
            this.tessellation = 16;
        }

        /// <summary>
        /// Gets or sets the height of the capsule.
        /// </summary>
        [RenderPropertyAsFInput(1.1920929E-07f, 3.40282347E+38f)]
        public float Height
        {
            get
            {
                return this.height;
            }

            set
            {
                if (value <= 0.0f)
                {
                    throw new ArgumentOutOfRangeException("Height");
                }

                this.height = value;
                this.NotifyPropertyChange();
            }
        }

        /// <summary>
        /// Gets or sets the radius of the capsule.
        /// </summary>
        [RenderPropertyAsFInput(1.1920929E-07f, 3.40282347E+38f)]
        public float Radius
        {
            get
            {
                return this.radius;
            }

            set
            {
                if (value <= 0.0f)
                {
                    throw new ArgumentOutOfRangeException("Radius");
                }

                this.radius = value;
                this.NotifyPropertyChange();
            }
        }

        /// <summary>
        /// Gets or sets the tessellation of the capsule.
        /// </summary>
        [RenderPropertyAsInput(2, 25, AsSlider = true, DesiredChange = 1, DesiredLargeChange = 2, DefaultValue = 16)]
        public int Tessellation
        {
            get
            {
                return this.tessellation;
            }

            set
            {
                // Only parity is checked. Build makes tessellation / 2 rings per cap, and its ring
                // indexing needs that to be a whole number.
                if (value % 2 != 0)
                {
                    throw new ArgumentOutOfRangeException("Tessellation", "Tessellation should be even");
                }

                this.tessellation = value;
                this.NotifyPropertyChange();
            }
        }

        /// <inheritdoc />
        protected override int GetPrimitiveHashCode()
        {
            // Multiplies and adds each field's hash onto a fixed seed inside unchecked, so integer
            // overflow wraps instead of throwing.
            return unchecked((((((-1645730253 * -1521134295) + this.radius.GetHashCode()) * -1521134295) + this.height.GetHashCode()) * -1521134295) + this.tessellation.GetHashCode());
        }

        /// <inheritdoc />
        protected override void Build(PrimitiveModelBuilder builder)
        {
            // Number of rings in each cap; the default 16 gives 8.
            float halfTessellation = this.tessellation * 0.5f;

            // Create North endcap
            builder.AddVertex((Vector3.Down * this.radius) + (0.5f * this.height * Vector3.Down), Vector3.Down, new Vector2(0.5f, 0.5f));

            // The vertex added just above, index 0, is the lowest pole. Ring i (1 to
            // halfTessellation) holds tessellation vertices starting at index 1 + (i - 1) *
            // tessellation. Alpha runs from just under PiOver2 at i = 1 down to 0 at the last
            // ring, which lies at y = -Height / 2 with full radius and so meets the cylinder's
            // lower edge.
            for (int i = 1; i <= halfTessellation; i++)
            {
                float alpha = (1.0f - (i / halfTessellation)) * MathHelper.PiOver2;
                // cl1 is negative, so the ring normals point downward; each position is normal *
                // Radius shifted down by half the height.
                float cl1 = -(float)Math.Sin(alpha);
                float cr = (float)Math.Cos(alpha);

                for (int j = 0; j < this.tessellation; j++)
                {
                    float beta = (j / (float)this.tessellation) * MathHelper.TwoPi;
                    float x = (float)Math.Cos(beta) * cr;
                    float z = (float)Math.Sin(beta) * cr;

                    Vector3 normal = new Vector3(x, cl1, z);
                    Vector3 position = normal * this.radius;
                    position += 0.5f * Vector3.Down * this.height;

                    // UVs are a planar projection of the normal's x and z into 0..1, with u
                    // mirrored.
                    builder.AddVertex(position, normal, new Vector2(1.0f - ((0.5f * x) + 0.5f), (0.5f * z) + 0.5f));

                    // Quads join ring i to ring i + 1, so the last ring emits none, and idxJPlus1
                    // wraps the final column back to column 0. With tessellation 16, i = 1 and j =
                    // 15 give the triangles 16, 1, 32 and 1, 17, 32.
                    if (i < halfTessellation)
                    {
                        int idxIPlus1 = i + 1;
                        int idxJPlus1 = (j + 1) % this.tessellation;
                        int i0 = 1 + ((i - 1) * this.tessellation) + j;
                        int i1 = 1 + ((i - 1) * this.tessellation) + idxJPlus1;
                        int i2 = 1 + ((idxIPlus1 - 1) * this.tessellation) + j;
                        int i3 = 1 + ((i - 1) * this.tessellation) + idxJPlus1;
                        int i4 = 1 + ((idxIPlus1 - 1) * this.tessellation) + idxJPlus1;
                        int i5 = 1 + ((idxIPlus1 - 1) * this.tessellation) + j;

                        builder.AddIndex(i0);
                        builder.AddIndex(i1);
                        builder.AddIndex(i2);
                        builder.AddIndex(i3);
                        builder.AddIndex(i4);
                        builder.AddIndex(i5);
                    }
                }
            }

            // Create cylinder
            var vertexCountBeforeCap = builder.VerticesCount;
            // The lower cap has used 1 + halfTessellation * tessellation vertices (129 with
            // tessellation 16). vertexCountBeforeCap now holds that count as the base for the
            // cylinder strip.
            float halfHeight = this.height * 0.5f;

            // tessellation + 1 columns are written, so the seam column is duplicated, with u = 0
            // at one end and 1 at the other. Each column adds a top vertex and then a bottom
            // vertex, and each quad joins column j to column j + 1.
            for (int j = 0; j <= this.tessellation; j++)
            {
                var u = j / (float)this.tessellation;
                var alpha = u * MathHelper.TwoPi;

                var x = (float)Math.Cos(alpha);
                var z = (float)Math.Sin(alpha);

                Vector3 normal = new Vector3(x, 0.0f, z);

                builder.AddVertex((normal * this.radius) + (Vector3.Up * halfHeight), normal, new Vector2(1.0f - u, 0.0f));
                builder.AddVertex((normal * this.radius) + (Vector3.Down * halfHeight), normal, new Vector2(1.0f - u, 1.0f));
                if (j < this.tessellation)
                {
                    builder.AddIndex(vertexCountBeforeCap + (j * 2));
                    builder.AddIndex(vertexCountBeforeCap + ((j * 2) + 1));
                    builder.AddIndex(vertexCountBeforeCap + (((j * 2) + 2) % ((this.tessellation + 1) * 2)));
                    builder.AddIndex(vertexCountBeforeCap + ((j * 2) + 1));
                    builder.AddIndex(vertexCountBeforeCap + (((j * 2) + 3) % ((this.tessellation + 1) * 2)));
                    builder.AddIndex(vertexCountBeforeCap + (((j * 2) + 2) % ((this.tessellation + 1) * 2)));
                }
            }

            // Re-based to the first vertex of the upper cap: 129 + 2 * 17 = 163 for tessellation
            // 16.
            vertexCountBeforeCap = builder.VerticesCount;

            // Create South endcap
            builder.AddVertex((Vector3.Up * this.radius) + (0.5f * Vector3.Up * this.height), Vector3.Up, new Vector2(0.5f, 0.5f));

            for (int i = 1; i <= halfTessellation; i++)
            {
                float alpha = (1.0f - (i / halfTessellation)) * MathHelper.PiOver2;
                // Mirror of the lower cap: cl1 is positive, so normals point up and the rings sit
                // above the cylinder; u is not mirrored in these UVs.
                float cl1 = (float)Math.Sin(alpha);
                float cr = (float)Math.Cos(alpha);

                for (int j = 0; j < this.tessellation; j++)
                {
                    float beta = (j / (float)this.tessellation) * MathHelper.TwoPi;
                    float x = (float)Math.Cos(beta) * cr;
                    float z = (float)Math.Sin(beta) * cr;

                    Vector3 normal = new Vector3(x, cl1, z);
                    Vector3 position = normal * this.radius;
                    position += 0.5f * Vector3.Up * this.height;

                    builder.AddVertex(position, normal, new Vector2((0.5f * x) + 0.5f, (0.5f * z) + 0.5f));

                    if (i < halfTessellation)
                    {
                        int idxIPlus1 = i + 1;
                        int idxJPlus1 = (j + 1) % this.tessellation;
                        // Same ring layout as the lower cap, but the triangle vertex order is
                        // swapped to keep the winding consistent for the mirrored geometry, and
                        // every index is offset by the upper cap's base.
                        int i0 = 1 + ((i - 1) * this.tessellation) + j;
                        int i1 = 1 + ((idxIPlus1 - 1) * this.tessellation) + j;
                        int i2 = 1 + ((i - 1) * this.tessellation) + idxJPlus1;
                        int i3 = 1 + ((i - 1) * this.tessellation) + idxJPlus1;
                        int i4 = 1 + ((idxIPlus1 - 1) * this.tessellation) + j;
                        int i5 = 1 + ((idxIPlus1 - 1) * this.tessellation) + idxJPlus1;

                        builder.AddIndex(i0 + vertexCountBeforeCap);
                        builder.AddIndex(i1 + vertexCountBeforeCap);
                        builder.AddIndex(i2 + vertexCountBeforeCap);
                        builder.AddIndex(i3 + vertexCountBeforeCap);
                        builder.AddIndex(i4 + vertexCountBeforeCap);
                        builder.AddIndex(i5 + vertexCountBeforeCap);
                    }
                }
            }

            // Add North polar triangle indices
            for (int i = 0; i < this.tessellation; i++)
            {
                // Fans from the lower pole (vertex 0) to its first ring close the hole left by the
                // ring quads, which only start at ring 1.
                builder.AddIndex(0);
                builder.AddIndex(1 + ((i + 1) % this.tessellation));
                builder.AddIndex(i + 1);
            }

            // Add South polar traingle indices
            for (int i = 0; i < this.tessellation; i++)
            {
                // The upper fan uses the upper pole at vertexCountBeforeCap and that cap's first
                // ring, in the reverse order of the lower fan.
                builder.AddIndex(vertexCountBeforeCap);
                builder.AddIndex(vertexCountBeforeCap + (i + 1));
                builder.AddIndex(vertexCountBeforeCap + 1 + ((i + 1) % this.tessellation));
            }
        }
    }
}
