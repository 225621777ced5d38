/*
 * Base type that owns the render objects of given types and the mesh processors that draw them.
 * Processors stay sorted by descending Priority; each frame Reset rebuilds the active list in that
 * order, and Collect calls only those active processors. Initialize passes the RenderManager to
 * each processor, and Destroy disposes every registered one. The generic subclass reports its type
 * argument as its single feature type.
 */
using Evergine.Common;
using Evergine.Framework.Managers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Framework.Graphics
{
    public abstract class RenderFeature : DisposableObject
    {
        public readonly RenderManager RenderManager;
        public readonly RenderObjectSource RenderObjects;

        /// <summary>
        /// Re-sorted on each registration; ActiveMeshProcessors is resized to the same length, so
        /// Reset never overruns it.
        /// </summary>
        private MeshProcessor[] meshProcessors;
        /// <summary>
        /// Filled by Reset; only the first ActiveMeshProcessorsCount entries are current.
        /// </summary>
        public MeshProcessor[] ActiveMeshProcessors;
        public int ActiveMeshProcessorsCount;

        public abstract Type[] FeatureTypes { get; }

        public RenderFeature(RenderManager renderManager)
        {
            this.meshProcessors = Array.Empty<MeshProcessor>();
            this.RenderManager = renderManager;
            this.RenderObjects = new RenderObjectSource();
        }

        /// <summary>
        /// Also records this feature on the object; Remove clears that link.
        /// </summary>
        public virtual void Add(RenderObjectInfo objectInfo)
        {
            this.RenderObjects.Add(objectInfo);
            objectInfo.RenderFeature = this;
        }

        public virtual void Remove(RenderObjectInfo objectInfo)
        {
            this.RenderObjects.Remove(objectInfo);
            objectInfo.RenderFeature = null;
        }

        public void RegisterMeshProcessor(MeshProcessor meshProcessor)
        {
            List<MeshProcessor> list = this.meshProcessors.ToList();
            list.Add(meshProcessor);
            // OrderBy is stable, so processors with equal Priority keep their registration order.
            this.meshProcessors = list.OrderBy(p => -p.Priority).ToArray();
            Array.Resize(ref ActiveMeshProcessors, this.meshProcessors.Length);
        }

        public void UnregisterMeshProcessor(MeshProcessor meshProcessor)
        {
            List<MeshProcessor> list = this.meshProcessors.ToList();
            list.Remove(meshProcessor);
            // Removing an item keeps the remaining order, so no re-sort is needed.
            this.meshProcessors = list.ToArray();
            Array.Resize(ref ActiveMeshProcessors, this.meshProcessors.Length);
        }

        public T FindMeshProcessor<T>() where T : MeshProcessor
        {
            // Returns the highest-priority processor assignable to T, or null if there is none.
            return this.meshProcessors.Where(m => m is T).Cast<T>().FirstOrDefault();
        }

        /// <summary>
        /// Processors registered after this call are not initialized by it.
        /// </summary>
        public virtual void Initialize()
        {
            for (int i = 0; i < this.meshProcessors.Length; i++)
            {
                this.meshProcessors[i].BaseInitialize(this.RenderManager);
            }
        }

        /// <summary>
        /// Fills ActiveMeshProcessors from the front with the processors that report IsActivated
        /// after their own Reset; entries past the count are stale.
        /// </summary>
        public virtual void Reset()
        {
            ActiveMeshProcessorsCount = 0;
            for (int i = 0; i < this.meshProcessors.Length; i++)
            {
                var meshProcessor = this.meshProcessors[i];
                meshProcessor.Reset();

                if (meshProcessor.IsActivated)
                {
                    ActiveMeshProcessors[ActiveMeshProcessorsCount++] = meshProcessor;
                }
            }
        }

        /// <summary>
        /// Runs only the processors found active by the last Reset, in priority order, so Reset
        /// must come first each frame.
        /// </summary>
        public virtual void Collect()
        {
            for (int i = 0; i < ActiveMeshProcessorsCount; i++)
            {
                ActiveMeshProcessors[i].Collect();
            }
        }

        protected override void Destroy()
        {
            for (int i = 0; i < this.meshProcessors.Length; i++)
            {
                this.meshProcessors[i].Dispose();
            }
        }
    }

    public abstract class RenderFeature<T> : RenderFeature
        where T : RenderObjectInfo
    {
        /// <summary>
        /// Allocates a new one-element array on every read.
        /// </summary>
        public override Type[] FeatureTypes => new Type[] { typeof(T) };

        public RenderFeature(RenderManager renderManager) : base(renderManager)
        {
        }
    }
}
