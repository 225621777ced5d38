using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Framework.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Framework.Managers
{
    /// <summary>
    /// EntityManager class
    /// </summary>
    public class EntityManager : SceneManager
    {
        /// <summary>
        /// Occurs when [entity added].
        /// </summary>
        public event EventHandler<Entity> EntityAdded;

        /// <summary>
        /// Occurs when [entity detached].
        /// </summary>
        public event EventHandler<Entity> EntityDetached;

        /// <summary>
        /// The tag collections
        /// </summary>
        [IgnoreEvergine]
        internal Dictionary<string, EntityTagCollection> TagCollections;

        /// <summary>
        /// Dictionary using the entities id as key
        /// </summary>
        [IgnoreEvergine]
        internal Dictionary<Guid, Entity> EntityIdDictionary;

        /// <summary>
        /// Dictionary used to acces through id in O(1) to any entity
        /// </summary>
        [IgnoreEvergine]
        internal Dictionary<Guid, Entity> AllEntitiesDictionary;

        /// <summary>
        /// The entities list
        /// </summary>
        [IgnoreEvergine]
        internal List<Entity> EntitiesList;

        /// <summary>
        /// Gets the entity count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        /// <exception cref="System.InvalidOperationException">EntityManager is destroyed</exception>
        public int Count
        {
            get
            {
                // Guarded against use after destroy because the collections are no longer
                // meaningful then.
                if (this.IsDestroyed)
                {
                    throw new InvalidOperationException("EntityManager is destroyed");
                }

                // Counts root entities only; children live in AllEntitiesDictionary.
                return this.EntitiesList.Count;
            }
        }

        /// <summary>
        /// Gets all entities in this <see cref="EntityManager"/>
        /// </summary>
        public IEnumerable<Entity> AllEntities
        {
            get
            {
                if (this.IsDestroyed)
                {
                    throw new InvalidOperationException("EntityManager is destroyed");
                }

                // Iterator body, so the destroyed check runs on first enumeration, not when the
                // property is read.
                foreach (var entity in this.AllEntitiesDictionary.Values)
                {
                    yield return entity;
                }
            }
        }

        /// <summary>
        /// Gets the entity graph.
        /// </summary>
        public IEnumerable<Entity> EntityGraph
        {
            get
            {
                if (this.IsDestroyed)
                {
                    throw new InvalidOperationException("EntityManager is destroyed");
                }

                // Yields roots only, in insertion order.
                foreach (var entity in this.EntitiesList)
                {
                    yield return entity;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityManager"/> class.
        /// </summary>
        public EntityManager()
        {
            // Tag collections are created lazily by GetEntityTagCollection and then kept in sync
            // through NotifyTagChanged and NotifyEntityDetached.
            this.TagCollections = new Dictionary<string, EntityTagCollection>();

            // Root entities only, used for duplicate-id checks and fast root lookups.
            this.EntityIdDictionary = new Dictionary<Guid, Entity>();
            // Every registered entity, including nested children, keyed by id.
            this.AllEntitiesDictionary = new Dictionary<Guid, Entity>();
            this.EntitiesList = new List<Entity>();
        }

        /// <summary>
        /// Gets or create an entity tag collection.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns>
        /// The tag collection.
        /// </returns>
        public virtual EntityTagCollection GetEntityTagCollection(string tag)
        {
            if (string.IsNullOrEmpty(tag))
            {
                throw new ArgumentException("tag is null or empty");
            }

            // On first request the collection is seeded from all current entities with the tag,
            // then cached for later lookups.
            if (!this.TagCollections.TryGetValue(tag, out EntityTagCollection tagCollection))
            {
                tagCollection = new EntityTagCollection(tag);

                var entities = this.FindAllByTag(tag);
                foreach (var entity in entities)
                {
                    tagCollection.AddEntity(entity);
                }

                this.TagCollections.Add(tag, tagCollection);
            }

            return tagCollection;
        }

        /// <summary>
        /// Add a new entity
        /// </summary>
        /// <param name="entity">Entity</param>
        public virtual void Add(Entity entity)
        {
            this.InternalAdd(entity, true);
        }

        /// <summary>
        /// Add new entities
        /// </summary>
        /// <param name="newEntities">New entities</param>
        public virtual void Add(IEnumerable<Entity> newEntities)
        {
            // The sequence is enumerated up to four times, so a lazily generated sequence must
            // yield the same entities each time.
            _ = newEntities ?? throw new ArgumentNullException(nameof(newEntities));

            ////Add all, but activate after all entities has been added
            ////this way we assure that startup of components is fine
            foreach (var entity in newEntities)
            {
                this.InternalAdd(entity, false);
            }

            // All entities are added before any is activated, and all are activated before any is
            // started, so components that look up other entities at startup find them.
            if (this.IsActivated)
            {
                foreach (var entity in newEntities)
                {
                    this.InternalActivateEntity(entity, false);
                }

                if (this.IsStarted)
                {
                    foreach (var entity in newEntities)
                    {
                        entity.BaseStart();
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the specified entity exists in this manager, looking in its dictionary by entity id
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>
        /// Entity
        /// </returns>
        /// <exception cref="System.InvalidOperationException">EntityManager is detached</exception>
        /// <exception cref="System.ArgumentNullException">entity</exception>
        public bool Contains(Entity entity)
        {
            if (!this.IsAttached)
            {
                throw new InvalidOperationException("EntityManager is detached");
            }

            _ = entity ?? throw new ArgumentNullException(nameof(entity));

            // Checks root ids only; a nested child returns false here even though Find(Guid) can
            // locate it.
            return this.EntityIdDictionary.ContainsKey(entity.Id);
        }

        /// <summary>
        ///  Gets the entity from path, searching in the graph
        /// </summary>
        /// <param name="entityPath">The entity path.</param>
        /// <returns>
        /// Entity
        /// </returns>
        /// <exception cref="System.InvalidOperationException">EntityManager is detached</exception>
        /// <exception cref="System.ArgumentNullException">entityPath</exception>
        public Entity Find(string entityPath)
        {
            if (!this.IsAttached)
            {
                throw new InvalidOperationException("EntityManager is detached");
            }

            if (string.IsNullOrEmpty(entityPath))
            {
                throw new ArgumentNullException(nameof(entityPath));
            }

            // A name without a path separator is matched against root entity names only, taking
            // the first match.
            if (entityPath.IndexOf(Entity.PathSeparatorString) < 0)
            {
                return (from e in this.EntityGraph
                        where e.Name == entityPath
                        select e).FirstOrDefault();
            }

            return EntityPathHelper.EntityFromPath(entityPath, this);
        }

        /// <summary>
        /// Finds the entity searching by id.
        /// </summary>
        /// <param name="entityId">The entity identifier.</param>
        /// <returns>The entity.</returns>
        /// <exception cref="System.InvalidOperationException">EntityManager is detached</exception>
        /// <exception cref="System.ArgumentNullException">entityId</exception>
        public Entity Find(Guid entityId)
        {
            if (!this.IsAttached)
            {
                throw new InvalidOperationException("EntityManager is detached");
            }

            if (entityId == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(entityId));
            }

            Entity result = null;
            // Falls back to a recursive search through each root's children when the id is not a
            // root.
            if (!this.EntityIdDictionary.TryGetValue(entityId, out result))
            {
                foreach (var entity in this.EntitiesList)
                {
                    result = entity.FindChild(entityId, true);

                    if (result != null)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the first component of type T registered in any entity managed by this manager. Entities, by default, can only host an instance of a concrete type.
        /// </summary>
        /// <param name="isExactType">If set to false it checks if the component inherits from T</param>
        /// <param name="tag">Find component in entities with specified tag</param>
        /// <typeparam name="T">Type of component to search</typeparam>
        /// <returns>A component of type T</returns>
        public T FindFirstComponentOfType<T>(bool isExactType = true, string tag = null)
            where T : Component
        {
            return this.FindComponentsOfType<T>(isExactType, tag).FirstOrDefault();
        }

        /// <summary>
        /// Finds the first component of given type registered in any entity managed by this manager.
        /// </summary>
        /// <param name="type">Type of component to search</param>
        /// <param name="isExactType">If set to false it checks if the component inherits from <paramref name="type"/></param>
        /// <param name="tag">Find component in entities with specified tag</param>
        /// <returns>A component of type <paramref name="type"/></returns>
        public Component FindFirstComponentOfType(Type type, bool isExactType = true, string tag = null)
        {
            return this.FindComponentsOfType(type, isExactType, tag).FirstOrDefault();
        }

        /// <summary>
        /// Finds all the components of type T registered in any entity managed by this manager. Entities, by default, can only host an instance of a concrete type.
        /// </summary>
        /// <param name="isExactType">If set to false it checks if the component inherits from T</param>
        /// <param name="tag">Find component in entities with specified tag</param>
        /// <typeparam name="T">Type of component to search</typeparam>
        /// <returns>An enumerable of components of type T</returns>
        public IEnumerable<T> FindComponentsOfType<T>(bool isExactType = true, string tag = null)
            where T : Component
        {
            if (!this.IsAttached)
            {
                throw new InvalidOperationException("EntityManager is detached");
            }

            // AllEntities includes children, so nested components are found too. The result is
            // lazy, so the tag filter and the search run on enumeration.
            IEnumerable<Entity> layerEntities = this.AllEntities;

            if (!string.IsNullOrEmpty(tag))
            {
                layerEntities = layerEntities.Where(e => e.Tag == tag);
            }

            return layerEntities.SelectMany(e => e.FindComponents<T>(isExactType));
        }

        /// <summary>
        /// Finds all the components of given type registered in any entity managed by this manager.
        /// </summary>
        /// <param name="type">Type of component to search</param>
        /// <param name="isExactType">If set to false it checks if the component inherits from <paramref name="type"/></param>
        /// <param name="tag">Find component in entities with specified tag</param>
        /// <returns>An enumerable of components of type <paramref name="type"/></returns>
        public IEnumerable<Component> FindComponentsOfType(Type type, bool isExactType = true, string tag = null)
        {
            if (!this.IsAttached)
            {
                throw new InvalidOperationException("EntityManager is detached");
            }

            IEnumerable<Entity> layerEntities = this.AllEntities;

            if (!string.IsNullOrEmpty(tag))
            {
                layerEntities = layerEntities.Where(e => e.Tag == tag);
            }

            return layerEntities.SelectMany(e => e.FindComponents(type, isExactType));
        }

        /// <summary>
        /// Finds the component from entity path.
        /// </summary>
        /// <typeparam name="T">The component type</typeparam>
        /// <param name="entityPath">The entity path.</param>
        /// <param name="isExactType">if set to <c>true</c> [is exact type].</param>
        /// <returns>
        /// Component
        /// </returns>
        public T FindComponentFromEntityPath<T>(string entityPath, bool isExactType = true)
            where T : Component
        {
            var component = default(T);
            if (!string.IsNullOrEmpty(entityPath))
            {
                var entity = this.Find(entityPath);

                if (entity != null)
                {
                    component = entity.FindComponent<T>(isExactType);
                }
            }

            return component;
        }

        /// <summary>
        /// Finds the components from an entity path.
        /// </summary>
        /// <typeparam name="T">The component type</typeparam>
        /// <param name="entityPath">The entity path</param>
        /// <param name="isExactType">if set to <c>true</c> it checks only the current type. If set to <c>false</c> it checks inheritance type.</param>
        /// <returns>
        /// Components of type T
        /// </returns>
        public IEnumerable<T> FindComponentsFromEntityPath<T>(string entityPath, bool isExactType = true)
            where T : Component
        {
            // Returns null, not an empty sequence, when the path is empty or no entity matches.
            IEnumerable<T> result = null;
            if (!string.IsNullOrEmpty(entityPath))
            {
                var entity = this.Find(entityPath);

                if (entity != null)
                {
                    result = entity.FindComponents<T>(isExactType);
                }
            }

            return result;
        }

        /// <summary>
        ///  Finds all the entities that contains the specified tag.
        /// </summary>
        /// <param name="tag">The tag to search</param>
        /// <returns>
        /// Entities filtered by tag
        /// </returns>
        /// <exception cref="System.ArgumentNullException">name</exception>
        public IEnumerable<Entity> FindAllByTag(string tag)
        {
            if (string.IsNullOrEmpty(tag))
            {
                // The reported parameter name is "name", not "tag".
                throw new ArgumentNullException("name");
            }

            // A snapshot, so callers may remove the entities they find while going through them.
            return this.AllEntities.Where(e => e.Tag == tag).ToList();
        }

        /// <summary>
        /// Removes the entity from this manager and destroy it.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <exception cref="System.InvalidOperationException">EntityManager is detached</exception>
        /// <exception cref="System.ArgumentNullException">entity</exception>
        public virtual bool Remove(Entity entity)
        {
            if (!this.IsAttached)
            {
                throw new InvalidOperationException("EntityManager is detached");
            }

            _ = entity ?? throw new ArgumentNullException(nameof(entity));

            bool removed;
            // Roots are removed here and destroyed; children are handed to their parent, which
            // performs the removal.
            if (entity.Parent == null)
            {
                removed = this.EntityIdDictionary.Remove(entity.Id);
                this.EntitiesList.Remove(entity);

                // Destroyed only when it was actually a root of this manager, so an unknown root
                // is left untouched.
                if (removed)
                {
                    this.InternalDestroyEntity(entity);
                }
            }
            else
            {
                removed = entity.Parent.RemoveChild(entity.Id) != null;
            }

            return removed;
        }

        /// <summary>
        /// Removes the entity from this manager and detach it.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <exception cref="System.InvalidOperationException">EntityManager is detached</exception>
        /// <exception cref="System.ArgumentNullException">entity</exception>
        public bool Detach(Entity entity)
        {
            if (!this.IsAttached)
            {
                throw new InvalidOperationException("EntityManager is detached");
            }

            _ = entity ?? throw new ArgumentNullException(nameof(entity));

            bool removed;
            if (entity.Parent == null)
            {
                removed = this.EntityIdDictionary.Remove(entity.Id);
                this.EntitiesList.Remove(entity);
                // Unlike Remove, detach runs even when the entity was not in the dictionary.
                this.InternalDetachEntity(entity);
            }
            else
            {
                removed = entity.Parent.DetachChild(entity) != null;
            }

            return removed;
        }

        /// <summary>
        /// Notifies the tag changed.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="oldTag">The old tag.</param>
        /// <param name="newTag">The new tag.</param>
        internal void NotifyTagChanged(Entity entity, string oldTag, string newTag)
        {
            // Only cached tag collections are updated; tags nobody has requested yet are seeded
            // from scratch when first requested.
            if (!string.IsNullOrEmpty(oldTag) && this.TagCollections.TryGetValue(oldTag, out EntityTagCollection tagCollection))
            {
                tagCollection.RemoveEntity(entity);
            }

            if (!string.IsNullOrEmpty(newTag) && this.TagCollections.TryGetValue(newTag, out EntityTagCollection newTagCollection))
            {
                newTagCollection.AddEntity(entity);
            }
        }

        private void InternalAdd(Entity entity, bool activateEntity)
        {
            _ = entity ?? throw new ArgumentNullException(nameof(entity));

            if (entity.IsDestroyed)
            {
                throw new InvalidOperationException(string.Format("Entity \"{0}\" has already been destroyed.", entity.Name));
            }

            if (entity.Parent != null)
            {
                throw new InvalidOperationException(string.Format("Entity \"{0}\" has already been assigned to another entity.", entity.Name));
            }

            // Ids must be unique among roots; a duplicate throws before any state changes.
            if (this.EntityIdDictionary.ContainsKey(entity.Id))
            {
                throw new InvalidOperationException(string.Format("An entity with the same id is already contained on the entity manager (\"{0}\").", entity.Id));
            }

            // Loaded before registration so that the entity's children are in place when
            // RegisterEntity walks the hierarchy.
            entity.Load();

            this.EntityIdDictionary.Add(entity.Id, entity);
            this.EntitiesList.Add(entity);

            // The manager reference is set before registration and activation so that components
            // see this manager during attach.
            entity.RefreshEntityManager(this);
            this.RegisterEntity(entity);

            // Bulk Add passes false here so it can activate all entities itself afterwards.
            if (this.IsActivated && activateEntity)
            {
                this.InternalActivateEntity(entity);
            }

            this.FireEntityAdded(entity);
        }

        /// <summary>
        /// Called when [activated].
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();

            foreach (var entity in this.EntitiesList)
            {
                this.InternalActivateEntity(entity);
            }
        }

        private void InternalActivateEntity(Entity entity, bool start = true)
        {
            // Handlers are subscribed only when attach succeeds, matching the unsubscription in
            // the destroy and detach paths.
            if (entity.IsLoaded && entity.Attach())
            {
                entity.CheckValidName += this.OnCheckValidName;
                entity.NameChanged += this.OnNameChanged;

                if (entity.IsEnabled)
                {
                    entity.Activate();

                    // Started immediately only when the manager itself has already started;
                    // otherwise Start handles it later.
                    if (entity.IsActivated && this.IsStarted && start)
                    {
                        entity.BaseStart();
                    }
                }
            }
        }

        /// <summary>
        /// Start this instance.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            foreach (var entity in this.EntitiesList)
            {
                if (entity.IsActivated)
                {
                    entity.BaseStart();
                }
            }
        }

        private void InternalDestroyEntity(Entity entity)
        {
            entity.CheckValidName -= this.OnCheckValidName;
            entity.NameChanged -= this.OnNameChanged;

            // The detach notification is sent before the state is forced to Destroyed.
            // NotifyEntityDetached stops early for destroyed entities, so this order is what
            // clears the tags and children.
            this.NotifyEntityDetached(entity);
            entity.ForceState(AttachableObjectState.Destroyed, false);
            entity.RefreshEntityManager(null);
        }

        private void InternalDetachEntity(Entity entity)
        {
            entity.CheckValidName -= this.OnCheckValidName;
            entity.NameChanged -= this.OnNameChanged;

            // Here the state is forced first, but Detached is not Destroyed, so the tag and child
            // cleanup still runs.
            entity.ForceState(AttachableObjectState.Detached, false);
            this.NotifyEntityDetached(entity);

            entity.RefreshEntityManager(null);
        }

        private void OnNameChanged(object sender, NameEventArgs e)
        {
        }

        private void OnCheckValidName(object sender, ValidNameEventArgs e)
        {
        }

        /// <summary>
        /// Called when [detached].
        /// </summary>
        protected override void OnDetached()
        {
            base.OnDetached();
            // Destroys every root; EntitiesList is cleared after this loop rather than during it.
            foreach (var entity in this.EntityIdDictionary.Values)
            {
                this.InternalDestroyEntity(entity);
            }

            this.EntityIdDictionary.Clear();
            this.EntitiesList.Clear();
        }

        internal void RegisterEntity(Entity addedEntity)
        {
            this.AllEntitiesDictionary[addedEntity.Id] = addedEntity;

            // A tagged entity joins its tag collection here, as NotifyEntityDetached takes it out.
            if (!string.IsNullOrEmpty(addedEntity.Tag) && this.TagCollections.TryGetValue(addedEntity.Tag, out EntityTagCollection tagCollection))
            {
                tagCollection.AddEntity(addedEntity);
            }

            // Breadth-first walk over all descendants, so children at any depth are indexed. The
            // indexer overwrites existing entries instead of throwing on duplicates.
            var queue = new Queue<Entity>();

            foreach (var childEntity in addedEntity.ChildEntities)
            {
                queue.Enqueue(childEntity);

                while (queue.Count > 0)
                {
                    var toRegisterEntity = queue.Dequeue();

                    foreach (var childToRegisterEntity in toRegisterEntity.ChildEntities)
                    {
                        queue.Enqueue(childToRegisterEntity);
                    }

                    this.AllEntitiesDictionary[toRegisterEntity.Id] = toRegisterEntity;
                }
            }
        }

        internal void FireEntityAdded(Entity newEntity)
        {
            this.EntityAdded?.Invoke(this, newEntity);
        }

        internal void NotifyEntityDetached(Entity detachedEntity)
        {
            // The entity's own entry is removed even when it is already destroyed.
            this.AllEntitiesDictionary.Remove(detachedEntity.Id);

            //// Destroy event fired already 

            if (detachedEntity.IsDestroyed)
            {
                return;
            }

            // Remove from tag collections
            if (!string.IsNullOrEmpty(detachedEntity.Tag) && this.TagCollections.TryGetValue(detachedEntity.Tag, out EntityTagCollection tagCollection))
            {
                tagCollection.RemoveEntity(detachedEntity);
            }

            // Remove all the childs from the AllEntitiesDictionary
            var queue = new Queue<Entity>();

            foreach (var childEntity in detachedEntity.ChildEntities)
            {
                queue.Enqueue(childEntity);

                while (queue.Count > 0)
                {
                    var toRemoveEntity = queue.Dequeue();

                    foreach (var childToRemoveEntity in toRemoveEntity.ChildEntities)
                    {
                        queue.Enqueue(childToRemoveEntity);
                    }

                    this.AllEntitiesDictionary.Remove(toRemoveEntity.Id);
                }
            }

            this.EntityDetached?.Invoke(this, detachedEntity);
        }

        /// <summary>
        /// Gets the entity tag collection. Entities with the same tag, are collect for a faster access
        /// </summary>
        public class EntityTagCollection : DisposableObject
        {
            /// <summary>
            /// The entity
            /// </summary>
            public readonly string Tag;

            /// <summary>
            /// Gets the entities.
            /// </summary>
            public IEnumerable<Entity> Entities
            {
                get
                {
                    return this.entities;
                }
            }

            /// <summary>
            /// The list allows duplicates; AddEntity does no membership check.
            /// </summary>
            private readonly List<Entity> entities;

            /// <summary>
            /// Occurs when [on entity added].
            /// </summary>
            public event EventHandler<Entity> OnEntityAdded;

            /// <summary>
            /// Occurs when [on entity removed].
            /// </summary>
            public event EventHandler<Entity> OnEntityRemoved;

            /// <summary>
            /// Initializes a new instance of the <see cref="EntityTagCollection"/> class.
            /// </summary>
            /// <param name="tag">The tag.</param>
            /// <exception cref="System.ArgumentException">tag is null or empty</exception>
            public EntityTagCollection(string tag)
            {
                if (string.IsNullOrEmpty(tag))
                {
                    throw new ArgumentException("tag is null or empty");
                }

                this.Tag = tag;
                this.entities = new List<Entity>();
            }

            internal void AddEntity(Entity entity)
            {
                this.entities.Add(entity);

                this.OnEntityAdded?.Invoke(this, entity);
            }

            internal void RemoveEntity(Entity entity)
            {
                // The removed event fires only when the entity was actually present.
                if (this.entities.Remove(entity))
                {
                    this.OnEntityRemoved?.Invoke(this, entity);
                }
            }

            /// <summary>
            /// Destroys this instance.
            /// </summary>
            protected override void Destroy()
            {
                this.entities.Clear();
            }
        }
    }
}
