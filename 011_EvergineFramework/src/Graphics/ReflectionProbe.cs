/*
 * Holds image-based lighting data for a reflection probe: radiance and irradiance textures plus an
 * IBLIrradianceSH array of Vector4. The two texture properties read and write through dependency
 * links registered with the loadable dependencies manager at construction, so the probe is tracked
 * as depending on those textures. Destroy disposes both textures and then unregisters the probe.
 */
using Evergine.Common;
using Evergine.Common.Dependencies;
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;

namespace Evergine.Framework.Graphics
{
    public class ReflectionProbe : DisposableObject, Evergine.Common.ILoadable, Evergine.Common.IDependencyObject
    {
        /// <summary>
        /// Created in the constructor, so the texture properties can use them from then on.
        /// </summary>
        protected LoadableDependencyLink<Texture> radianceTextureLink;
        protected LoadableDependencyLink<Texture> irradianceTextureLink;

        public Guid Id { get; set; }

        public Texture IBLIrradianceTexture
        {
            get => this.irradianceTextureLink.Value;
            set => this.irradianceTextureLink.Value = value;
        }

        public Texture IBLRadianceTexture
        {
            get => this.radianceTextureLink.Value;
            set => this.radianceTextureLink.Value = value;
        }

        public Vector4[] IBLIrradianceSH;

        public event EventHandler<Common.ILoadable> Invalidated;
        public Lazy<List<IDependencyLink>> Dependencies { get; } = new Lazy<List<IDependencyLink>>();

        public ReflectionProbe()
        {
            // Each probe gets a new Guid, which the public setter can replace, for example when
            // loading.
            this.Id = Guid.NewGuid();

            // nameof ties each link to its property name.
            this.radianceTextureLink = LoadableDependenciesManager.RegisterPropertyDependencyLink<Texture>(this, nameof(this.IBLRadianceTexture));
            this.irradianceTextureLink = LoadableDependenciesManager.RegisterPropertyDependencyLink<Texture>(this, nameof(this.IBLIrradianceTexture));
        }

        public System.Version ReaderVersion { get => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version; }

        public void Invalidate(Common.ILoadable newInstance)
        {
            this.Invalidated?.Invoke(this, newInstance);
        }

        public void ReleaseUnusedMemory()
        {
        }

        protected override void Destroy()
        {
            // Both textures are disposed with the probe, even if other objects still use them; the
            // null-conditional skips a texture that was never set.
            this.IBLIrradianceTexture?.Dispose();
            this.IBLRadianceTexture?.Dispose();
            LoadableDependenciesManager.Unregister(this);
        }
    }
}
