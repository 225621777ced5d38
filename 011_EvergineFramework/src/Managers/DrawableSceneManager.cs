using Evergine.Framework.Graphics;
using System;

namespace Evergine.Framework.Managers
{
    /// <summary>
    /// Base class for any scene manager that needs to draw custom graphics.
    /// </summary>
    public abstract class DrawableSceneManager : SceneManager
    {
        /// <summary>
        /// WHen overriden draws custom graphics.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        public abstract void Draw(TimeSpan gameTime);
    }
}
