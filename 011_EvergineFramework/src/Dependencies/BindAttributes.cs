using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Framework.Managers;

namespace Evergine.Framework
{
    /// <summary>
    /// Where a bound component is searched.
    /// </summary>
    public enum BindComponentSource
    {
        /// <summary>
        /// The owner entity.
        /// </summary>
        Owner,

        /// <summary>
        /// The owner entity and its descendants.
        /// </summary>
        Children,

        /// <summary>
        /// The descendants of the owner entity.
        /// </summary>
        ChildrenEntities,

        /// <summary>
        /// The owner entity and its ancestors.
        /// </summary>
        Parents,

        /// <summary>
        /// The ancestors of the owner entity.
        /// </summary>
        ParentsSkipOwner,

        /// <summary>
        /// Every entity of the scene.
        /// </summary>
        Scene,
    }

    /// <summary>
    /// Where a bound entity is searched.
    /// </summary>
    public enum BindEntitySource
    {
        /// <summary>
        /// Every entity of the scene.
        /// </summary>
        Scene,

        /// <summary>
        /// The ancestors of the owner entity.
        /// </summary>
        Parent,
    }

    /// <summary>
    /// Binds a field or property of a component to a component found from its owner.
    /// </summary>
    public class BindComponent : Dependencies.BindObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BindComponent"/> class.
        /// </summary>
        /// <param name="isExactType">False to accept derived types.</param>
        /// <param name="isRequired">Whether the component is not attached without it.</param>
        /// <param name="source">Where the component is searched.</param>
        /// <param name="tag">When set, the entity holding it must have this tag.</param>
        /// <param name="isRecursive">False to search the direct children only.</param>
        public BindComponent(bool isExactType = true, bool isRequired = true, BindComponentSource source = BindComponentSource.Owner, string tag = null, bool isRecursive = true)
            : base(isRequired)
        {
            this.IsExactType = isExactType;
            this.Source = source;
            this.Tag = tag;
            this.IsRecursive = isRecursive;
        }

        /// <summary>
        /// Gets a value indicating whether only the exact type is accepted.
        /// </summary>
        public bool IsExactType { get; }

        /// <summary>
        /// Gets the search source.
        /// </summary>
        public BindComponentSource Source { get; }

        /// <summary>
        /// Gets the tag filter.
        /// </summary>
        public string Tag { get; }

        /// <summary>
        /// Gets a value indicating whether the children search is recursive.
        /// </summary>
        public bool IsRecursive { get; }

        /// <inheritdoc/>
        public override object Resolve(DependencyObject instance, Type propertyType)
        {
            return this.ResolveCollection(instance, propertyType).FirstOrDefault();
        }

