using Evergine.Framework.Graphics;
using System.Collections.Generic;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// The chassis of a vehicle: its wheels register here and read its suspension settings unless
    /// they override them.
    /// </summary>
    public class PhysicVehicle3D : Component
    {
        private readonly List<PhysicWheel3D> wheels = new List<PhysicWheel3D>();

        /// <summary>
        /// The chassis transform; wheel connection points are expressed in its space.
        /// </summary>
        [BindComponent]
        public Transform3D Transform3D = null;

        /// <summary>
        /// The max suspension force.
        /// </summary>
        public float MaxSuspensionForce = 6000;

        /// <summary>
        /// The max suspension travel.
        /// </summary>
        public float MaxSuspensionTravel = 5f;

        /// <summary>
        /// The suspension stiffness.
        /// </summary>
        public float SuspensionStiffness = 20f;

        /// <summary>
        /// The suspension compression.
        /// </summary>
        public float SuspensionCompression = 4.4f;

        /// <summary>
        /// The suspension damping.
        /// </summary>
        public float SuspensionDamping = 2.3f;

        /// <summary>
        /// The friction slip.
        /// </summary>
        public float FrictionSlip = 1000f;

        /// <summary>
        /// Registers a wheel once.
        /// </summary>
        /// <param name="wheel">The wheel.</param>
        public void AddWheel(PhysicWheel3D wheel)
        {
            if (!this.wheels.Contains(wheel))
            {
                this.wheels.Add(wheel);
            }
        }

        /// <summary>
        /// Unregisters a wheel.
        /// </summary>
        /// <param name="wheel">The wheel.</param>
        public void RemoveWheel(PhysicWheel3D wheel)
        {
            this.wheels.Remove(wheel);
        }
    }
}
