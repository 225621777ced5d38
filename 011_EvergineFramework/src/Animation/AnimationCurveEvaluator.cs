using System;
using System.Runtime.CompilerServices;

namespace Evergine.Framework.Animation
{
    /// <summary>
    /// Works on boxed values, so callers can blend channels of any registered type without knowing
    /// the type.
    /// </summary>
    public abstract class AnimationCurveEvaluator
    {
        /// <summary>
        /// Gets the type of the evaluated.
        /// </summary>
        /// <value>
        /// The type of the evaluated.
        /// </value>
        public abstract Type EvaluatedType { get; }

        /// <summary>
        /// Add b to a (no two instances) and saving in result
        /// </summary>
        /// <param name="a">Value to add b</param>
        /// <param name="b">Value to addd</param>
        /// <param name="result">Result</param>
        public abstract void Add(ref object a, ref object b, ref object result);

        /// <summary>
        /// Multiply b to amount and add to a (no two instances)
        /// </summary>
        /// <param name="a">Value to add b</param>
        /// <param name="b">Value to addd</param>
        /// <param name="amount">Amount of b to add</param>
        /// <param name="result">Result</param>
        public abstract void Add(ref object a, ref object b, float amount, ref object result);

        /// <summary>
        /// Performs LERP between a and b (no two instances)
        /// </summary>
        /// <param name="a">First value</param>
        /// <param name="b">Second value.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="result">Result</param>
        public abstract void Lerp(ref object a, ref object b, float amount, ref object result);

        /// <summary>
        /// Inverse a value
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>Inverted value</returns>
        public abstract object InverseValue(object value);
    }
}
