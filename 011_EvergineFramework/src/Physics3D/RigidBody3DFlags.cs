/*
 * Bit flags for rigid body options: turning off world gravity and choosing a gyroscopic force
 * method.
 */
using System;

namespace Evergine.Framework.Physics3D
{
    [Flags]
    public enum RigidBody3DFlags
    {
        DisableWorldGravity = 1,
        EnableGyroscopicForceExplicit = 2,
        EnableGyroscopicForceImplicitWorld = 4,
        EnableGyroscopicForceImplicitBody = 8,
        /// <summary>
        /// Alias with the same value, 8, as EnableGyroscopicForceImplicitBody, so setting either
        /// one sets the same bit.
        /// </summary>
        EnableGyroscopicForce = EnableGyroscopicForceImplicitBody,
    }
}
