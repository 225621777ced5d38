/*
 * Supplies the render half of Scene: initialization adds a RenderManager when none exists, and
 * drawing lets any BaseRenderManager that is not a DrawableSceneManager draw the frame.
 */
using System;
using Evergine.Framework.Managers;

namespace Evergine.Framework
{
    /// <summary>
    /// The render part of the scene loop.
    /// </summary>
    public partial class Scene
    {
        partial void RegisterRenderManagers()
        {
            // A RenderManager, or a subclass of it, added in CreateScene is kept, because
            // CreateScene runs before this.
            if (this.Managers.RenderManager == null)
            {
                this.Managers.AddManager(new RenderManager());
            }
        }

        partial void DrawRenderManager(SceneManager manager, TimeSpan gameTime)
        {
            if (manager is BaseRenderManager renderManager)
            {
                renderManager.Draw(gameTime);
            }
        }
    }
}
