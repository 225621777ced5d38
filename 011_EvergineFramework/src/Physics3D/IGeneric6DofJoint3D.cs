using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Interface to represent a 6Dof generic joint.
    /// </summary>
    public interface IGeneric6DofJoint3D : IJoint3D
    {
        /// <summary>
        /// Gets or sets the angular lower limit.
        /// </summary>
        Vector3 AngularLowerLimit { get; set; }

        /// <summary>
        /// Gets or sets the angular upper limit.
        /// </summary>
        Vector3 AngularUpperLimit { get; set; }

        /// <summary>
        /// Gets or sets the linear lower limit.
        /// </summary>
        Vector3 LinearLowerLimit { get; set; }

        /// <summary>
        /// Gets or sets the linear upper limit.
        /// </summary>
        Vector3 LinearUpperLimit { get; set; }

        /// <summary>
        /// Gets the frame jacob a.
        /// </summary>
        Matrix4x4 FrameOffsetA { get; }

        /// <summary>
        /// Gets the frame jacob b.
        /// </summary>
        Matrix4x4 FrameOffsetB { get; }

        /// <summary>
        /// Gets the flags.
        /// </summary>
        int Flags { get; }

        /// <summary>
        /// Gets or sets if it uses the frame offset.
        /// If a frame offset is used, the constraint will be attached to the offset transform of A (Rigid body) .
        /// Otherwise, the constraint will be attached to the transform A.
        /// </summary>
        bool UseFrameOffset { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use linear reference frame a].
        /// </summary>
        bool UseLinearReferenceFrameA { get; set; }

        /// <summary>
        /// Sets the axis.
        /// </summary>
        void SetAxis(Vector3 axis1, Vector3 axis2);

        /// <summary>
        /// Sets the frames.
        /// </summary>
        void SetFrames(Matrix4x4 frameA, Matrix4x4 frameB);

        /// <summary>
        /// setLimit[Axis] sets the limit Axis. Axis gets translationalAxis = (int)Axis[X,Y,Z];rotationalAxis = Axis - translationalAxis.
        /// translationalAxis: 0..2
        /// rotationalAxis: 0..2
        /// If the limit lo and high values are equal, the axis is locked.
        /// If the limit lo > high, the axis is free.
        /// If the High[axis] > Low[axis], a joint limit is created. In this case, the body tries to stay inside the limit.
        /// Setting [axis] builds translational axis and sets the same values to [axis+3].</summary>.
        void SetLimit(DOFType axis, float low, float high);

        /// <summary>
        /// Gets the angle around an axis.
        /// </summary>
        float GetAngle(DOFType axisIndex);

        /// <summary>
        /// Gets the axis.
        /// </summary>
        Vector3 GetAxis(DOFType axisIndex);

        /// <summary>
        /// Gets a value indicating whether axis is limited.
        /// </summary>
        bool IsLimited(DOFType axisIndex);
    }
}
