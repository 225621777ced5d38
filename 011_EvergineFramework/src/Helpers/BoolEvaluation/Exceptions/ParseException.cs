/*
 * Exception for errors found while parsing a boolean expression string; it keeps the character
 * index and appends it to the message, so "Syntax error" at index 3 reads "Syntax error (at index
 * 3).".
 */
using System;
using System.Linq.Expressions;

namespace Evergine.Framework.Helpers.BoolEvaluation.Exceptions
{
    public class ParseException : Exception
    {
        public ParseException(string message, int position)
            : base(string.Format("{0} (at index {1}).", message, position))
        {
            this.Position = position;
        }

        public ParseException(string message, int position, Exception innerException)
            : base(string.Format("{0} (at index {1}).", message, position), innerException)
        {
            this.Position = position;
        }

        public int Position { get; private set; }
    }
}
