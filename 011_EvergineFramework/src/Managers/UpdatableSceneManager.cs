using System;

namespace Evergine.Framework.Managers
{
    /// <summary>
    /// A scene manager updated every frame while the scene runs.
    /// </summary>
    public abstract class UpdatableSceneManager : SceneManager
    {
        /// <summary>
        /// Updates this manager.
        /// </summary>
        /// <param name="gameTime">The time of this frame.</param>
        public abstract void Update(TimeSpan gameTime);
    }
}
