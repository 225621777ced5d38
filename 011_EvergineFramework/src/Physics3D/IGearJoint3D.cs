using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Interface to represent a gear joint.
    /// </summary>
    public interface IGearJoint3D : IJoint3D
    {
        /// <summary>
        /// Gets or sets the axis in A.
        /// </summary>
        Vector3 AxisInA { get; set; }

        /// <summary>
        /// Gets or sets the axis in B.
        /// </summary>
        Vector3 AxisInB { get; set; }

        /// <summary>
        /// Gets or sets the ratio.
        /// Ratio = AxisInA / AxisInB.
        /// </summary>
        float Ratio { get; set; }
    }
}
