/*
 * Produces scene entities from an entity model: each instantiation deep-copies the model from a
 * cached YAML snapshot, then gives every entity and component a fresh id and keeps the prefab's
 * own id as its element id. Asset reference counts reported by the generator build up in
 * ReferenceCounter and are unloaded when the prefab is destroyed. When built from a root model,
 * the prefab walks the tree for nested prefab instances and listens to their Invalidated events. A
 * change in a nested prefab then refreshes this asset and raises Invalidated again, passing the
 * change up the chain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Evergine.Common;
using Evergine.Common.Serialization;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetSources.Entities;
using Evergine.Framework.Services;

namespace Evergine.Framework.Prefabs
{
    public class Prefab : DisposableObject, ILoadable, IDependencyObject
    {
        private readonly AssetsService assetsService;
        /// <summary>
        /// Builds a new root model and adds asset reference counts into the dictionary it receives;
        /// Instantiate passes ReferenceCounter, while RawEntity passes a throwaway dictionary.
        /// </summary>
        private readonly Func<Dictionary<Guid, int>, EntityItemModel> entityGenerator;
        private Lazy<List<IDependencyLink>> dependencies = new Lazy<List<IDependencyLink>>();
        /// <summary>
        /// Null when the generator constructor is used, in which case RawEntity falls back to the
        /// generator.
        /// </summary>
        private readonly EntityItemModel prefabEntity;

        /// <summary>
        /// Nested prefabs found by RefreshDependencies; CheckCycles walks them and Destroy
        /// unsubscribes from them.
        /// </summary>
        private List<Prefab> prefabDependencies = new List<Prefab>();

        /// <summary>
        /// Together with serializer, holds the YAML snapshot of the root written on the first
        /// clone; both stay null until then.
        /// </summary>
        private MemoryStream stream;
        private Common.Serialization.ISerializer serializer;

        /// <summary>
        /// Gets or sets the prefab identifier.
        /// </summary>
        /// <value>
        /// The prefab identifier.
        /// </value>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets the reader version.
        /// </summary>
        /// <value>
        /// The reader version.
        /// </value>
        public Version ReaderVersion => Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// The on dependency is invalidated event
        /// </summary>
        public event EventHandler<ILoadable> Invalidated;

        /// <summary>
        /// Gets a value indicating whether entity representation was generated.
        /// </summary>
        public bool EntityGenerated { get; private set; }

        /// <summary>
        /// Gets the raw entity of the prefab.
        /// </summary>
        /// <value>
        /// The raw entity of the prefab.
        /// </value>
        public EntityItemModel RawEntity
        {
            get
            {
                // With a stored root this returns that same object, not a copy; otherwise it
                // generates one with a fresh dictionary, so the counts it reports are dropped
                // rather than added to ReferenceCounter.
                var entity = this.prefabEntity ?? this.entityGenerator(new Dictionary<Guid, int>());
                this.EntityGenerated = true;
                return entity;
            }
        }

        /// <summary>
        /// Gets the ILoadable dependencies.
        /// </summary>
        public Lazy<List<IDependencyLink>> Dependencies
        {
            get
            {
                return this.dependencies;
            }
        }

        /// <summary>
        /// Gets the reference counters of the loaded assets.
        /// </summary>
        /// <value>
        /// The reference counters.
        /// </value>
        public Dictionary<Guid, int> ReferenceCounter { get; private set; } = new Dictionary<Guid, int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Prefab" /> class.
        /// </summary>
        /// <param name="assetsService">The assets service.</param>
        /// <param name="root">The root.</param>
        /// <param name="referenceCounter">The reference counter.</param>
        public Prefab(AssetsService assetsService, EntityItemModel root, Dictionary<Guid, int> referenceCounter = null)
        {
            this.assetsService = assetsService;

            this.prefabEntity = root;

            // Adds the constructor's counts into the caller's dictionary on every call: with
            // referenceCounter {A: 1}, two Instantiate calls leave ReferenceCounter at {A: 2}, and
            // Destroy then unloads A with 2.
            this.entityGenerator = (x) =>
            {
                if (referenceCounter != null)
                {
                    foreach (var pair in referenceCounter)
                    {
                        int current;
                        // A missing key leaves current at 0, so a new key starts at exactly its
                        // own value.
                        x.TryGetValue(pair.Key, out current);
                        x[pair.Key] = current + pair.Value;
                    }
                }

                return this.CloneEntityItemModel(root);
            };

            // Only this constructor scans for nested prefabs; the generator constructor leaves
            // prefabDependencies empty.
            this.RefreshDependencies(this.prefabEntity);
        }

        private void RefreshDependencies(SceneItemModel entity)
        {
            // For a prefab instance, its Children are not walked; only the additional children
            // added through its entity links are scanned further.
            if (entity is PrefabInstanceModel prefabInstanceModel)
            {
                var prefabDependency = prefabInstanceModel.Source;
                this.prefabDependencies.Add(prefabDependency);
                prefabDependency.Invalidated += this.OnDependencyPrefab;

                foreach (var link in prefabInstanceModel.EntityLinks)
                {
                    foreach (var child in link.Value.AdditionalChildren)
                    {
                        this.RefreshDependencies(child);
                    }
                }
            }
            else if (entity is EntityItemModel entityItemModel)
            {
                foreach (var child in entityItemModel.Children)
                {
                    this.RefreshDependencies(child);
                }
            }
        }

        /// <summary>
        /// Passes invalidation upward: first refresh this prefab's asset by Id, then raise
        /// Invalidated with this prefab as the new instance.
        /// </summary>
        private void OnDependencyPrefab(object sender, ILoadable e)
        {
            this.assetsService.Refresh(this.Id);
            this.Invalidate(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Prefab"/> class.
        /// </summary>
        /// <param name="assetsService">The assets service.</param>
        /// <param name="rootGenerator">The root generator.</param>
        public Prefab(AssetsService assetsService, Func<Dictionary<Guid, int>, EntityItemModel> rootGenerator)
        {
            // No root model is stored here, so there is no dependency scan and RawEntity always
            // generates a new model.
            this.assetsService = assetsService;
            this.entityGenerator = rootGenerator;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        protected override void Destroy()
        {
            // Releases, for each asset, as many references as were counted across all
            // instantiations.
            foreach (var pair in this.ReferenceCounter)
            {
                this.assetsService.Unload(pair.Key, pair.Value);
            }

            foreach (var dependencyPrefab in this.prefabDependencies)
            {
                dependencyPrefab.Invalidated -= this.OnDependencyPrefab;
            }
        }

        /// <summary>
        /// Invalidate.
        /// </summary>
        /// <param name="newInstance">New loaded instance object.</param>
        public void Invalidate(ILoadable newInstance)
        {
            this.Invalidated?.Invoke(this, newInstance);
        }

        /// <summary>
        /// Stops to hold the EntityItemModel.
        /// </summary>
        public void ReleaseUnusedMemory()
        {
        }

        /// <summary>
        /// Instantiates the entity.
        /// </summary>
        /// <returns>The entity instance.</returns>
        public Entity Instantiate()
        {
            return this.Instantiate(null, null, null);
        }

        /// <summary>
        /// Check that there is no circular references
        /// </summary>
        /// <param name="prefabId">prefab to check</param>
        /// <returns>if has circular reference or not</returns>
        public bool CheckCycles(Guid prefabId)
        {
            // Depth-first search: true when the id is this prefab or appears anywhere among its
            // nested prefabs.
            if (prefabId == this.Id)
            {
                return true;
            }

            foreach (var dependency in this.prefabDependencies)
            {
                if (dependency.CheckCycles(prefabId))
                {
                    return true;
                }
            }

            return false;
        }

        internal Entity Instantiate(Dictionary<Guid, PrefabInstanceObject> elementDictionary = null, IEnumerable<Guid> removedComponents = null, IEnumerable<Guid> removedEntities = null, Guid rootId = default)
        {
            if (this.Disposed)
            {
                throw new ObjectDisposedException("Prefab");
            }

            // The generator may return null, and ProcessEntities then throws
            // ArgumentNullException; reference counts were already added to ReferenceCounter by
            // then.
            var entity = this.entityGenerator(this.ReferenceCounter)?.Entity;

            this.ProcessEntities(entity, elementDictionary, removedComponents, removedEntities);

            // Applied after ProcessEntities, so the root keeps its prefab element id but takes the
            // caller's id instead of the freshly generated one.
            if (rootId != default)
            {
                entity.Id = rootId;
            }

            return entity;
        }

        private EntityItemModel CloneEntityItemModel(EntityItemModel originalItem)
        {
            // The first call serializes the root once; later calls only rewind and deserialize.
            // Each instance is therefore an independent object graph built from the snapshot taken
            // at first use, and later edits to the root model are not seen.
            if (this.serializer == null)
            {
                this.stream = new MemoryStream();
                this.serializer = SerializerYaml.GetSerializer<EntityItemModel>();

                this.serializer.Serialize(this.stream, originalItem);
            }

            this.stream.Seek(0, SeekOrigin.Begin);

            return this.serializer.Deserialize(this.stream) as EntityItemModel;
        }

        private void ProcessEntities(Entity entity, Dictionary<Guid, PrefabInstanceObject> elementDictionary, IEnumerable<Guid> removedComponents, IEnumerable<Guid> removedEntities)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            entity.PrefabSource = this;
            // The original id becomes the element id, which links back to the prefab's element and
            // keys elementDictionary; the entity itself gets a new Guid.
            entity.PrefabElementId = entity.Id;
            entity.Id = Guid.NewGuid();

            List<Component> removeComponentList = new List<Component>();
            foreach (var component in entity.Components)
            {
                // removedComponents is matched against the prefab-side id, because component.Id
                // has not been replaced yet at this point.
                if (removedComponents != null && removedComponents.Contains(component.Id))
                {
                    removeComponentList.Add(component);
                    continue;
                }

                component.PrefabSource = this;
                component.PrefabElementId = component.Id;
                component.Id = Guid.NewGuid();
            }

            // Removal is kept out of the first loop so Components is not changed while it is being
            // enumerated.
            foreach (Component component in removeComponentList)
            {
                entity.RemoveComponent(component);
            }

            if (elementDictionary != null)
            {
                // Index assignment, so a repeated element id overwrites the earlier entry instead
                // of failing.
                elementDictionary[entity.PrefabElementId] = entity;
                foreach (var component in entity.Components)
                {
                    elementDictionary[component.PrefabElementId] = component;
                }
            }

            var removeList = new List<Entity>();
            foreach (var child in entity.ChildEntities)
            {
                // Children are matched by their prefab id, before recursion replaces it; removed
                // children are never processed and are detached after the loop.
                if (removedEntities != null && removedEntities.Contains(child.Id))
                {
                    removeList.Add(child);
                }
                else
                {
                    this.ProcessEntities(child, elementDictionary, removedComponents, removedEntities);
                }
            }

            foreach (Entity child in removeList)
            {
                entity.RemoveChild(child);
            }
        }
    }
}
