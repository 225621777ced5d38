using Evergine.Framework.Managers;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Marks the <see cref="DirectionalLight"/> of its entity as the scene's sun light while it is active.
    /// </summary>
    public class SunComponent : Component
    {
        [BindComponent]
        private DirectionalLight light = null;

        [BindSceneManager]
        private EnvironmentManager environmentManager = null;

        /// <inheritdoc />
        protected override void OnActivated()
        {
            base.OnActivated();
            this.environmentManager.SunLight = this.light;
        }

        /// <inheritdoc />
        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            if (this.environmentManager.SunLight == this.light)
            {
                this.environmentManager.SunLight = null;
            }
        }
    }
}
