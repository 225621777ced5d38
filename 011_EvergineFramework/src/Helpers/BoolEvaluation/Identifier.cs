using System;
using System.Linq.Expressions;

namespace Evergine.Framework.Helpers.BoolEvaluation
{
    /// <summary>
    /// Represents a named parameter and the <see cref="Expression"/> it is bound to
    /// </summary>
    internal class Identifier
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Identifier"/> class
        /// </summary>
        /// <param name="name">The name of the identifier</param>
        /// <param name="expression">The expression bound to the identifier</param>
        public Identifier(string name, Expression expression)
        {
            // Null, empty and whitespace-only names are all rejected, each reported as
            // ArgumentNullException.
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Both properties are set only here, so an Identifier never changes after
            // construction.
            this.Expression = expression ?? throw new ArgumentNullException(nameof(expression));
            this.Name = name;
        }

        /// <summary>
        /// Gets the expression in which the identifier is bound to
        /// </summary>
        public Expression Expression { get; private set; }

        /// <summary>
        /// Gets the name of the identifier
        /// </summary>
        public string Name { get; private set; }
    }
}
