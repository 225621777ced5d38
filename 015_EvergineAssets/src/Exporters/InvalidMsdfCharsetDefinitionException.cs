/*
 * Exception type signalling an invalid MSDF charset definition; it offers the usual message and
 * inner-exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Evergine.Assets.Exporters
{
    [Serializable]
    public class InvalidMsdfCharsetDefinitionException : Exception
    {
        public InvalidMsdfCharsetDefinitionException()
        {
        }

        public InvalidMsdfCharsetDefinitionException(string message)
            : base(message)
        {
        }

        public InvalidMsdfCharsetDefinitionException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Pairs with the Serializable attribute so serialization can rebuild the exception; the
        /// base restores message and inner exception from info.
        /// </summary>
        protected InvalidMsdfCharsetDefinitionException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
