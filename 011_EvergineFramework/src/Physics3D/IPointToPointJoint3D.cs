using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Interface to represent a point to poitn joint.
    /// </summary>
    public interface IPointToPointJoint3D : IJoint3D
    {
        /// <summary>
        /// Gets or sets local anchor A.
        /// </summary>
        Vector3 LocalAnchorA { get; set; }

        /// <summary>
        /// Gets or sets local anchor B.
        /// </summary>
        Vector3 LocalAnchorB { get; set; }
    }
}
