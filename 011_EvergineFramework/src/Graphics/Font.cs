/*
 * Font asset built from an atlas description and an atlas texture, identified by a fresh Guid and
 * able to notify listeners when a new instance replaces it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Evergine.Common;
using Evergine.Common.Dependencies;
using Evergine.Common.Graphics;
using Evergine.Framework.Assets.AssetParts.Fonts;

namespace Evergine.Framework.Graphics
{
    public class Font : DisposableObject, ILoadable, IDependencyObject
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Reports the version of the assembly that contains this code.
        /// </summary>
        public Version ReaderVersion => Assembly.GetExecutingAssembly().GetName().Version;

        public event EventHandler<ILoadable> Invalidated;

        public MSDFSchema AtlasData { get; set; }

        public Texture AtlasTexture { get; set; }

        /// <summary>
        /// Created on first access.
        /// </summary>
        public Lazy<List<IDependencyLink>> Dependencies { get; } = new Lazy<List<IDependencyLink>>();

        public Font()
        {
            this.Id = Guid.NewGuid();
        }

        /// <summary>
        /// Raises Invalidated with the replacement, so holders can switch to the new instance.
        /// </summary>
        public void Invalidate(ILoadable newInstance)
        {
            this.Invalidated?.Invoke(this, newInstance);
        }

        /// <summary>
        /// Releases the unused memory.
        /// </summary>
        public void ReleaseUnusedMemory()
        {
            // nothing to unload
        }

        protected override void Destroy()
        {
            // Removes this font from the dependency manager when destroyed.
            LoadableDependenciesManager.Unregister(this);
        }
    }
}
