/*
 * Rotates the owner entity each update by AxisIncrease scaled by elapsed time, applied as yaw from
 * Y, pitch from X and roll from Z on top of the current local orientation.
 */
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using System;

namespace Evergine.Components
{
    public class Spinner : Behavior
    {
        [BindComponent(isExactType: false, source: BindComponentSource.Owner)]
        private Transform3D transform;
        public Vector3 AxisIncrease;

        public Spinner()
        {
            this.AxisIncrease = Vector3.Zero;
        }

        protected override void Update(TimeSpan gameTime)
        {
            // Scaling by frame time makes AxisIncrease an angle per second; for (0, 2, 0) and a
            // 0.5 s frame the yaw step is 1.
            var relativeAxisIncrease = (float)gameTime.TotalSeconds * this.AxisIncrease;
            var relativeRotation = Quaternion.CreateFromYawPitchRoll(relativeAxisIncrease.Y, relativeAxisIncrease.X, relativeAxisIncrease.Z);

            transform.LocalOrientation *= relativeRotation;
        }
    }
}
