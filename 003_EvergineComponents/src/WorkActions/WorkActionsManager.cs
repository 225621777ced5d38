using System;
using System.Collections.Generic;
using Evergine.Framework.Managers;
using Evergine.Framework.Services;

namespace Evergine.Components.WorkActions
{
    /// <summary>
    /// Scene manager that advances the running updatable work actions of its scene each frame;
    /// the first such action of a scene adds it.
    /// </summary>
    internal class WorkActionsManager : UpdatableSceneManager
    {
        private readonly List<IUpdatableWorkAction> actions = new List<IUpdatableWorkAction>();

        public static void Add(IUpdatableWorkAction action)
        {
            var managers = action.Scene?.Managers ?? throw new InvalidOperationException("The work action has no scene to run in.");
            var manager = managers.FindManager<WorkActionsManager>(false);
            if (manager == null)
            {
                manager = new WorkActionsManager();
                managers.AddManager(manager);
            }

            manager.actions.Add(action);
        }

        public static void Remove(IUpdatableWorkAction action)
        {
            action.Scene?.Managers?.FindManager<WorkActionsManager>(false)?.actions.Remove(action);
        }

        /// <inheritdoc/>
        public override void Update(TimeSpan gameTime)
        {
            foreach (var action in this.actions.ToArray())
            {
                action.Update(gameTime);
            }
        }
    }
}
