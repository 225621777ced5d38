/*
 * Exposes the arc's sweep and step count, both stored in fields of the base class, as editor
 * properties. Each setter stores the value and rebuilds the arc points only when the value
 * actually changed and the component is attached; otherwise the change just waits in the field.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Attributes.Converters;
using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Components.Primitives
{
    /// <summary>
    /// A Component to create an arc mesh
    /// </summary>
    public class LineArcMesh : LineArcMeshBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets the angle in degrees
        /// </summary>
        [RenderPropertyAsFInput(typeof(FloatRadianToDegreeConverter),
            MinLimit = 0, MaxLimit = 360, Tooltip = "Angle of the arc in degrees", AsSlider = true, DesiredChange = 1, DesiredLargeChange = 5)]
        public float Angle
        {
            // The backing field is in radians, since the base class feeds it to Cos and Sin; the
            // attribute's converter shows it to the editor in degrees.
            get => this.angle;
            set
            {
                if (this.angle != value)
                {
                    this.angle = value;

                    // Refresh the mesh
                    if (this.IsAttached)
                    {
                        this.RefreshMeshes();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the tesselation quality.
        /// </summary>
        [RenderPropertyAsInput(MinLimit = 3, MaxLimit = 50, Tooltip = "The number of iterations used for generating the line mesh", AsSlider = true, DesiredChange = 1, DesiredLargeChange = 2)]
        public int Tessellation
        {
            // This is the number of equal steps the sweep is split into: 16 gives 17 points for an
            // open arc but only 16 for a full circle.
            get => this.tessellation;
            set
            {
                if (this.tessellation != value)
                {
                    this.tessellation = value;

                    // Refresh the mesh
                    if (this.IsAttached)
                    {
                        this.RefreshMeshes();
                    }
                }
            }
        }
        #endregion
    }
}
