using System;

namespace Evergine.Framework.Services
{
    /// <summary>
    /// The interface that defines a work action that can be updated
    /// </summary>
    public interface IUpdatableWorkAction : IWorkAction
    {
        /// <summary>
        /// Updates the action.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        void Update(TimeSpan gameTime);
    }
}
