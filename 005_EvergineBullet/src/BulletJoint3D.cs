using BulletSharp;
using Evergine.Framework.Physics3D;

namespace Evergine.Bullet
{
    /// <summary>
    /// Base for joints that wrap a native constraint of type T built from a definition of type K;
    /// the subclass supplies CreateJoint and the base handles breaking and adding to the world.
    /// </summary>
    public abstract class BulletJoint3D<T, K> : BulletJoint3D
        where T : TypedConstraint
        where K : JointDef3D
    {
        /// <summary>
        /// Break points at or below this tiny epsilon count as no break limit, so zero or rounding
        /// noise never registers a breakable joint.
        /// </summary>
        private const float Delta = 1.1920929e-07f;

        protected T joint;
        protected K def;

        protected abstract T CreateJoint();

        public override float BreakingImpulseThreshold
        {
            get
            {
                return def.BreakPoint;
            }

            set
            {
                // The previous value is read before overwriting so the register and unregister
                // branches fire only on a real crossing of the threshold.
                float previous = def.BreakPoint;
                def.BreakPoint = value;

                // If had no break limit, but now has, register the breakable joint to process the break in next physics step.
                if (previous <= Delta &&
                    value > Delta)
                {
                    this.simulation.RegisterBreakableJoint(this);
                }

                // If had break limit, but now has not, unregister the breakable joint to skip the DynamicWorld callback
                // this make this joint invulnerable.
                else if (previous > Delta &&
                    value <= Delta)
                {
                    this.simulation.UnregisterBreakableJoint(this);
                }

                // If value is zero or null means this joint has not break limit and must be infinite.
                if (value <= Delta)
                {
                    // The native constraint gets float.MaxValue, so a disabled limit never breaks.
                    value = float.MaxValue;
                }

                // We set the value anyway
                this.Joint.BreakingImpulseThreshold = value;
            }
        }

        internal override TypedConstraint Joint => this.joint;

        public override object InternalJoint => this.joint;

        public BulletJoint3D(BulletPhysicManager3D simulation, K def)
            : base(simulation)
        {
            this.def = def;

            // CreateJoint runs after def is assigned because subclasses read bodies and frames
            // from def.
            this.joint = this.CreateJoint();
            if (this.joint != null)
            {
                // Registration happens here as well as in the setter because the setter compares
                // against the same BreakPoint as the previous value, so no crossing is seen.
                if (this.def.BreakPoint > Delta)
                {
                    this.simulation.RegisterBreakableJoint(this);
                }

                this.BreakingImpulseThreshold = this.def.BreakPoint;

                // The second argument disables collisions between linked bodies unless
                // CollideConnected asks for them.
                this.simulation.World.AddConstraint(this.joint, !def.CollideConnected);
            }
        }

        internal override void DestroyJoint()
        {
            if (this.joint != null)
            {
                this.simulation.World.RemoveConstraint(this.joint);
            }
        }
    }
}
