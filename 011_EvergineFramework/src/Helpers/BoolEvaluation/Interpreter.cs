using System;
using System.Linq.Expressions;

namespace Evergine.Framework.Helpers.BoolEvaluation
{
    /// <summary>
    /// The class which allows for the evaluation of boooean strings against dynamic values
    /// </summary>
    public class Interpreter
    {
        /// <summary>
        /// Shared by all instances; every new Interpreter registers these two so "true" and "false"
        /// resolve to constants.
        /// </summary>
        private static readonly Identifier[] Literals = new[]
        {
            new Identifier("true", Expression.Constant(true)),
            new Identifier("false", Expression.Constant(false))
        };

        private readonly ParserSettings settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="Interpreter"/> class
        /// </summary>
        public Interpreter()
        {
            this.settings = new ParserSettings(false);

            foreach (var literal in Literals)
            {
                this.SetIdentifier(literal);
            }
        }

        private Interpreter SetIdentifier(Identifier identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            // Assigning by key replaces an existing identifier of the same name instead of
            // throwing.
            this.settings.Identifiers[identifier.Name] = identifier;
            return this;
        }

        /// <summary>
        /// Evaluates a boolean text representation and returns true if the evaluation succeeded, false if not
        /// </summary>
        /// <param name="expressionText">A textual boolean expression</param>
        /// <returns>True if the evaluation succeeded, false if not</returns>
        public bool Eval(string expressionText)
        {
            // Each call parses and compiles again; nothing is cached. The result is the
            // expression's value, and malformed text throws ParseException rather than returning
            // false.
            var arguments = new ParserArguments(expressionText, this.settings, typeof(bool));
            var expression = Parser.Parse(arguments);
            var lambda = Expression.Lambda<Func<bool>>(expression).Compile();
            return lambda();
        }
    }
}
