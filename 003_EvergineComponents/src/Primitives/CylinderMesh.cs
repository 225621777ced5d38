/*
 * Generates a closed cylinder along the Y axis, centered at the origin, with radius Diameter / 2.
 * Build writes the side as tessellation + 1 columns of top and bottom vertices with outward
 * normals. CreateCap then adds an upward cap at +Height / 2 and a downward cap at -Height / 2,
 * each with its own flat-normal ring. Setters reject non-positive sizes and tessellations below 3
 * and call NotifyPropertyChange, and GetPrimitiveHashCode folds height, diameter and tessellation
 * together.
 */
using System;
using Evergine.Common.Attributes;
using Evergine.Components.Graphics3D;
using Evergine.Mathematics;

namespace Evergine.Components.Primitives
{
    /// <summary>
    /// Create predefined cylinder shaped mesh.
    /// </summary>
    public class CylinderMesh : PrimitiveBaseMesh
    {
        private float height;
        private float diameter;
        private int tessellation;

        /// <summary>
        /// Initializes a new instance of the <see cref="CylinderMesh"/> class.
        /// </summary>
        public CylinderMesh()
        {
            this.height = 1.0f;
            this.diameter = 1.0f;
            this.tessellation = 16;
        }

        /// <summary>
        /// Gets or sets the height of the cylinder.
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
        /// Gets or sets the diameter of the cylinder.
        /// </summary>
        [RenderPropertyAsFInput(1.1920929E-07f, 3.40282347E+38f)]
        public float Diameter
        {
            get
            {
                return this.diameter;
            }

            set
            {
                if (value <= 0.0f)
                {
                    throw new ArgumentOutOfRangeException("Diameter");
                }

                this.diameter = value;
                this.NotifyPropertyChange();
            }
        }

        /// <summary>
        /// Gets or sets the tessellation of the cylinder.
        /// </summary>
        [RenderPropertyAsInput(3, 50, AsSlider = true, DesiredChange = 1, DesiredLargeChange = 2, DefaultValue = 16)]
        public int Tessellation
        {
            get
            {
                return this.tessellation;
            }

            set
            {
                // At least 3 segments are needed so that each cap gets tessellation - 2 >= 1
                // triangles.
                if (value < 3)
                {
                    throw new ArgumentOutOfRangeException("Tessellation");
                }

                this.tessellation = value;
                this.NotifyPropertyChange();
            }
        }

        /// <inheritdoc />
        protected override int GetPrimitiveHashCode()
        {
            return unchecked((((((-342974664 * -1521134295) + this.height.GetHashCode()) * -1521134295) + this.diameter.GetHashCode()) * -1521134295) + this.tessellation.GetHashCode());
        }

        /// <inheritdoc />
        protected override void Build(PrimitiveModelBuilder builder)
        {
            float halfHeight = this.height * 0.5f;
            float radius = this.diameter * 0.5f;

            // Create side surface
            for (int j = 0; j <= this.tessellation; j++)
            {
                // u goes from 0 to 1 across the columns. The last column repeats the first
                // position, so the seam gets separate UVs, with 1 - u ending at 0.
                var u = j / (float)this.tessellation;
                var alpha = u * MathHelper.TwoPi;

                float dx = (float)Math.Cos(alpha);
                float dz = (float)Math.Sin(alpha);

                Vector3 normal = new Vector3(dx, 0.0f, dz);
                builder.AddVertex((normal * radius) + (Vector3.Up * halfHeight), normal, new Vector2(1.0f - u, 0.0f));
                builder.AddVertex((normal * radius) + (Vector3.Down * halfHeight), normal, new Vector2(1.0f - u, 1.0f));
                // Indices are absolute from 0, so the side must be the first geometry added; each
                // quad joins column j to column j + 1.
                if (j < this.tessellation)
                {
                    builder.AddIndex(j * 2);
                    builder.AddIndex((j * 2) + 1);
                    builder.AddIndex(((j * 2) + 2) % ((this.tessellation + 1) * 2));
                    builder.AddIndex((j * 2) + 1);
                    builder.AddIndex(((j * 2) + 3) % ((this.tessellation + 1) * 2));
                    builder.AddIndex(((j * 2) + 2) % ((this.tessellation + 1) * 2));
                }
            }

            // Each cap starts at the builder's current vertex count. With tessellation 16 the side
            // uses vertices 0 to 33, the top cap 34 to 49 and the bottom cap 50 to 65.
            this.CreateCap(this.tessellation, halfHeight, radius, Vector3.Up, builder);
            this.CreateCap(this.tessellation, halfHeight, radius, Vector3.Down, builder);
        }

        /// <summary>
        /// The index loop runs before the vertex loop and reads builder.VerticesCount as the cap's
        /// first vertex. It forms a fan of tessellation - 2 triangles from vertex 0 of the ring.
        /// The ring repeats the side's edge positions with its own vertices, so it carries the flat
        /// normal.
        /// </summary>
        private void CreateCap(int tessellation, float height, float radius, Vector3 normal, PrimitiveModelBuilder builder)
        {
            for (int i = 0; i < tessellation - 2; ++i)
            {
                // Winding flips with the sign of normal.Y, so the two caps get opposite triangle
                // order.
                if (normal.Y > 0)
                {
                    builder.AddIndex(builder.VerticesCount);
                    builder.AddIndex(builder.VerticesCount + ((i + 1) % tessellation));
                    builder.AddIndex(builder.VerticesCount + ((i + 2) % tessellation));
                }
                else
                {
                    builder.AddIndex(builder.VerticesCount);
                    builder.AddIndex(builder.VerticesCount + ((i + 2) % tessellation));
                    builder.AddIndex(builder.VerticesCount + ((i + 1) % tessellation));
                }
            }

            for (int i = 0; i < tessellation; ++i)
            {
                var t = (i * MathHelper.TwoPi) / tessellation;

                var dx = (float)Math.Cos(t);
                var dz = (float)Math.Sin(t);

                // height is the half height passed by Build, so the ring sits on the cylinder's
                // top or bottom edge.
                Vector3 position = (new Vector3(dx, 0, dz) * radius) + (normal * height);

                var v = (dx * 0.5f) + 0.5f;
                // The downward cap mirrors the first UV coordinate.
                if (normal.Y < 0.0f)
                {
                    v = 1f - v;
                }

                builder.AddVertex(position, normal, new Vector2(v, (dz * 0.5f) + 0.5f));
            }
        }
    }
}
