using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evergine.Common.Attributes;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;

namespace Evergine.Framework
{
    /// <summary>
    /// A node of the scene: it holds components and child entities, and drives their life cycle.
    /// </summary>
    public class Entity : PrefabInstanceObject
    {
        /// <summary>
        /// The separator of the names in an entity path.
        /// </summary>
        public const string PathSeparatorString = ".";

        private static int defaultNameCounter;

        private readonly List<Component> components = new List<Component>();

        private string name;

        private string tag;

        private EntityManager entityManager;

        /// <summary>
        /// The children of this entity, in order.
        /// </summary>
        internal readonly List<Entity> ChildList = new List<Entity>();

        /// <summary>
        /// Occurs before the name changes; a handler may refuse the new name.
        /// </summary>
        public event EventHandler<ValidNameEventArgs> CheckValidName;

        /// <summary>
        /// Occurs when the name has changed.
        /// </summary>
        public event EventHandler<NameEventArgs> NameChanged;

        /// <summary>
        /// Occurs when a child has been added.
        /// </summary>
        public event EventHandler<Entity> ChildAdded;

        /// <summary>
        /// Occurs when a child has been detached or removed.
        /// </summary>
        public event EventHandler<Entity> ChildDetached;

        /// <summary>
        /// Occurs when the order of a child has changed.
        /// </summary>
        public event EventHandler<Entity> ChildOrderChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="Entity"/> class with a default name.
        /// </summary>
        public Entity()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Entity"/> class.
        /// </summary>
        /// <param name="name">The name; a default one when null or empty.</param>
        public Entity(string name)
        {
            this.name = string.IsNullOrEmpty(name) ? NextDefaultName() : name;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get => this.name;
            set
            {
                if (this.name == value)
                {
                    return;
                }

                var check = new ValidNameEventArgs(this.name, value);
                this.CheckValidName?.Invoke(this, check);
                if (!check.IsValid)
                {
                    throw new InvalidOperationException($"The name \"{value}\" is not valid for the entity \"{this.name}\".");
                }

                var old = this.name;
                this.name = value;
                this.NameChanged?.Invoke(this, new NameEventArgs(old, value));
            }
        }

        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        public string Tag
        {
            get => this.tag;
            set
            {
                if (this.tag != value)
                {
                    var old = this.tag;
                    this.tag = value;
                    this.entityManager?.NotifyTagChanged(this, old, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this entity is static.
        /// </summary>
        public bool IsStatic { get; set; }

        /// <summary>
        /// Gets or sets the hide flags.
        /// </summary>
        [IgnoreEvergine]
        public HideFlags Flags { get; set; }

        /// <summary>
        /// Gets the parent entity.
        /// </summary>
        [IgnoreEvergine]
        public Entity Parent { get; private set; }

        /// <summary>
        /// Gets the entity manager holding this entity.
        /// </summary>
        [IgnoreEvergine]
        public EntityManager EntityManager => this.entityManager;

        /// <summary>
        /// Gets the scene of this entity.
        /// </summary>
        [IgnoreEvergine]
        public Scene Scene => this.entityManager?.Scene;

        /// <summary>
        /// Gets the components.
        /// </summary>
        public IEnumerable<Component> Components => this.components;

        /// <summary>
        /// Gets the children.
        /// </summary>
        public IEnumerable<Entity> ChildEntities => this.ChildList;

        /// <summary>
        /// Gets the number of children.
        /// </summary>
        public int NumChildren => this.ChildList.Count;

        /// <summary>
        /// Gets the path of names from the root entity.
        /// </summary>
        public string EntityPath => this.Parent == null ? this.name : this.Parent.EntityPath + PathSeparatorString + this.name;

        /// <inheritdoc/>
        protected internal override bool ShouldBeActivated => base.ShouldBeActivated && (this.Parent?.ShouldBeActivated ?? true);

        /// <summary>
        /// Gives the next default entity name.
        /// </summary>
        /// <returns>A new name.</returns>
        public static string NextDefaultName()
        {
            return "entity" + System.Threading.Interlocked.Increment(ref defaultNameCounter);
        }

        #region Components

        /// <summary>
        /// Adds a component.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <returns>This entity.</returns>
        public Entity AddComponent(Component component)
        {
            _ = component ?? throw new ArgumentNullException(nameof(component));

            if (this.components.Contains(component))
            {
                return this;
            }

            var type = component.GetType();
            if (type.GetCustomAttribute<AllowMultipleInstances>(true) == null && this.components.Any(c => c.GetType() == type))
            {
                throw new InvalidOperationException($"The entity \"{this.name}\" already has a component of type {type.Name}.");
            }

            this.components.Add(component);

            if (this.IsAttached)
            {
                this.AttachComponent(component);
            }

            return this;
        }

        /// <summary>
        /// Removes and destroys a component.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <returns>This entity.</returns>
        public Entity RemoveComponent(Component component)
        {
            if (component != null && this.components.Remove(component))
            {
                component.Destroy();
            }

            return this;
        }

        /// <summary>
        /// Removes and destroys the components of a type.
        /// </summary>
        /// <param name="type">The exact type.</param>
        /// <returns>This entity.</returns>
        public Entity RemoveComponent(Type type)
        {
            foreach (var component in this.components.Where(c => c.GetType() == type).ToList())
            {
                this.RemoveComponent(component);
            }

            return this;
        }

        /// <summary>
        /// Removes and destroys the components of a type.
        /// </summary>
        /// <typeparam name="T">The exact type.</typeparam>
        /// <returns>This entity.</returns>
        public Entity RemoveComponent<T>()
            where T : Component
        {
            return this.RemoveComponent(typeof(T));
        }

        /// <summary>
        /// Finds the first component of a type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="isExactType">False to accept derived types.</param>
        /// <param name="tag">When set, the entity must have this tag.</param>
        /// <returns>The component or null.</returns>
        public Component FindComponent(Type type, bool isExactType = true, string tag = null)
        {
            return this.FindComponents(type, isExactType, tag).FirstOrDefault();
        }

        /// <summary>
        /// Finds the first component of a type.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="isExactType">False to accept derived types.</param>
        /// <param name="tag">When set, the entity must have this tag.</param>
        /// <returns>The component or null.</returns>
        public T FindComponent<T>(bool isExactType = true, string tag = null)
            where T : Component
        {
            return (T)this.FindComponent(typeof(T), isExactType, tag);
        }

        /// <summary>
        /// Finds the components of a type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="isExactType">False to accept derived types.</param>
        /// <param name="tag">When set, the entity must have this tag.</param>
        /// <returns>The components.</returns>
        public IEnumerable<Component> FindComponents(Type type, bool isExactType = true, string tag = null)
        {
            if (!string.IsNullOrEmpty(tag) && this.tag != tag)
            {
                return Enumerable.Empty<Component>();
            }

            return this.components.Where(c => isExactType ? c.GetType() == type : type.IsAssignableFrom(c.GetType())).ToList();
        }

        /// <summary>
        /// Finds the components of a type.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="isExactType">False to accept derived types.</param>
        /// <param name="tag">When set, the entity must have this tag.</param>
        /// <returns>The components.</returns>
        public IEnumerable<T> FindComponents<T>(bool isExactType = true, string tag = null)
            where T : Component
        {
            return this.FindComponents(typeof(T), isExactType, tag).Cast<T>();
        }

        /// <summary>
        /// Finds the first component of a type in this entity and its descendants.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="isExactType">False to accept derived types.</param>
        /// <param name="tag">When set, the entity holding it must have this tag.</param>
        /// <param name="skipOwner">True to search the descendants only.</param>
        /// <param name="isRecursive">False to search the direct children only.</param>
        /// <returns>The component or null.</returns>
        public T FindComponentInChildren<T>(bool isExactType = true, string tag = null, bool skipOwner = false, bool isRecursive = true)
            where T : Component
        {
            return this.FindComponentsInChildren<T>(isExactType, tag, skipOwner, isRecursive).FirstOrDefault();
        }

        /// <summary>
        /// Finds the first component of a type in this entity and its descendants.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="isExactType">False to accept derived types.</param>
        /// <param name="tag">When set, the entity holding it must have this tag.</param>
        /// <param name="skipOwner">True to search the descendants only.</param>
        /// <param name="isRecursive">False to search the direct children only.</param>
        /// <returns>The component or null.</returns>
        public Component FindComponentInChildren(Type type, bool isExactType = true, string tag = null, bool skipOwner = false, bool isRecursive = true)
        {
            return this.FindComponentsInChildren(type, isExactType, tag, skipOwner, isRecursive).FirstOrDefault();
        }

        /// <summary>
        /// Finds the components of a type in this entity and its descendants (breadth first).
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="isExactType">False to accept derived types.</param>
        /// <param name="tag">When set, the entity holding it must have this tag.</param>
        /// <param name="skipOwner">True to search the descendants only.</param>
        /// <param name="isRecursive">False to search the direct children only.</param>
        /// <returns>The components.</returns>
        public IEnumerable<T> FindComponentsInChildren<T>(bool isExactType = true, string tag = null, bool skipOwner = false, bool isRecursive = true)
            where T : Component
        {
            return this.FindComponentsInChildren(typeof(T), isExactType, tag, skipOwner, isRecursive).Cast<T>();
        }

        /// <summary>
        /// Finds the components of a type in this entity and its descendants (breadth first).
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="isExactType">False to accept derived types.</param>
        /// <param name="tag">When set, the entity holding it must have this tag.</param>
        /// <param name="skipOwner">True to search the descendants only.</param>
        /// <param name="isRecursive">False to search the direct children only.</param>
        /// <returns>The components.</returns>
        public IEnumerable<Component> FindComponentsInChildren(Type type, bool isExactType = true, string tag = null, bool skipOwner = false, bool isRecursive = true)
        {
            var result = new List<Component>();
            if (!skipOwner)
            {
                result.AddRange(this.FindComponents(type, isExactType, tag));
            }

            var queue = new Queue<Entity>(this.ChildList);
            while (queue.Count > 0)
            {
                var child = queue.Dequeue();
                result.AddRange(child.FindComponents(type, isExactType, tag));
                if (isRecursive)
                {
                    foreach (var grandChild in child.ChildList)
                    {
                        queue.Enqueue(grandChild);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the first component of a type in this entity and its ancestors.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="isExactType">False to accept derived types.</param>
        /// <param name="tag">When set, the entity holding it must have this tag.</param>
        /// <param name="skipOwner">True to search the ancestors only.</param>
        /// <returns>The component or null.</returns>
        public Component FindComponentInParents(Type type, bool isExactType = true, string tag = null, bool skipOwner = false)
        {
            for (var entity = skipOwner ? this.Parent : this; entity != null; entity = entity.Parent)
            {
                var component = entity.FindComponent(type, isExactType, tag);
                if (component != null)
                {
                    return component;
                }
            }

            return null;
        }

        private void AttachComponent(Component component)
        {
            // A component whose required bindings can not be resolved stays in the list, detached.
            if (component.Attach(this))
            {
                component.Activate();
                if (this.IsStarted)
                {
                    component.BaseStart();
                }
            }
        }

        #endregion

        #region Children

        /// <summary>
        /// Adds a child entity.
        /// </summary>
        /// <param name="child">The child.</param>
        /// <returns>This entity.</returns>
        public Entity AddChild(Entity child)
        {
            _ = child ?? throw new ArgumentNullException(nameof(child));

            if (child.Parent != null)
            {
                throw new InvalidOperationException($"Entity \"{child.Name}\" has already been assigned to another entity.");
            }

            if (child.IsDestroyed)
            {
                throw new InvalidOperationException($"Entity \"{child.Name}\" has already been destroyed.");
            }

            child.Parent = this;
            this.ChildList.Add(child);

            if (this.entityManager != null)
            {
                child.RefreshEntityManager(this.entityManager);
                this.entityManager.RegisterEntity(child);
            }

            child.RefreshParentTransform();

            if (this.IsAttached)
            {
                child.Load();
                if (child.Attach())
                {
                    child.Activate();
                    if (this.IsStarted)
                    {
                        child.BaseStart();
                    }
                }
            }

            this.ChildAdded?.Invoke(this, child);
            return this;
        }

        /// <summary>
        /// Finds a child by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="isRecursive">True to search all descendants.</param>
        /// <returns>The child or null.</returns>
        public Entity FindChild(Guid id, bool isRecursive = false)
        {
            return this.FindChild(e => e.Id == id, isRecursive);
        }

        /// <summary>
        /// Finds a child by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="isRecursive">True to search all descendants.</param>
        /// <returns>The child or null.</returns>
        public Entity FindChild(string name, bool isRecursive = false)
        {
            return this.FindChild(e => e.Name == name, isRecursive);
        }

        /// <summary>
        /// Finds an entity of the scene by its path.
        /// </summary>
        /// <param name="entityPath">The entity path.</param>
        /// <returns>The entity, or null when not found or when this entity is in no scene.</returns>
        public Entity Find(string entityPath)
        {
            return this.entityManager?.IsAttached == true ? this.entityManager.Find(entityPath) : null;
        }

        /// <summary>
        /// Gets a direct child by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="child">The child found.</param>
        /// <returns>True when found.</returns>
        public bool TryGetChildById(Guid id, out Entity child)
        {
            child = this.ChildList.FirstOrDefault(e => e.Id == id);
            return child != null;
        }

        /// <summary>
        /// Removes and destroys a child.
        /// </summary>
        /// <param name="child">The child.</param>
        /// <returns>The child removed, or null.</returns>
        public Entity RemoveChild(Entity child)
        {
            if (child == null || !this.ChildList.Contains(child))
            {
                return null;
            }

            this.InternalDetachChild(child, true);
            return child;
        }

        /// <summary>
        /// Removes and destroys a child.
        /// </summary>
        /// <param name="id">The child id.</param>
        /// <returns>The child removed, or null.</returns>
        public Entity RemoveChild(Guid id)
        {
            return this.TryGetChildById(id, out var child) ? this.RemoveChild(child) : null;
        }

        /// <summary>
        /// Removes and destroys a child.
        /// </summary>
        /// <param name="name">The child name.</param>
        /// <returns>The child removed, or null.</returns>
        public Entity RemoveChild(string name)
        {
            return this.RemoveChild(this.ChildList.FirstOrDefault(e => e.Name == name));
        }

        /// <summary>
        /// Detaches a child, keeping it alive so it can be added elsewhere.
        /// </summary>
        /// <param name="child">The child.</param>
        /// <returns>The child detached, or null.</returns>
        public Entity DetachChild(Entity child)
        {
            if (child == null || !this.ChildList.Contains(child))
            {
                return null;
            }

            this.InternalDetachChild(child, false);
            return child;
        }

        /// <summary>
        /// Detaches a child, keeping it alive so it can be added elsewhere.
        /// </summary>
        /// <param name="id">The child id.</param>
        /// <returns>The child detached, or null.</returns>
        public Entity DetachChild(Guid id)
        {
            return this.TryGetChildById(id, out var child) ? this.DetachChild(child) : null;
        }

        /// <summary>
        /// Fires the child order changed event.
        /// </summary>
        /// <param name="child">The child moved.</param>
        internal void FireChildOrderChangedEvent(Entity child)
        {
            this.ChildOrderChanged?.Invoke(this, child);
        }

        private Entity FindChild(Func<Entity, bool> match, bool isRecursive)
        {
            foreach (var child in this.ChildList)
            {
                if (match(child))
                {
                    return child;
                }
            }

            if (isRecursive)
            {
                foreach (var child in this.ChildList)
                {
                    var found = child.FindChild(match, true);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        private void InternalDetachChild(Entity child, bool destroy)
        {
            child.ForceState(AttachableObjectState.Detached, false);
            this.ChildList.Remove(child);
            this.entityManager?.NotifyEntityDetached(child);
            child.Parent = null;
            child.RefreshEntityManager(null);
            child.RefreshParentTransform();

            if (destroy)
            {
                child.Destroy();
            }

            this.ChildDetached?.Invoke(this, child);
        }

        private void RefreshParentTransform()
        {
            foreach (var transform in this.components.OfType<Transform3D>())
            {
                transform.RefreshParentTransform();
            }
        }

        #endregion

        #region Life cycle

        /// <summary>
        /// Sets the entity manager of this entity and its descendants.
        /// </summary>
        /// <param name="manager">The manager, or null.</param>
        internal void RefreshEntityManager(EntityManager manager)
        {
            this.entityManager = manager;
            foreach (var child in this.ChildList)
            {
                child.RefreshEntityManager(manager);
            }
        }

        /// <inheritdoc/>
        internal override bool Attach()
        {
            if (this.IsAttached)
            {
                return true;
            }

            if (!base.Attach())
            {
                return false;
            }

            foreach (var component in this.components.ToList())
            {
                component.Attach(this);
            }

            foreach (var child in this.ChildList.ToList())
            {
                child.Attach();
            }

            return true;
        }

        /// <inheritdoc/>
        internal override void Activate()
        {
            base.Activate();
            if (this.IsActivated)
            {
                foreach (var component in this.components.ToList())
                {
                    component.Activate();
                }

                foreach (var child in this.ChildList.ToList())
                {
                    child.Activate();
                }
            }
        }

        /// <inheritdoc/>
        internal override void BaseStart()
        {
            base.BaseStart();
            if (this.IsActivated)
            {
                foreach (var component in this.components.ToList())
                {
                    component.BaseStart();
                }

                foreach (var child in this.ChildList.ToList())
                {
                    child.BaseStart();
                }
            }
        }

        /// <inheritdoc/>
        internal override void Deactivate()
        {
            foreach (var child in this.ChildList.ToList())
            {
                child.Deactivate();
            }

            foreach (var component in this.components.ToList())
            {
                component.Deactivate();
            }

            base.Deactivate();
        }

        /// <inheritdoc/>
        internal override void Detach()
        {
            // The whole tree is deactivated before any part is detached, as AttachableObject.Detach
            // does, so no active component hears from a detached one.
            this.Deactivate();

            foreach (var child in this.ChildList.ToList())
            {
                child.Detach();
            }

            foreach (var component in this.components.ToList())
            {
                component.Detach();
            }

            base.Detach();
        }

        /// <inheritdoc/>
        public override void Destroy()
        {
            if (this.IsDestroyed)
            {
                return;
            }

            this.Detach();

            foreach (var child in this.ChildList.ToList())
            {
                child.Destroy();
            }

            foreach (var component in this.components.ToList())
            {
                component.Destroy();
            }

            base.Destroy();
        }

        /// <inheritdoc/>
        internal override void RefreshIsEnabled()
        {
            if (this.ShouldBeActivated)
            {
                this.Activate();
                if (this.entityManager != null && this.entityManager.IsStarted)
                {
                    this.BaseStart();
                }
            }
            else
            {
                this.Deactivate();
            }
        }

        #endregion

        /// <inheritdoc/>
        public override string ToString() => this.name;
    }
}
