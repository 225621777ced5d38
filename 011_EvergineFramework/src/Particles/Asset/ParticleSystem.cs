/*
 * Keeps an ordered list of particle emitters and raises EmitterAdded or EmitterRemoved after each
 * change to that list. Instantiate builds an entity whose particles component points back at this
 * same asset. Invalidate only forwards a replacement instance to subscribers. Destroy disposes
 * each emitter's size and color over-life textures, then unregisters the asset from the dependency
 * manager.
 */
using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Common.Dependencies;
using Evergine.Common.Graphics;
using Evergine.Common.IO;
using Evergine.Framework.Graphics;
using Evergine.Framework.Particles.Components;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Evergine.Framework.Particles.Asset
{
    public class ParticleSystem : DisposableObject, ILoadable, IDependencyObject
    {
        public Guid Id { get; set; }

        public Version ReaderVersion
        {
            get
            {
                // Comes from the assembly this code runs in, not from any loaded data.
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        /// <inheritdoc/>
        public Lazy<List<IDependencyLink>> Dependencies { get; } = new Lazy<List<IDependencyLink>>();

        public event EventHandler<ILoadable> Invalidated;

        public IEnumerable<ParticlesEmitter> Emitters
        {
            get
            {
                return this.emitterList;
            }
        }

        public event EventHandler<ParticlesEmitter> EmitterAdded;

        public event EventHandler<ParticlesEmitter> EmitterRemoved;

        private List<ParticlesEmitter> emitterList = new List<ParticlesEmitter>();


        /// <summary>
        /// Only the two curve textures are disposed here; the emitters and their particle textures
        /// are left alone.
        /// </summary>
        protected override void Destroy()
        {
            foreach (var emitter in this.Emitters)
            {
                emitter.SizeOverLifeTexture?.Dispose();
                emitter.ColorOverLifeTexture?.Dispose();
            }

            LoadableDependenciesManager.Unregister(this);
        }

        public void Invalidate(ILoadable newInstance)
        {
            // Subscribers get the replacing instance; this object itself is not changed.
            this.Invalidated?.Invoke(this, newInstance);
        }

        public void ReleaseUnusedMemory()
        {
        }

        public Entity Instantiate()
        {
            var entity = new Entity()
                            .AddComponent(new Transform3D())
                            .AddComponent(new ParticlesComponent() { ParticleSystem = this })
                            .AddComponent(new ParticlesRenderer());

            return entity;
        }

        public void AddEmitter(ParticlesEmitter emitter)
        {
            this.emitterList.Add(emitter);
            this.EmitterAdded?.Invoke(this, emitter);
        }

        public void AddEmitterAt(ParticlesEmitter emitter, int index)
        {
            // An index equal to Count appends, and a negative index or one past Count throws
            // before the event fires.
            this.emitterList.Insert(index, emitter);
            this.EmitterAdded?.Invoke(this, emitter);
        }

        public void RemoveEmitter(ParticlesEmitter emitter)
        {
            // The result of Remove is ignored, so the event fires even when the emitter was not in
            // the list.
            this.emitterList.Remove(emitter);
            this.EmitterRemoved?.Invoke(this, emitter);
        }

        public void RemoveEmitter(int index)
        {
            // The emitter is read before RemoveAt so the event can carry it, and a bad index
            // throws here before the list changes.
            var emitter = this.emitterList[index];
            this.emitterList.RemoveAt(index);
            this.EmitterRemoved?.Invoke(this, emitter);
        }
    }
}
