using Evergine.Common;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;

namespace Evergine.Framework.Animation
{
    /// <summary>
    /// One evaluated value per channel, plus the root-motion deltas and the events crossed since
    /// the last sample.
    /// </summary>
    public class AnimationSample
    {
        /// <summary>
        /// Frame in which the sample was created
        /// </summary>
        public long SampleCreateInFrame;

        /// <summary>
        /// Gets the position offset.
        /// </summary>
        /// <value>
        /// The position offset.
        /// </value>
        public Vector3 PositionOffset;
        /// <summary>
        /// Starts at identity so a sample that is never filled adds no rotation when blended.
        /// </summary>
        public Quaternion RotationOffset = Quaternion.Identity;

        /// <summary>
        /// Poses
        /// </summary>
        public AnimationChannelPose[] Poses;

        /// <summary>
        /// Events
        /// </summary>
        public List<AnimationKeyframeEvent> Events;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationSample"/> class.
        /// </summary>
        public AnimationSample()
        {
            this.Events = new List<AnimationKeyframeEvent>();
        }

        /// <summary>
        /// Apply the sample pose to the target components
        /// </summary>
        public void ApplyPose()
        {
            // The null-conditional makes the comparison false when Poses is null, so the loop is
            // skipped.
            for (int i = 0; i < this.Poses?.Length; i++)
            {
                this.Poses[i].ApplyPose();
            }
        }

        /// <summary>
        /// Key used to detect if a pose can be added or replaced to an existing one
        /// </summary>
        public struct AnimationSampleKey
        {
            /// <summary>
            /// Entity with the component where the target value will be added
            /// </summary>
            public object TargetComponent;

            /// <summary>
            /// Property updater
            /// </summary>
            public PropertyUpdater Updater;

            /// <summary>
            /// Get the hashcode of the key
            /// </summary>
            /// <returns></returns>
            public override int GetHashCode()
            {
                // Equality is decided by this hash alone, so two different keys whose hashes
                // collide are treated as the same pose. A null field throws here.
                return this.Updater.GetHashCode() * 397 ^ this.TargetComponent.GetHashCode();
            }

            /// <summary>
            /// Initializes the key
            /// </summary>
            /// <param name="targetComponent">Target component</param>
            /// <param name="updater">Updater</param>
            public void Init(object targetComponent, PropertyUpdater updater)
            {
                this.TargetComponent = targetComponent;
                this.Updater = updater;
            }
        }

        /// <summary>
        /// Animation pose
        /// </summary>
        public struct AnimationChannelPose
        {
            /// <summary>
            /// Sample part Key struct
            /// </summary>
            public AnimationSampleKey Key;

            /// <summary>
            /// The pose value
            /// </summary>
            public object Value;

            /// <summary>
            /// Reference value
            /// </summary>
            public Lazy<object> RefValue;

            /// <summary>
            /// Curve Evaluator
            /// </summary>
            public AnimationCurveEvaluator Evaluator;

            /// <summary>
            /// Source Channel
            /// </summary>
            public AnimationChannel Channel;

            /// <summary>
            ///  Returns true if the pose has compatible sampleKeys otherwise returns false
            /// </summary>
            /// <param name="otherPose">Other pose to compare</param>
            /// <returns>True if the pose has compatible sampleKeys</returns>
            public bool Equal(ref AnimationChannelPose otherPose)
            {
                // This compares hash codes only and does not check the fields.
                return this.Key.GetHashCode() == otherPose.Key.GetHashCode();
            }

            /// <summary>
            /// Apply the sample pose to the target components
            /// </summary>
            public void ApplyPose()
            {
                // Poses with no target or no value are skipped, and the previous value on the
                // component remains.
                if (this.Key.TargetComponent != null && this.Value != null)
                {
                    this.Key.Updater.SetValue(this.Key.TargetComponent, this.Value);
                }
            }
        }
    }
}
