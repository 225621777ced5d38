/*
 * Turns a boolean expression string into a LINQ expression tree by recursive descent. The
 * constructor reads the first token, and each parse method consumes tokens through NextToken,
 * which advances a shared character position and overwrites the single current token. Precedence
 * runs from || (lowest) through && and prefix ! down to identifiers and parenthesised groups, so
 * "!a && b || c" becomes ((!a) && b) || c. Names are resolved through the arguments' lookup, and
 * the finished tree is converted to the requested return type. Errors surface as ParseException
 * carrying the character index.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Evergine.Framework.Helpers.BoolEvaluation.Exceptions;

namespace Evergine.Framework.Helpers.BoolEvaluation
{
    internal class Parser
    { 
        internal enum TokenId
        {
            Unknown,
            End,
            Identifier,
            RealLiteral,
            Exclamation,
            OpenParen,
            CloseParen,
            DoubleAmphersand,
            DoubleBar
        }

        private readonly ParserArguments arguments;
        private int parsePosition;
        private readonly string expressionText;
        private readonly int expressionTextLength;
        /// <summary>
        /// Holds the character at parsePosition, or '\0' once the position reaches the end of the
        /// text, so the scanning loops stop without separate bounds checks.
        /// </summary>
        private char parseChar;
        /// <summary>
        /// The current token, a struct overwritten in place by every NextToken call; code that
        /// needs it after advancing must copy it first, as ParseUnary does.
        /// </summary>
        private Token token;

        /// <summary>
        /// Each call builds a fresh Parser, so position and token state are never shared between
        /// parses.
        /// </summary>
        public static Expression Parse(ParserArguments arguments)
        {
            var parser = new Parser(arguments);
            return parser.Parse();
        }

        private Parser(ParserArguments arguments)
        {
            this.arguments = arguments;
            // A null expression text is treated as empty, which scans straight to an End token.
            this.expressionText = arguments.ExpressionText ?? string.Empty;
            this.expressionTextLength = this.expressionText.Length;

            SetTextPos(0);
            // The first token must be read here, because every parse method inspects this.token
            // before consuming anything.
            NextToken();
        }

        private Expression Parse()
        {
            var expr = ParseExpressionSegment(this.arguments.ExpressionReturnType);
            // Only End may follow the whole expression; for "true false" the trailing name fails
            // this check with "Syntax error (at index 5).".
            ValidateToken(TokenId.End, "Syntax error");
            return expr;
        }

        private Expression ParseExpressionSegment(Type returnType)
        {
            var exprPos = this.token.pos;
            var expr = ParseExpressionSegment();

            // Conversion is skipped only for a void return type; Interpreter asks for bool, so any
            // other result type must convert or fail.
            if (returnType != typeof(void))
            {
                expr = GenerateConversion(expr, returnType, exprPos);
            }
     
            return expr;
        }

        /// <summary>
        /// An InvalidOperationException from the Expression factories is rethrown as a
        /// ParseException at the current token's position, with the original as the inner
        /// exception. This happens, for example, when OrElse or Not gets a non-boolean operand, or
        /// "true &amp;&amp;" gives AndAlso an empty operand ("Invalid Operation (at index 7).").
        /// </summary>
        private Expression ParseExpressionSegment()
        {
            try
            {
                return ParseConditionalOr();
            }
            catch (InvalidOperationException ex)
            {
                // Wrap with InvalidOperation.
                throw WrapWithParseException(this.token.pos, "Invalid Operation", ex);
            }
        }

        /// <summary>
        /// Left-associative loop: "a || b || c" builds OrElse(OrElse(a, b), c), and OrElse
        /// short-circuits when the compiled lambda runs.
        /// </summary>
        private Expression ParseConditionalOr()
        {
            var left = ParseConditionalAnd();
            while (this.token.id == TokenId.DoubleBar)
            {
                this.NextToken();
                var right = ParseConditionalAnd();
                left = Expression.OrElse(left, right);
            }

            return left;
        }

        /// <summary>
        /// Same loop one level tighter than ||, so &amp;&amp; binds first; AndAlso short-circuits
        /// like C#'s &amp;&amp;.
        /// </summary>
        private Expression ParseConditionalAnd()
        {
            var left = ParseUnary();
            while (this.token.id == TokenId.DoubleAmphersand)
            {
                this.NextToken();
                var right = ParseUnary();
                left = Expression.AndAlso(left, right);
            }

            return left;
        }

        private Expression ParseUnary() 
        {
            // Recursing into ParseUnary lets ! stack, so "!!true" becomes Not(Not(true)).
            if (this.token.id == TokenId.Exclamation)
            {
                var op = this.token;
                NextToken();
                var expr = ParseUnary();
  
                if (op.id == TokenId.Exclamation)
                {
                    expr = Expression.Not(expr);
                }

                return expr;
            }

            return ParsePrimaryStart();
        }

        private Expression ParsePrimaryStart()
        {
            switch (this.token.id)
            {
                case TokenId.Identifier:
                    return ParseIdentifier();
                case TokenId.RealLiteral:
                    return ParseRealLiteral();
                case TokenId.OpenParen:
                    return ParseParenExpression();
                // At End an empty void expression is returned instead of throwing. For empty text,
                // the later conversion to bool then fails with "A value of type 'Void' cannot be
                // converted to type 'Boolean' (at index 0).".
                case TokenId.End:
                    return Expression.Empty();
                default:
                    throw CreateParseException(this.token.pos, "Expression Expected");
            }
        }

        private Expression ParseRealLiteral()
        {
            ValidateToken(TokenId.RealLiteral);

            string s = this.token.text;

            object value = null;

            if (value == null)
            {
                throw CreateParseException(this.token.pos, "Invalid real literal '{0}'", s);
            }

            NextToken();
            return CreateLiteral(value);
        }

        private static Expression CreateLiteral(object value)
        {
            return Expression.Constant(value);
        }

        private Expression ParseParenExpression()
        {
            ValidateToken(TokenId.OpenParen, "'(' expected");
            NextToken();

            // The group is parsed without a return type, so it keeps its own type and may hold ||
            // at any depth; conversion happens once, for the whole expression.
            var expr = ParseExpressionSegment();
            
            ValidateToken(TokenId.CloseParen, "')' expected");
            NextToken();
            return expr;
        }

        private Expression ParseIdentifier()
        {
            ValidateToken(TokenId.Identifier);

            // Lookup goes through the parser arguments by token text; a name they do not resolve
            // raises UnknownIdentifierException at the token's start index.
            if (this.arguments.TryGetIdentifier(this.token.text, out Expression expr))
            {
                this.NextToken();
                return expr;
            }

            throw new UnknownIdentifierException(this.token.text, this.token.pos);
        }

        private class MethodData
        {
            public MethodBase MethodBase;
            public System.Reflection.ParameterInfo[] Parameters;
            public static MethodData Gen(MethodBase method)
            {
                return new MethodData
                {
                    MethodBase = method,
                    Parameters = method.GetParameters(),
                };
            }
        }

        private class IndexerData : MethodData
        {
            public readonly PropertyInfo Indexer;

            public IndexerData(PropertyInfo indexer)
            {
                this.Indexer = indexer;
                var getter = indexer.GetGetMethod();
                if (getter != null) {
                    this.Parameters = getter.GetParameters();
                    return;
                }
                var setter = indexer.GetSetMethod();
                this.Parameters = RemoveLast(setter.GetParameters());
            }

            static T[] RemoveLast<T>(T[] array)
            {
                var result = new T[array.Length - 1];
                Array.Copy(array, 0, result, 0, result.Length);
                return result;
            }
        }

        /// <summary>
        /// Returns the expression unchanged when the types already match. Otherwise ConvertChecked
        /// builds a checked conversion, and a pair of types with no conversion ends in a
        /// ParseException that names both types and points at the start of the expression.
        /// </summary>
        private Expression GenerateConversion(Expression expr, Type type, int errorPos)
        {
            var exprType = expr.Type;

            if (exprType == type)
            {
                return expr;
            }

            try
            {
                return Expression.ConvertChecked(expr, type);
            }
            catch(InvalidOperationException)
            {
                throw CreateParseException(errorPos, "A value of type '{0}' cannot be converted to type '{1}'", exprType.Name, type.Name);
            }
        }

        /// <summary>
        /// Positions at or past the end load the '\0' sentinel instead of indexing the string.
        /// </summary>
        private void SetTextPos(int pos)
        {
            this.parsePosition = pos;
            this.parseChar = this.parsePosition < this.expressionTextLength ? this.expressionText[this.parsePosition] : '\0';
        }

        /// <summary>
        /// Never moves past expressionTextLength, so repeated calls at the end keep yielding '\0'.
        /// </summary>
        private void NextChar()
        {
            if (this.parsePosition < this.expressionTextLength)
            {
                this.parsePosition++;
            }

            this.parseChar = this.parsePosition < this.expressionTextLength ? this.expressionText[this.parsePosition] : '\0';
        }

        private void NextToken()
        {
            // Whitespace is skipped first, so tokenPos is the index of the token's first real
            // character.
            while (Char.IsWhiteSpace(this.parseChar))
            {
                this.NextChar();
            }

            var t = TokenId.End;

            var tokenPos = parsePosition;

            switch (this.parseChar)
            {
                case '!':
                    this.NextChar();
                    t = TokenId.Exclamation;
                    break;
                case '&':
                    this.NextChar();
                    if (this.parseChar == '&')
                    {
                        this.NextChar();
                        t = TokenId.DoubleAmphersand;
                    }

                    break;
                case '(':
                    this.NextChar();
                    t = TokenId.OpenParen;
                    break;
                case ')':
                    this.NextChar();
                    t = TokenId.CloseParen;
                    break;
                case '|':
                    this.NextChar();
                    if (this.parseChar == '|')
                    {
                        this.NextChar();
                        t = TokenId.DoubleBar;
                    }

                    break;
                default:
                    // An identifier starts with a letter, '@' or '_' and continues over letters,
                    // digits and '_', so "@flag_2" is one token, while a later '@' is not part of
                    // the name.
                    if (Char.IsLetter(this.parseChar) || this.parseChar == '@' || this.parseChar == '_')
                    {
                        do
                        {
                            NextChar();
                        }
                        while (Char.IsLetterOrDigit(this.parseChar) || this.parseChar == '_');
                        t = TokenId.Identifier;
                        break;                        
                    }
                    
                    // Reaching here at the end of the text yields End; any other unrecognised
                    // character, such as '#' in "a # b", throws "Syntax error '#' (at index 2).".
                    if (this.parsePosition == this.expressionTextLength)
                    {
                        t = TokenId.End;
                        break;
                    }
                    
                    throw CreateParseException(this.parsePosition, "Syntax error '{0}'", this.parseChar);
            }

            this.token.id = t;
            // The text is the slice scanned for this token, e.g. "&&" for an operator or the whole
            // name for an identifier.
            this.token.text = this.expressionText.Substring(tokenPos, this.parsePosition - tokenPos);
            this.token.pos = tokenPos;
        }

        private void ValidateToken(TokenId t, string errorMessage)
        {
            if (this.token.id != t)
            {
               throw CreateParseException(this.token.pos, errorMessage);
            }
        }

        private void ValidateToken(TokenId t)
        {
            if (this.token.id != t)
            {
                throw CreateParseException(this.token.pos, "Syntax error");
            }
        }

        private static Exception WrapWithParseException(int pos, string msg, Exception ex)
        {
            return new ParseException(msg, pos, ex);
        }

        /// <summary>
        /// Formats the message from format and args; ParseException then appends the index.
        /// </summary>
        static Exception CreateParseException(int pos, string format, params object[] args)
        {
            return new ParseException(String.Format(format, args), pos);
        }

        private struct Token
        {
            public TokenId id;
            public string text;
            public int pos;
        }
    }
}
