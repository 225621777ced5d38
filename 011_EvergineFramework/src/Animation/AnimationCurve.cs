using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Animation
{
    /// <summary>
    /// A curve of keyframes sampled by time, seen without its value type.
    /// </summary>
    public abstract class AnimationCurve
    {
        /// <summary>
        /// Gets or sets the time of the first keyframe.
        /// </summary>
        public float StartTime { get; set; }

        /// <summary>
        /// Gets or sets the time of the last keyframe.
        /// </summary>
        public float EndTime { get; set; }

        /// <summary>
        /// Gets or sets the duration of the curve.
        /// </summary>
        public float Duration { get; set; }

        /// <summary>
        /// Gets or sets the number of keyframes.
        /// </summary>
        public int KeyCount { get; set; }

        /// <summary>
        /// Gets the evaluator of the curve values.
        /// </summary>
        public abstract AnimationCurveEvaluator Evaluator { get; }

        /// <summary>
        /// Gets the value that leaves a target unchanged when added.
        /// </summary>
        public abstract object DefaultValue { get; }

        /// <summary>
        /// Evaluates the curve at the given time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="value">The result; an existing value of the curve type is reused.</param>
        public abstract void GetValue(float time, ref object value);

        /// <summary>
        /// Adds a value to every keyframe.
        /// </summary>
        /// <param name="value">The value to add.</param>
        public abstract void AddValue(ref object value);

        /// <summary>
        /// Gets the part of the curve between two times, moved to start at 0.
        /// </summary>
        public abstract AnimationCurve SubChannel(float startTime, float endTime);

        /// <summary>
        /// Clones this curve.
        /// </summary>
        public abstract AnimationCurve Clone();
    }

    /// <summary>
    /// A curve of typed keyframes, sorted by time. Values between keyframes are interpolated by the
    /// evaluator of <typeparamref name="T"/>; outside the keyframes the first or last value is kept.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    public class AnimationCurve<T> : AnimationCurve
    {
        private AnimationCurveEvaluator<T> evaluator;

        /// <summary>
        /// Gets or sets the keyframes.
        /// </summary>
        public AnimationKeyframe<T>[] Keyframes { get; set; }

        /// <inheritdoc />
        public override AnimationCurveEvaluator Evaluator => this.TypedEvaluator;

        /// <summary>
        /// Gets the typed evaluator.
        /// </summary>
        public AnimationCurveEvaluator<T> TypedEvaluator => this.evaluator ?? (this.evaluator = AnimationCurveEvaluatorFactory.GetEvaluator<T>());

        /// <inheritdoc />
        public override object DefaultValue => default(T);

        /// <summary>
        /// Evaluates the curve at the given time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="value">The result.</param>
        public void GetValue(float time, ref T value)
        {
            int count = Math.Min(this.KeyCount, this.Keyframes?.Length ?? 0);
            if (count == 0)
            {
                return;
            }

            if (count == 1 || time <= this.Keyframes[0].Time)
            {
                value = CloneValue(this.Keyframes[0].Value);
                return;
            }

            if (time >= this.Keyframes[count - 1].Time)
            {
                value = CloneValue(this.Keyframes[count - 1].Value);
                return;
            }

            // Binary search of the last keyframe at or before time.
            int low = 0;
            int high = count - 1;
            while (high - low > 1)
            {
                int mid = (low + high) / 2;
                if (this.Keyframes[mid].Time <= time)
                {
                    low = mid;
                }
                else
                {
                    high = mid;
                }
            }

            ref var key1 = ref this.Keyframes[low];
            ref var key2 = ref this.Keyframes[high];
            float span = key2.Time - key1.Time;
            float amount = span > 0 ? (time - key1.Time) / span : 0;
            this.TypedEvaluator.Lerp(ref key1.Value, ref key2.Value, amount, ref value);
        }

        /// <inheritdoc />
        public override void GetValue(float time, ref object value)
        {
            T typed = value is T t ? t : default;
            this.GetValue(time, ref typed);
            value = typed;
        }

        /// <inheritdoc />
        public override void AddValue(ref object value)
        {
            T typed = (T)value;
            for (int i = 0; i < this.KeyCount; i++)
            {
                this.TypedEvaluator.Add(ref this.Keyframes[i].Value, ref typed, ref this.Keyframes[i].Value);
            }
        }

        /// <inheritdoc />
        public override AnimationCurve SubChannel(float startTime, float endTime)
        {
            var curve = this.CreateEmpty();
            var keys = new System.Collections.Generic.List<AnimationKeyframe<T>>();

            // The curve is cut at both times: the values there are sampled and the keyframes
            // between them kept.
            T startValue = this.DefaultTyped();
            this.GetValue(startTime, ref startValue);
            keys.Add(new AnimationKeyframe<T>() { Time = 0, Value = startValue });
            for (int i = 0; i < this.KeyCount; i++)
            {
                var key = this.Keyframes[i];
                if (key.Time > startTime && key.Time < endTime)
                {
                    keys.Add(new AnimationKeyframe<T>() { Time = key.Time - startTime, Value = CloneValue(key.Value) });
                }
            }

            if (endTime > startTime)
            {
                T endValue = this.DefaultTyped();
                this.GetValue(endTime, ref endValue);
                keys.Add(new AnimationKeyframe<T>() { Time = endTime - startTime, Value = endValue });
            }

            curve.Keyframes = keys.ToArray();
            curve.KeyCount = curve.Keyframes.Length;
            curve.StartTime = 0;
            curve.EndTime = endTime - startTime;
            curve.Duration = endTime - startTime;
            return curve;
        }

        /// <inheritdoc />
        public override AnimationCurve Clone()
        {
            var curve = this.CreateEmpty();
            curve.StartTime = this.StartTime;
            curve.EndTime = this.EndTime;
            curve.Duration = this.Duration;
            curve.KeyCount = this.KeyCount;
            if (this.Keyframes != null)
            {
                curve.Keyframes = new AnimationKeyframe<T>[this.Keyframes.Length];
                for (int i = 0; i < this.Keyframes.Length; i++)
                {
                    curve.Keyframes[i].Time = this.Keyframes[i].Time;
                    curve.Keyframes[i].Value = CloneValue(this.Keyframes[i].Value);
                }
            }

            return curve;
        }

        /// <summary>
        /// Creates an empty curve of the same kind.
        /// </summary>
        protected virtual AnimationCurve<T> CreateEmpty()
        {
            return (AnimationCurve<T>)this.MemberwiseClone();
        }

        private T DefaultTyped()
        {
            return (T)CloneBoxed(this.DefaultValue);
        }

        private static T CloneValue(T value)
        {
            // Array values (weights) are copied so edits of one curve don't reach another.
            return value is ICloneable cloneable ? (T)cloneable.Clone() : value;
        }

        private static object CloneBoxed(object value)
        {
            return value is ICloneable cloneable ? cloneable.Clone() : value;
        }
    }

    /// <summary>
    /// Curve of positions and scales.
    /// </summary>
    public class AnimationCurveVector3 : AnimationCurve<Vector3>
    {
    }

    /// <summary>
    /// Curve of rotations.
    /// </summary>
    public class AnimationCurveQuaternion : AnimationCurve<Quaternion>
    {
        /// <inheritdoc />
        public override object DefaultValue => Quaternion.Identity;
    }

    /// <summary>
    /// Curve of fixed-length float arrays (morph target weights).
    /// </summary>
    public class AnimationCurveFloatArray : AnimationCurve<float[]>
    {
        private readonly int size;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationCurveFloatArray"/> class.
        /// </summary>
        /// <param name="size">The length of every value.</param>
        public AnimationCurveFloatArray(int size)
        {
            this.size = size;
        }

        /// <inheritdoc />
        public override object DefaultValue => new float[this.size];
    }
}
