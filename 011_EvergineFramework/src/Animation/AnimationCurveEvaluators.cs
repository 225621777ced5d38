/*
 * Provides the curve evaluators for Vector2, Vector3, Vector4 and Quaternion values. Each class
 * implements every operation twice. The boxed form casts its object arguments to the value type
 * and stores a newly boxed result, while the typed form works on the values through refs without
 * boxing. The vector evaluators add, scale and interpolate component by component and invert by
 * negation; the quaternion evaluator composes, slerps and inverts rotations. WriteValue and
 * ReadValue give each type its binary form.
 */
using Evergine.Common;
using Evergine.Mathematics;
using System.IO;

namespace Evergine.Framework.Animation
{
    /// <summary>
    /// Adding a value to its InverseValue gives the zero vector, which is default(Vector2), so
    /// adding it leaves a target unchanged.
    /// </summary>
    public class AnimationCurveEvaluatorVector2 : AnimationCurveEvaluator<Vector2>
    {
        /// <summary>
        /// The casts unbox, so a null argument throws NullReferenceException and a box of any other
        /// type throws InvalidCastException; the result slot receives a new box rather than
        /// changing the old one.
        /// </summary>
        public override void Add(ref object a, ref object b, ref object result) => result = (Vector2)a + (Vector2)b;

        /// <summary>
        /// For example a = (1, 2), b = (4, -2) and amount 0.5 give (1, 2) + (2, -1) = (3, 1).
        /// </summary>
        public override void Add(ref object a, ref object b, float amount, ref object result) => result = (Vector2)a + ((Vector2)b * amount);

        public override void Lerp(ref object a, ref object b, float amount, ref object result) => result = Vector2.Lerp((Vector2)a, (Vector2)b, amount);

        public override object InverseValue(object value) => -(Vector2)value;

        public override void Add(ref Vector2 value1, ref Vector2 value2, ref Vector2 result) => result = value1 + value2;

        public override void Add(ref Vector2 value1, ref Vector2 value2, float amount, ref Vector2 result) => result = value1 + (value2 * amount);

        /// <summary>
        /// Amount 0 gives value1 and 1 gives value2; with (0, 0), (4, 8) and 0.25 the result is (1,
        /// 2).
        /// </summary>
        public override void Lerp(ref Vector2 value1, ref Vector2 value2, float amount, ref Vector2 result) => result = Vector2.Lerp(value1, value2, amount);

        public override Vector2 InverseValue(Vector2 value) => -value;

        public override void WriteValue(ref Vector2 value, BinaryWriter writer) => writer.Write(value);

        /// <summary>
        /// Reads the form WriteValue writes, so the two must change together for stored values to
        /// load.
        /// </summary>
        public override void ReadValue(BinaryReader reader, out Vector2 value) => value = reader.ReadVector2();
    }

    /// <summary>
    /// Follows the same rules as the Vector2 evaluator, with a third component.
    /// </summary>
    public class AnimationCurveEvaluatorVector3 : AnimationCurveEvaluator<Vector3>
    {
        public override void Add(ref object a, ref object b, ref object result) => result = (Vector3)a + (Vector3)b;

        public override void Add(ref object a, ref object b, float amount, ref object result) => result = (Vector3)a + ((Vector3)b * amount);

        public override void Lerp(ref object a, ref object b, float amount, ref object result) => result = Vector3.Lerp((Vector3)a, (Vector3)b, amount);

        public override object InverseValue(object value) => -(Vector3)value;

        public override void Add(ref Vector3 value1, ref Vector3 value2, ref Vector3 result) => result = value1 + value2;

        public override void Add(ref Vector3 value1, ref Vector3 value2, float amount, ref Vector3 result) => result = value1 + (value2 * amount);

        public override void Lerp(ref Vector3 value1, ref Vector3 value2, float amount, ref Vector3 result) => result = Vector3.Lerp(value1, value2, amount);

        /// <summary>
        /// Negation: (1, -2, 3) becomes (-1, 2, -3), and adding the two gives zero.
        /// </summary>
        public override Vector3 InverseValue(Vector3 value) => -value;

        public override void WriteValue(ref Vector3 value, BinaryWriter writer) => writer.Write(value);

        public override void ReadValue(BinaryReader reader, out Vector3 value) => value = reader.ReadVector3();
    }

    public class AnimationCurveEvaluatorVector4 : AnimationCurveEvaluator<Vector4>
    {
        public override void Add(ref object a, ref object b, ref object result) => result = (Vector4)a + (Vector4)b;

        public override void Add(ref object a, ref object b, float amount, ref object result) => result = (Vector4)a + ((Vector4)b * amount);

        public override void Lerp(ref object a, ref object b, float amount, ref object result) => result = Vector4.Lerp((Vector4)a, (Vector4)b, amount);

        public override object InverseValue(object value) => -(Vector4)value;

        public override void Add(ref Vector4 value1, ref Vector4 value2, ref Vector4 result) => result = value1 + value2;

        public override void Add(ref Vector4 value1, ref Vector4 value2, float amount, ref Vector4 result) => result = value1 + (value2 * amount);

        public override void Lerp(ref Vector4 value1, ref Vector4 value2, float amount, ref Vector4 result) => result = Vector4.Lerp(value1, value2, amount);

        public override Vector4 InverseValue(Vector4 value) => -value;

        public override void WriteValue(ref Vector4 value, BinaryWriter writer) => writer.Write(value);

        public override void ReadValue(BinaryReader reader, out Vector4 value) => value = reader.ReadVector4();
    }

    /// <summary>
    /// Rotations: adding composes them (a then b), a scaled add composes a part of b taken from
    /// identity, and interpolation is spherical.
    /// </summary>
    public class AnimationCurveEvaluatorQuaternion : AnimationCurveEvaluator<Quaternion>
    {
        /// <summary>
        /// Quaternion products don't commute, so swapping a and b gives another rotation whenever
        /// the two turn about different axes.
        /// </summary>
        public override void Add(ref object a, ref object b, ref object result) => result = (Quaternion)a * (Quaternion)b;

        /// <summary>
        /// With b a quarter turn about Y and amount 0.5, an eighth turn about Y is composed with a;
        /// amount 0 leaves a as it is, and amount 1 equals the full Add.
        /// </summary>
        public override void Add(ref object a, ref object b, float amount, ref object result) => result = (Quaternion)a * Quaternion.Slerp(Quaternion.Identity, (Quaternion)b, amount);

        public override void Lerp(ref object a, ref object b, float amount, ref object result) => result = Quaternion.Slerp((Quaternion)a, (Quaternion)b, amount);

        public override object InverseValue(object value) => Quaternion.Inverse((Quaternion)value);

        public override void Add(ref Quaternion value1, ref Quaternion value2, ref Quaternion result) => result = value1 * value2;

        public override void Add(ref Quaternion value1, ref Quaternion value2, float amount, ref Quaternion result) => result = value1 * Quaternion.Slerp(Quaternion.Identity, value2, amount);

        public override void Lerp(ref Quaternion value1, ref Quaternion value2, float amount, ref Quaternion result) => result = Quaternion.Slerp(value1, value2, amount);

        /// <summary>
        /// Composing a rotation with its inverse gives Quaternion.Identity, the neutral rotation
        /// that AnimationCurveQuaternion returns as its DefaultValue.
        /// </summary>
        public override Quaternion InverseValue(Quaternion value) => Quaternion.Inverse(value);

        public override void WriteValue(ref Quaternion value, BinaryWriter writer) => writer.Write(value);

        public override void ReadValue(BinaryReader reader, out Quaternion value) => value = reader.ReadQuaternion();
    }
}
