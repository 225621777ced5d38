using Evergine.Common.Attributes;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Framework.Particles.Asset;
using System.Collections.Generic;

namespace Evergine.Framework.Particles.Components
{
    /// <summary>
    /// Draws one render object per emitter simulator of the sibling ParticlesComponent. The set is
    /// rebuilt whenever that component raises ParticleSystemUpdated.
    /// </summary>
    public class ParticlesRenderer : Drawable3D
    {
        private Dictionary<EmitterSimulator, RenderMeshInfo> meshInfos = new Dictionary<EmitterSimulator, RenderMeshInfo>();

        /// <summary>
        /// Binding reference to Transform
        /// </summary>
        [BindComponent]
        private Transform3D transform;

        /// <summary>
        /// Binding reference to particles manager
        /// </summary>
        [BindSceneManager(false, false)]
        private ParticlesManager particlesManager;

        /// <summary>
        /// Reference to particle system component
        /// </summary>
        [BindComponent]
        private ParticlesComponent particleSystem;

        /// <summary>
        /// Executes when the component is attached
        /// </summary>
        /// <returns>Indicates if it has been attached.</returns>
        protected override bool OnAttached()
        {
            if (this.particlesManager == null)
            {
                var particleManager = this.Managers.FindManager<ParticlesManager>(throwException: false);
                if (particleManager == null)
                {
                    this.particlesManager = new ParticlesManager();
                    this.Managers.AddManager(this.particlesManager);
                }
                else
                {
                    this.particlesManager = particleManager;
                }
            }

            // The list changes whenever the component rebuilds, so the render objects are kept in
            // step through this event.
            this.particleSystem.ParticleSystemUpdated += this.OnParticleSystemUpdated;

            return base.OnAttached();
        }

        /// <summary>
        /// Called when [particle system updated].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ParticleSystem"/> instance containing the event data.</param>
        private void OnParticleSystemUpdated(object sender, ParticleSystem e)
        {
            this.ClearMeshInfos();
            this.RefreshMeshInfos();
        }

        /// <summary>
        /// Executes when the component is detached.
        /// </summary>
        protected override void OnDetached()
        {
            base.OnDetached();

            this.ClearMeshInfos();
            this.particleSystem.ParticleSystemUpdated -= this.OnParticleSystemUpdated;
        }

        /// <summary>
        /// Clears the mesh infos.
        /// </summary>
        private void ClearMeshInfos()
        {
            // The objects are removed from the render manager before the map is cleared, so that
            // no stale emitter stays registered.
            foreach (RenderMeshInfo meshInfo in this.meshInfos.Values)
            {
                this.RenderManager.RemoveRenderObject(meshInfo);
            }

            this.meshInfos.Clear();
        }

        /// <summary>
        /// Executes when the component is activated.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();

            this.RefreshMeshInfos();
        }

        /// <summary>
        /// Refreshes the mesh infos.
        /// </summary>
        private void RefreshMeshInfos()
        {
            // Render objects added by an earlier update or activation are unregistered before the
            // map is rebuilt.
            this.ClearMeshInfos();

            foreach (var emitter in particleSystem.Emitters)
            {
                var meshInfo = new RenderMeshInfo(emitter.Mesh, emitter.Material?.Material);

                this.RenderManager.AddRenderObject(meshInfo, this);
                this.meshInfos.Add(emitter, meshInfo);

                // Enabled on creation, but Draw sets this again every frame.
                meshInfo.IsEnabled = true;
            }
        }

        /// <summary>
        /// Executes when the component is deactivated.
        /// </summary>
        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            // The render objects are only disabled, not removed, so reactivating keeps them
            // registered.
            foreach (var meshInfoPair in this.meshInfos)
            {
                meshInfoPair.Value.IsEnabled = false;
            }
        }

        /// <summary>
        /// Drawing stage logic.
        /// </summary>
        /// <param name="drawContext">General draw context. Can be used transversely in all draw.</param>
        public override void Draw(DrawContext drawContext)
        {
            foreach (var meshInfoPair in this.meshInfos)
            {
                var emitter = meshInfoPair.Key;
                var meshInfo = meshInfoPair.Value;

                // Check if material has a layer.
                meshInfo.IsEnabled = emitter.IsSimulating && emitter.Material != null && emitter.Material.LayerDescription != null;
                // Local-space particles follow the owner's transform. World-space particles are
                // already in world coordinates, so they use the identity.
                meshInfo.Transform = emitter.Info.SimulationSpace == Enums.SimulationSpaceMode.Local ? this.transform.WorldTransform : Mathematics.Matrix4x4.Identity;
                meshInfo.preTransform = this.transform.PreWorldTransform;
                // Every particle slot is drawn. For example, 500 max particles gives 1000
                // triangles.
                meshInfo.Mesh.PrimitiveCount = (int)emitter.Info.MaxParticles * 2; // 2 triangles per particle
            }
        }
    }
}
