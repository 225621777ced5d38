using Evergine.Framework.Managers;
using Evergine.Framework.Physics3D;

namespace Evergine.Framework
{
    /// <summary>
    /// The render and physics managers of a scene.
    /// </summary>
    public partial class SceneManagers
    {
        /// <summary>
        /// Gets the render manager.
        /// </summary>
        public RenderManager RenderManager => this.FindManager<RenderManager>(false);

        /// <summary>
        /// Gets the environment manager.
        /// </summary>
        public EnvironmentManager EnvironmentManager => this.FindManager<EnvironmentManager>(false);

        /// <summary>
        /// Gets the physics manager.
        /// </summary>
        public PhysicManager3D PhysicManager3D => this.FindManager<PhysicManager3D>(false);
    }
}
