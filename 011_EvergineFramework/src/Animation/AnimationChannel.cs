/*
 * Describes one animated property: ComponentType, PropertyName and NodeIndex name the target, and
 * an optional Curve supplies values over time. Initialize resolves a PropertyUpdater once from the
 * type and property name, and UpdateChannel samples the curve into a shared context value.
 * SubChannel and Clone build new channels that copy the targeting fields but not the
 * PropertyUpdater or the initialized flag, so each copy needs its own Initialize call.
 */
using System;

namespace Evergine.Framework.Animation
{
    public class AnimationChannel
    {
        public int NodeIndex;

        public Type ComponentType;
        public string PropertyName;
        public PropertyUpdater PropertyUpdater { get; protected set; }

        /// <summary>
        /// Shared by reference: SubChannel and Clone both point the copy at the same clip.
        /// </summary>
        public AnimationClip Track;

        public float Duration;
        public AnimationCurve Curve;

        public string ChannelKey
        {
            get
            {
                // Example: a type named Foo, node 3 and property "Bar" give "[Foo#3].Bar"; a null
                // type gives "[#3].Bar".
                return $"[{this.ComponentType?.Name}#{this.NodeIndex}].{this.PropertyName}";
            }
        }

        public bool IsInitialized { get; private set; }

        public void Initialize()
        {
            if (!this.IsInitialized)
            {
                // The flag is set before the checks below, so a channel with no type or property
                // name is marked initialized and is never retried, and an updater assigned earlier
                // is kept as it is.
                this.IsInitialized = true;
                if (this.PropertyUpdater != null)
                {
                    return;
                }

                if (this.ComponentType == null || string.IsNullOrWhiteSpace(this.PropertyName))
                {
                    return;
                }

                this.PropertyUpdater = PropertyUpdater.GetPropertyUpdater(this.ComponentType, this.PropertyName);
            }
        }

        internal void UpdateChannel(float time, AnimationChannelContext context)
        {
            // Writes into context.Value by reference; with no curve the value is left unchanged.
            this.Curve?.GetValue(time, ref context.Value);
        }

        /// <summary>
        /// newCurve is null when there is no curve, and the duration is then zero.
        /// </summary>
        public AnimationChannel SubChannel(float startTime, float endTime)
        {
            var newCurve = this.Curve?.SubChannel(startTime, endTime);

            return new AnimationChannel()
            {
                NodeIndex = this.NodeIndex,
                PropertyName = this.PropertyName,
                ComponentType = this.ComponentType,
                Curve = newCurve,
                Duration = newCurve?.Duration ?? 0,
                Track = this.Track,
            };
        }

        public AnimationChannel Clone()
        {
            return new AnimationChannel()
            {
                NodeIndex = this.NodeIndex,
                PropertyName = this.PropertyName,
                ComponentType = this.ComponentType,
                Track = this.Track,
                Duration = this.Duration,
                Curve = this.Curve?.Clone(),
            };
        }

        internal void SubstractValue(ref object value)
        {
            // Adds the evaluator's inverse of value to the curve, which takes value away from it;
            // with no curve nothing happens.
            var invertedValue = this.Curve?.Evaluator.InverseValue(value);
            this.Curve?.AddValue(ref invertedValue);
        }
    }
}
