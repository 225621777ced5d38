// Plain stand-in for the Ifc model API beyond what the BIM import reads; what it reads is real: the measure values (integers, lengths, ratios).
namespace Xbim.Ifc4.MeasureResource
{
    /// <summary>
    /// Unlike the xBIM measure types, these structs implement no express value interface and have
    /// no Value property, so only the implicit conversions give the number.
    /// </summary>
    public struct IfcPositiveInteger
    {
        private readonly long value;

        public IfcPositiveInteger(long value)
        {
            this.value = value;
        }

        public static implicit operator long(IfcPositiveInteger v) => v.value;

        public static implicit operator IfcPositiveInteger(long v) => new IfcPositiveInteger(v);

        public override string ToString() => this.value.ToString();
    }

    public struct IfcLengthMeasure
    {
        private readonly double value;

        public IfcLengthMeasure(double value)
        {
            this.value = value;
        }

        public static implicit operator double(IfcLengthMeasure v) => v.value;

        public static implicit operator IfcLengthMeasure(double v) => new IfcLengthMeasure(v);

        public override string ToString() => this.value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public struct IfcNormalisedRatioMeasure
    {
        private readonly double value;

        public IfcNormalisedRatioMeasure(double value)
        {
            this.value = value;
        }

        public static implicit operator double(IfcNormalisedRatioMeasure v) => v.value;

        public static implicit operator IfcNormalisedRatioMeasure(double v) => new IfcNormalisedRatioMeasure(v);

        public override string ToString() => this.value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