        /// <inheritdoc/>
        public override IEnumerable<object> ResolveCollection(DependencyObject instance, Type propertyType)
        {
            var owner = (instance as Component)?.Owner;
            if (owner == null)
            {
                return Enumerable.Empty<object>();
            }

            switch (this.Source)
            {
                case BindComponentSource.Owner:
                    return owner.FindComponents(propertyType, this.IsExactType, this.Tag);
                case BindComponentSource.Children:
                case BindComponentSource.ChildrenEntities:
                    return owner.FindComponentsInChildren(propertyType, this.IsExactType, this.Tag, this.Source == BindComponentSource.ChildrenEntities, this.IsRecursive);
                case BindComponentSource.Parents:
                case BindComponentSource.ParentsSkipOwner:
                    var found = owner.FindComponentInParents(propertyType, this.IsExactType, this.Tag, this.Source == BindComponentSource.ParentsSkipOwner);
                    return found != null ? new object[] { found } : Enumerable.Empty<object>();
                case BindComponentSource.Scene:
                    var entityManager = owner.Scene?.Managers.EntityManager;
                    return entityManager?.IsAttached == true ? entityManager.FindComponentsOfType(propertyType, this.IsExactType, this.Tag) : Enumerable.Empty<object>();
                default:
                    return Enumerable.Empty<object>();
            }
        }
    }

    /// <summary>
    /// Binds a field or property to a service of the application container.
    /// </summary>
    public class BindService : Dependencies.BindObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BindService"/> class.
        /// </summary>
        /// <param name="isRequired">Whether the object is not attached without it.</param>
        public BindService(bool isRequired = true)
            : base(isRequired)
        {
        }

        /// <inheritdoc/>
        public override object Resolve(DependencyObject instance, Type propertyType)
        {
            return Application.Current?.Container.Resolve(propertyType);
        }

        /// <inheritdoc/>
        public override IEnumerable<object> ResolveCollection(DependencyObject instance, Type propertyType)
        {
            return Application.Current?.Container.ResolveMany(propertyType) ?? Enumerable.Empty<object>();
        }
    }

    /// <summary>
    /// Binds a field or property to a manager of the scene.
    /// </summary>
    public class BindSceneManager : Dependencies.BindObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BindSceneManager"/> class.
        /// </summary>
        /// <param name="isRequired">Whether the object is not attached without it.</param>
        /// <param name="isExactType">False to accept derived types.</param>
        public BindSceneManager(bool isRequired = true, bool isExactType = true)
            : base(isRequired)
        {
            this.IsExactType = isExactType;
        }

        /// <summary>
        /// Gets a value indicating whether only the exact type is accepted.
        /// </summary>
        public bool IsExactType { get; }

        /// <inheritdoc/>
        public override object Resolve(DependencyObject instance, Type propertyType)
        {
            var managers = (instance as Component)?.Managers ?? (instance as SceneManager)?.Managers;
            return managers?.FindManager(propertyType, this.IsExactType);
        }

        /// <inheritdoc/>
        public override IEnumerable<object> ResolveCollection(DependencyObject instance, Type propertyType)
        {
            var managers = (instance as Component)?.Managers ?? (instance as SceneManager)?.Managers;
            return managers?.Where(m => this.IsExactType ? m.GetType() == propertyType : propertyType.IsAssignableFrom(m.GetType())) ?? Enumerable.Empty<object>();
        }
    }

    /// <summary>
    /// Binds a field or property to an entity found by tag.
    /// </summary>
    public class BindEntity : Dependencies.BindObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BindEntity"/> class.
        /// </summary>
        /// <param name="isRequired">Whether the object is not attached without it.</param>
        /// <param name="source">Where the entity is searched.</param>
        /// <param name="tag">The tag of the entity.</param>
        public BindEntity(bool isRequired = true, BindEntitySource source = BindEntitySource.Scene, string tag = null)
            : base(isRequired)
        {
            this.Source = source;
            this.Tag = tag;
        }

        /// <summary>
        /// Gets the search source.
        /// </summary>
        public BindEntitySource Source { get; }

        /// <summary>
        /// Gets the tag.
        /// </summary>
        public string Tag { get; }

        /// <inheritdoc/>
        public override object Resolve(DependencyObject instance, Type propertyType)
        {
            return this.ResolveCollection(instance, propertyType).FirstOrDefault();
        }

        /// <inheritdoc/>
        public override IEnumerable<object> ResolveCollection(DependencyObject instance, Type propertyType)
        {
            var owner = (instance as Component)?.Owner;
            if (owner == null)
            {
                return Enumerable.Empty<object>();
            }

            if (this.Source == BindEntitySource.Parent)
            {
                var result = new List<object>();
                for (var parent = owner.Parent; parent != null; parent = parent.Parent)
                {
                    if (string.IsNullOrEmpty(this.Tag) || parent.Tag == this.Tag)
                    {
                        result.Add(parent);
                    }
                }

                return result;
            }

            var entityManager = owner.Scene?.Managers.EntityManager;
            if (entityManager?.IsAttached != true || string.IsNullOrEmpty(this.Tag))
            {
                return Enumerable.Empty<object>();
            }

            return entityManager.FindAllByTag(this.Tag);
        }
    }
}
