using System;
using System.Collections.Generic;

namespace Evergine.Framework.Services
{
    /// <summary>
    /// The interface that defines a work action
    /// </summary>
    public interface IWorkAction
    {
        /// <summary>
        /// Gets the scene.
        /// </summary>
        Scene Scene { get; }

        /// <summary>
        /// Gets the state.
        /// </summary>
        WorkActionState State { get; }

        /// <summary>
        /// Gets the child actions, which are the actions that will be ran after this one.
        /// </summary>
        IEnumerable<IWorkAction> ChildActions { get; }

        /// <summary>
        /// Occurs when completed.
        /// </summary>
        event Action<IWorkAction> Completed;

        /// <summary>
        /// Occurs when canceled.
        /// </summary>
        event Action<IWorkAction> Canceled;

        /// <summary>
        /// Occurs when skipped.
        /// </summary>
        event Action<IWorkAction> Skipped;

        /// <summary>
        /// Runs the action manually if it wasn't previously added to a Scene.
        /// </summary>
        void Run();

        /// <summary>
        /// Cancels the action and all the child actions.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Tries the skip the actual action
        /// </summary>
        /// <returns><c>true</c> if managed to skip, <c>false</c> otherwise.</returns>
        bool TrySkip();
    }
}
