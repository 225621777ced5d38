using System;
using System.Linq.Expressions;

namespace Evergine.Framework.Helpers.BoolEvaluation
{
    /// <summary>
    /// What one parse works on: the text, the identifiers it may use and the type it must return.
    /// </summary>
    internal class ParserArguments
    {
        private readonly ParserSettings settings;

        public ParserArguments(string expressionText, ParserSettings settings, Type expressionReturnType)
        {
            this.ExpressionText = expressionText;
            this.settings = settings;
            this.ExpressionReturnType = expressionReturnType;
        }

        public string ExpressionText { get; }

        public Type ExpressionReturnType { get; }

        /// <summary>
        /// Gets the expression bound to an identifier name (compared with the settings' key
        /// comparer).
        /// </summary>
        public bool TryGetIdentifier(string name, out Expression expression)
        {
            if (this.settings.Identifiers.TryGetValue(name, out Identifier identifier))
            {
                expression = identifier.Expression;
                return true;
            }

            expression = null;
            return false;
        }
    }
}
