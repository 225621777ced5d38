using System;
using Evergine.Framework.Services;

namespace Evergine.Components.WorkActions
{
    /// <summary>
    /// Chains work actions.
    /// </summary>
    public static class WorkActionExtensions
    {
        /// <summary>
        /// Returns an action that runs <paramref name="action"/> and then <paramref name="next"/>.
        /// </summary>
        public static IWorkAction ContinueWith(this IWorkAction action, IWorkAction next)
        {
            return new SequenceWorkAction(action, next);
        }

        /// <summary>
        /// Returns an action that runs <paramref name="action"/> and then calls <paramref name="next"/>.
        /// </summary>
        public static IWorkAction ContinueWithAction(this IWorkAction action, Action next)
        {
            return action.ContinueWith(new ActionWorkAction(next, action.Scene));
        }
    }
}
