using System;
using System.IO;

namespace Evergine.Framework.Animation
{
    /// <summary>
    /// Typed evaluator: the boxed operations of <see cref="AnimationCurveEvaluator"/> plus their
    /// typed forms and the binary form of a value.
    /// </summary>
    /// <typeparam name="T">The evaluated type.</typeparam>
    public abstract class AnimationCurveEvaluator<T> : AnimationCurveEvaluator
    {
        /// <inheritdoc />
        public override Type EvaluatedType => typeof(T);

        /// <summary>
        /// Adds value2 to value1.
        /// </summary>
        public abstract void Add(ref T value1, ref T value2, ref T result);

        /// <summary>
        /// Adds value2 scaled by amount to value1.
        /// </summary>
        public abstract void Add(ref T value1, ref T value2, float amount, ref T result);

        /// <summary>
        /// Interpolates between value1 and value2.
        /// </summary>
        public abstract void Lerp(ref T value1, ref T value2, float amount, ref T result);

        /// <summary>
        /// Inverts a value.
        /// </summary>
        public abstract T InverseValue(T value);

        /// <summary>
        /// Writes a value.
        /// </summary>
        public abstract void WriteValue(ref T value, BinaryWriter writer);

        /// <summary>
        /// Reads a value.
        /// </summary>
        public abstract void ReadValue(BinaryReader reader, out T value);
    }
}
