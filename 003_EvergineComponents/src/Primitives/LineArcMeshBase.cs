/*
 * Holds the shared arc settings and, on refresh, samples points along an elliptical arc in the z =
 * 0 plane into linePoints, then hands them to the base class to build the mesh. Every property
 * setter rebuilds only when its value changed and the component is attached.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;

namespace Evergine.Components.Primitives
{
    /// <summary>
    /// Base class for creating an arc mesh
    /// </summary>
    public abstract class LineArcMeshBase : LineMeshBase
    {
        #region Fields

        /// <summary>
        /// The radius
        /// </summary>
        protected Vector2 radius;

        /// <summary>
        /// The thickness
        /// </summary>
        protected float thickness;

        /// <summary>
        /// The color
        /// </summary>
        protected Color color;

        /// <summary>
        /// The angle
        /// </summary>
        protected float angle;

        /// <summary>
        /// The tessellation
        /// </summary>
        protected int tessellation;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        [RenderProperty(Tooltip = "Polygon radius")]
        public Vector2 Radius
        {
            get => this.radius;
            set
            {
                if (this.radius != value)
                {
                    this.radius = value;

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
            MinLimit = 0, Tooltip = "Line thickness")]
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

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Tint Color", Tooltip = "Color for the line, or tint color for the texture")]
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
        #endregion

        /// <summary>
        /// Fields are set directly rather than through the properties, so no refresh runs during
        /// construction; the defaults describe a full unit circle in 16 steps drawn as a connected
        /// strip.
        /// </summary>
        public LineArcMeshBase()
        {
            this.lineType = LineType.LineStrip;
            this.radius = Vector2.One;
            this.thickness = 0.1f;
            this.color = Color.White;
            this.angle = MathHelper.TwoPi;
            this.tessellation = 16;
        }

        /// <summary>
        /// Refreshes the meshes of this instance.
        /// </summary>
        protected override void RefreshMeshes()
        {
            // A sweep within a tiny tolerance of 2π counts as a full circle and sets isLoop, the
            // flag LineMesh exposes for joining the last position back to the first.
            this.isLoop = Math.Abs(this.angle - MathHelper.TwoPi) < 1.1920929e-07f;
            // On a loop one point fewer is made, since a point at 2π would repeat the first:
            // tessellation 16 gives i from 0 to 15, which is 16 points.
            var tess = this.isLoop ? (this.tessellation - 1) : this.tessellation;
            this.linePoints = new List<LinePointInfo>(tess);

            for (int i = 0; i <= tess; i++)
            {
                // The step divides by tessellation, not tess, so on a loop the last point stops
                // one step short of the full turn, for example at 15/16 of 2π.
                var angle = (i / (float)this.tessellation) * this.angle;
                var y = (float)Math.Cos(angle);
                var x = (float)Math.Sin(angle);
                // Angle 0 maps to (-Radius.X, 0) and π/2 maps to (0, Radius.Y); scaling each axis
                // separately by Radius turns the circle into an ellipse.
                Vector2 pos = new Vector2(-y, x) * this.radius;
                this.linePoints.Add(new LinePointInfo()
                {
                    Position = pos.ToVector3(0),
                    Thickness = this.thickness,
                    Color = this.color,
                });
            }

            // The base class builds the mesh from the points just filled in.
            base.RefreshMeshes();
        }
    }
}
