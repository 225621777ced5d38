using System;

namespace Evergine.Framework
{
    /// <summary>
    /// Receives the exceptions raised by components, scenes and services; register one in the
    /// application container to handle them.
    /// </summary>
    public abstract class ErrorHandler
    {
        /// <summary>
        /// Handles an exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns>True when the exception must still be thrown.</returns>
        public abstract bool CaptureException(Exception exception);
    }
}
