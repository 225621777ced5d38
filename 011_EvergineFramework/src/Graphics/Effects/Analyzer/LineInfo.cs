/*
 * Records one line of shader text with its source positions. Lines sort by line number, then by
 * depth descending, then by library order, then by include line number.
 */
using System;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public struct LineInfo : IComparable<LineInfo>
    {
        public string Text;
        public int LineNumber;
        public int IncludeLineNumber;
        public int Deep;
        public int LibraryOrder;

        public int CompareTo(LineInfo other)
        {
            int result = this.LineNumber.CompareTo(other.LineNumber);
            if (result == 0)
            {
                // Negation puts deeper lines first: with equal LineNumber, a line with Deep 2
                // sorts before one with Deep 1.
                result = -this.Deep.CompareTo(other.Deep);
                if (result == 0)
                {
                    result = this.LibraryOrder.CompareTo(other.LibraryOrder);
                    if (result == 0)
                    {
                        result = this.IncludeLineNumber.CompareTo(other.IncludeLineNumber);
                    }
                }
            }

            return result;
        }
    }
}
