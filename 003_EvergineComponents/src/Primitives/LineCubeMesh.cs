/*
 * Builds a wireframe box as 12 separate edges, each stored as an isolated pair of points for a
 * LineList. Origin acts as a pivot given as a fraction of Size, so the box can be centred or
 * anchored at a corner. All points share the current thickness and colour. Any property change
 * made while attached regenerates the whole point list and passes it to the base class.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System.Collections.Generic;

namespace Evergine.Components.Primitives
{
    /// <summary>
    /// A Component to create a cube mesh
    /// </summary>
    public class LineCubeMesh : LineMeshBase
    {
        #region Fields
        /// <summary>
        /// This is the pivot of the box as a fraction of Size per axis; the default of (0.5, 0.5,
        /// 0.5) centres the box on the local origin.
        /// </summary>
        private Vector3 origin;
        private Vector3 size;
        private float thickness;
        private Color color;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the origin.
        /// </summary>
        public Vector3 Origin
        {
            get => this.origin;
            set
            {
                if (this.origin != value)
                {
                    // Every setter in this class rebuilds all 24 points from scratch, even when
                    // only the colour or thickness changed.
                    this.origin = value;

                    // Refresh the mesh
                    if (this.IsAttached)
                    {
                        this.RefreshMeshes();
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        [RenderProperty(Tooltip = "Cube Size")]
        public Vector3 Size
        {
            get => this.size;
            set
            {
                if (this.size != value)
                {
                    this.size = value;

                    // Refresh the mesh
                    if (this.IsAttached)
                    {
                        this.RefreshMeshes();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        [RenderProperty(Tooltip = "Color for the line, or tint color for the texture")]
        public Color Color
        {
            get => this.color;
            set
            {
                if (this.color != value)
                {
                    this.color = value;

                    // Refresh the mesh
                    if (this.IsAttached)
                    {
                        this.RefreshMeshes();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the thickness.
        /// </summary>
        [RenderPropertyAsFInput(
            MinLimit = 0, Tooltip = "Thickness of the rectangle's line")]
        public float Thickness
        {
            get => this.thickness;
            set
            {
                if (this.thickness != value)
                {
                    this.thickness = value;

                    // Refresh the mesh
                    if (this.IsAttached)
                    {
                        this.RefreshMeshes();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Origin is written to its field, while the other values go through their setters, which
        /// only rebuild if already attached. LineList is needed because each edge is added as an
        /// isolated pair of points.
        /// </summary>
        public LineCubeMesh()
        {
            this.Color = Color.White;
            this.origin = Vector3.One * 0.5f;
            this.Size = Vector3.One;
            this.Thickness = 0.1f;
            this.lineType = LineType.LineList;
            this.IsCameraAligned = true;
        }

        /// <summary>
        /// Refreshes the meshes of this instance.
        /// </summary>
        protected override void RefreshMeshes()
        {
            // Twelve edges of two points each make 24 entries.
            this.linePoints = new List<LinePointInfo>(6 * 4);

            // The unit box spans x 0..1, y -1..0 and z 0..1, so the pivot's Y is negated. With
            // Origin (0.5, 0.5, 0.5), o is (0.5, -0.5, 0.5); corner (0, 0, 0) becomes (-0.5, 0.5,
            // -0.5) and corner (1, -1, 1) becomes (0.5, -0.5, 0.5) before scaling by size.
            Vector3 o = this.origin * new Vector3(1, -1, 1); // Normalized Origin change buttom to left in 3D space

            // Back Face
            this.linePoints.AddRange(this.CreateLine((new Vector3(0, 0, 0) - o) * size, (new Vector3(1, 0, 0) - o) * size));
            // Each edge is its own pair, so shared corners appear twice in the list; the back face
            // is the four edges at z = 0.
            this.linePoints.AddRange(this.CreateLine((new Vector3(1, 0, 0) - o) * size, (new Vector3(1, -1, 0) - o) * size));
            this.linePoints.AddRange(this.CreateLine((new Vector3(1, -1, 0) - o) * size, (new Vector3(0, -1, 0) - o) * size));
            this.linePoints.AddRange(this.CreateLine((new Vector3(0, -1, 0) - o) * size, (new Vector3(0, 0, 0) - o) * size));

            // Front Face
            this.linePoints.AddRange(this.CreateLine((new Vector3(0, 0, 1) - o) * size, (new Vector3(1, 0, 1) - o) * size));
            // The front face repeats the same square at z = 1.
            this.linePoints.AddRange(this.CreateLine((new Vector3(1, 0, 1) - o) * size, (new Vector3(1, -1, 1) - o) * size));
            this.linePoints.AddRange(this.CreateLine((new Vector3(1, -1, 1) - o) * size, (new Vector3(0, -1, 1) - o) * size));
            this.linePoints.AddRange(this.CreateLine((new Vector3(0, -1, 1) - o) * size, (new Vector3(0, 0, 1) - o) * size));

            // Vertical joins
            this.linePoints.AddRange(this.CreateLine((new Vector3(0, 0, 0) - o) * size, (new Vector3(0, 0, 1) - o) * size));
            // These lines join each back corner to the front corner with the same x and y,
            // completing the 12 edges.
            this.linePoints.AddRange(this.CreateLine((new Vector3(1, 0, 0) - o) * size, (new Vector3(1, 0, 1) - o) * size));
            this.linePoints.AddRange(this.CreateLine((new Vector3(1, -1, 0) - o) * size, (new Vector3(1, -1, 1) - o) * size));
            this.linePoints.AddRange(this.CreateLine((new Vector3(0, -1, 0) - o) * size, (new Vector3(0, -1, 1) - o) * size));

            // The base class turns the 24 points into the mesh.
            base.RefreshMeshes();
        }

        /// <summary>
        /// Creates a line.
        /// </summary>
        /// <param name="from">From position.</param>
        /// <param name="to">To position.</param>
        /// <returns>Line points info list.</returns>
        private List<LinePointInfo> CreateLine(Vector3 from, Vector3 to) =>
            new List<LinePointInfo>(2)
            {
                                this.GetLinePoint(from),
                                this.GetLinePoint(to),
            };

        /// <summary>
        /// Gets the line point information from a position.
        /// </summary>
        /// <param name="position">Position.</param>
        /// <returns>Line point information.</returns>
        private LinePointInfo GetLinePoint(Vector3 position) =>
            new LinePointInfo()
            {
                Position = position,
                Thickness = this.thickness,
                Color = this.color,
            };
    }
}
