/*
 * Parse error for a name with no bound identifier; it keeps the name, and the message reads, for
 * example, "Unknown identifier 'foo' (at index 0).".
 */
namespace Evergine.Framework.Helpers.BoolEvaluation.Exceptions
{
    public class UnknownIdentifierException : ParseException
    {
        public UnknownIdentifierException(string identifier, int position)
            : base(string.Format("Unknown identifier '{0}'", identifier), position)
        {
            this.Identifier = identifier;
        }

        public string Identifier { get; private set; }
    }
}
