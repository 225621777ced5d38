using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Character controller 3D.
    /// </summary>
    public interface ICharacterController3D : IPhysicAction3D
    {
        /// <summary>
        /// Gets or sets the StepHeight.
        /// </summary>
        float StepHeight { get; set; }

        /// <summary>
        /// Gets or sets the FallSpeed.
        /// </summary>
        float FallSpeed { get; set; }

        /// <summary>
        /// Gets or sets the JumpSpeed.
        /// </summary>
        float JumpSpeed { get; set; }

        /// <summary>
        /// Gets or sets the Gravity.
        /// </summary>
        float Gravity { get; set; }

        /// <summary>
        /// Gets if this character is on ground.
        /// </summary>
        bool OnGround { get; }

        /// <summary>
        /// Gets or sets the MaxSlope.
        /// </summary>
        float MaxSlope { get; set; }

        /// <summary>
        /// Applies a vertical jump.
        /// </summary>
        void Jump();

        /// <summary>
        /// Applies a direction jump.
        /// </summary>
        void Jump(Vector3 jumpDirection);

        /// <summary>
        /// Teleports this character to another position.
        /// </summary>
        void Teleport(Vector3 newPosition);

        /// <summary>
        /// Sets the current velocity.
        /// </summary>
        void SetVelocity(Vector3 velocity);
    }
}
