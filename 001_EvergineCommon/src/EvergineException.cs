using System;

namespace Evergine.Common
{
    /// <summary>
    /// The base of the engine's own exceptions.
    /// </summary>
    public class EvergineException : Exception
    {
        public EvergineException()
        {
        }

        public EvergineException(string message)
            : base(message)
        {
        }

        public EvergineException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
