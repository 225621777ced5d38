/*
 * Maps a value type to the evaluator that adds, scales, interpolates, negates and serializes
 * values of that type for animation curves. The static constructor registers six evaluators before
 * first use, and GetEvaluator<T> looks them up by typeof(T). The float and float[] evaluators
 * shown each provide boxed-object overloads, for values whose type is known only at run time, and
 * typed overloads. The float[] versions reuse the caller's result array when one is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace Evergine.Framework.Animation
{
    public static class AnimationCurveEvaluatorFactory
    {
        /// <summary>
        /// Keyed by each evaluator's EvaluatedType; one evaluator per type.
        /// </summary>
        private static Dictionary<Type, AnimationCurveEvaluator> curveEvaluators;

        static AnimationCurveEvaluatorFactory()
        {
            curveEvaluators = new Dictionary<Type, AnimationCurveEvaluator>();

            AddEvaluator<float>(new AnimationCurveEvaluatorFloat());
            AddEvaluator<Mathematics.Vector2>(new AnimationCurveEvaluatorVector2());
            AddEvaluator<Mathematics.Vector3>(new AnimationCurveEvaluatorVector3());
            AddEvaluator<Mathematics.Vector4>(new AnimationCurveEvaluatorVector4());
            AddEvaluator<Mathematics.Quaternion>(new AnimationCurveEvaluatorQuaternion());
            AddEvaluator<float[]>(new AnimationCurveEvaluatorFloatArray());
        }

        /// <summary>
        /// Registers the evaluator.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="evaluator">The evaluator.</param>
        public static void AddEvaluator<T>(AnimationCurveEvaluator<T> evaluator)
        {
            // Dictionary.Add throws ArgumentException if the type is already registered. The key
            // is EvaluatedType, not T, while GetEvaluator looks up typeof(T), so the two must
            // agree for a lookup to succeed.
            curveEvaluators.Add(evaluator.EvaluatedType, evaluator);
        }

        /// <summary>
        /// Gets the evaluator.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static AnimationCurveEvaluator<T> GetEvaluator<T>()
        {
            AnimationCurveEvaluator evaluator = null;
            if (curveEvaluators.TryGetValue(typeof(T), out evaluator))
            {
                // Returns null both for an unregistered type and for a registered evaluator that
                // is not an AnimationCurveEvaluator<T>.
                return evaluator as AnimationCurveEvaluator<T>;
            }

            return null;
        }
    }

    public class AnimationCurveEvaluatorFloat : AnimationCurveEvaluator<float>
    {
        /// <summary>
        /// The object overloads unbox, compute and store a new boxed float in result; a box holding
        /// any other type throws InvalidCastException.
        /// </summary>
        public override void Add(ref object a, ref object b, ref object result)
        {
            result = (float)a + (float)b;
        }

        public override void Add(ref object a, ref object b, float amount, ref object result)
        {
            // Scaled add: a = 2, b = 6, amount = 0.5 gives 5.
            result = (float)a + ((float)b * amount);
        }

        public override void Lerp(ref object a, ref object b, float amount, ref object result)
        {
            // Example: a = 2, b = 6, amount = 0.25 gives 3. amount is not clamped, so 1.5 gives 8.
            result = (float)a + (((float)b - (float)a) * amount);
        }

        public override object InverseValue(object value)
        {
            return -(float)value;
        }

        public override void Add(ref float value1, ref float value2, ref float result)
        {
            result = value1 + value2;
        }

        public override void Add(ref float value1, ref float value2, float amount, ref float result)
        {
            result = value1 + (value2 * amount);
        }

        public override void Lerp(ref float value1, ref float value2, float amount, ref float result)
        {
            result = value1 + ((value2 - value1) * amount);
        }

        public override float InverseValue(float value)
        {
            return -value;
        }

        /// <summary>
        /// Writes a 4-byte single; ReadValue reads it back with ReadSingle.
        /// </summary>
        public override void WriteValue(ref float value, BinaryWriter writer)
        {
            writer.Write(value);
        }

        public override void ReadValue(BinaryReader reader, out float value)
        {
            value = reader.ReadSingle();
        }
    }

    public class AnimationCurveEvaluatorFloatArray : AnimationCurveEvaluator<float[]>
    {
        public override void Add(ref object a, ref object b, ref object r)
        {
            float[] value1 = (float[])a;
            float[] value2 = (float[])b;
            // Reuses the caller's array or allocates one sized to value1. The loop runs over
            // value1.Length, so value2 and any given result must be at least that long. Each
            // element is read before its slot is written, so result may be the same array as a or
            // b.
            float[] result = (float[])r ?? new float[value1.Length];

            for (int i = 0; i < value1.Length; i++)
            {
                result[i] = value1[i] + value2[i];
            }

            // Written back so a newly allocated array reaches the caller.
            r = result;
        }

        public override void Add(ref object a, ref object b, float amount, ref object r)
        {
            float[] value1 = (float[])a;
            float[] value2 = (float[])b;
            float[] result = (float[])r ?? new float[value1.Length];

            for (int i = 0; i < value1.Length; i++)
            {
                result[i] = value1[i] + (value2[i] * amount);
            }

            r = result;
        }

        public override void Lerp(ref object a, ref object b, float amount, ref object r)
        {
            float[] value1 = (float[])a;
            float[] value2 = (float[])b;
            float[] result = (float[])r ?? new float[value1.Length];

            for (int i = 0; i < value1.Length; i++)
            {
                var f = value1[i];
                result[i] = f + (value2[i] - f) * amount;
            }

            r = result;
        }

        public override object InverseValue(object v)
        {
            // Always returns a new array and leaves the input untouched.
            float[] value = (float[])v;
            float[] inverted = new float[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                inverted[i] = -value[i];
            }

            return inverted;
        }

        public override void Add(ref float[] value1, ref float[] value2, ref float[] result)
        {
            // The typed overloads follow the same rules: reuse a non-null result, otherwise
            // allocate one the length of value1.
            result = result ?? new float[value1.Length];
            for (int i = 0; i < value1.Length; i++)
            {
                result[i] = value1[i] + value2[i];
            }
        }

        public override void Add(ref float[] value1, ref float[] value2, float amount, ref float[] result)
        {
            result = result ?? new float[value1.Length];
            for (int i = 0; i < value1.Length; i++)
            {
                result[i] = value1[i] + (value2[i] * amount);
            }
        }

        public override void Lerp(ref float[] value1, ref float[] value2, float amount, ref float[] result)
        {
            result = result ?? new float[value1.Length];
            for (int i = 0; i < value1.Length; i++)
            {
                var f = value1[i];
                result[i] = f + (value2[i] - f) * amount;
            }
        }

        public override float[] InverseValue(float[] value)
        {
            float[] inverted = new float[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                inverted[i] = -value[i];
            }

            return inverted;
        }

        public override void WriteValue(ref float[] value, BinaryWriter writer)
        {
            // Layout is an Int32 count followed by each float; for example, {1.5, -2} takes 12
            // bytes. ReadValue expects exactly this order.
            writer.Write(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                writer.Write(value[i]);
            }
        }

        public override void ReadValue(BinaryReader reader, out float[] value)
        {
            // The count read first sizes the array, so a count of 0 gives an empty array.
            int length = reader.ReadInt32();
            value = new float[length];
            for (int i = 0; i < length; i++)
            {
                value[i] = reader.ReadSingle();
            }
        }
    }
}
