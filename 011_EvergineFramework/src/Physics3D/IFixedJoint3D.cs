using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Interface to represent a fixed joint.
    /// </summary>
    public interface IFixedJoint3D : IJoint3D
    {
        /// <summary>
        /// Gets the frame jacob a.
        /// </summary>
        Matrix4x4 FrameOffsetA { get; }

        /// <summary>
        /// Gets the frame jacob b.
        /// </summary>
        Matrix4x4 FrameOffsetB { get; }

        /// <summary>
        /// Sets the frames.
        /// </summary>
        void SetFrames(Matrix4x4 frameA, Matrix4x4 frameB);
    }
}
