using System;

namespace Evergine.Framework
{
    /// <summary>
    /// The families of behaviors; a behavior manager runs the families it supports.
    /// </summary>
    [Flags]
    public enum FamilyType
    {
        /// <summary>
        /// Plain behaviors.
        /// </summary>
        DefaultBehavior = 1,

        /// <summary>
        /// Behaviors of the physics simulation.
        /// </summary>
        PhysicsBehavior = 2,

        /// <summary>
        /// Behaviors that set up the render.
        /// </summary>
        RenderSetup = 4,

        /// <summary>
        /// Every family.
        /// </summary>
        AllBehaviors = DefaultBehavior | PhysicsBehavior | RenderSetup,
    }
}
