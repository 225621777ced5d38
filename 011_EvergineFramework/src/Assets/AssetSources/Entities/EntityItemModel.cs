namespace Evergine.Framework.Assets.AssetSources.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Evergine.Common.Attributes;

    /// <summary>
    /// Represents an <see cref="Entity"/>.
    /// </summary>
    public class EntityItemModel : SceneItemModel
    {
        /// <summary>
        /// The entity name.
        /// </summary>
        protected string name;

        /// <summary>
        /// The entity is enabled.
        /// </summary>
        protected bool isEnabled;

        /// <summary>
        /// The entity is static.
        /// </summary>
        protected bool isStatic;

        /// <summary>
        /// The entity tag.
        /// </summary>
        protected string tag;

        /// <summary>
        /// The entity is serializable.
        /// </summary>
        protected bool isSerializable;

        /// <summary>
        /// Gets or sets Name.
        /// </summary>
        [EvergineMember(0)]
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;

                // Keeps the live entity in step once it exists. Before recreation only the backing
                // field changes.
                if (this.entity != null)
                {
                    this.entity.Name = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets IsEnabled.
        /// </summary>
        [EvergineMember(2)]
        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                this.isEnabled = value;

                // Keeps the live entity in step once it exists. Before recreation only the backing
                // field changes.
                if (this.entity != null)
                {
                    this.entity.IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets IsStatic.
        /// </summary>
        [EvergineMember(4)]
        public bool IsStatic
        {
            get
            {
                return this.isStatic;
            }

            set
            {
                this.isStatic = value;

                // Keeps the live entity in step once it exists. Before recreation only the backing
                // field changes.
                if (this.entity != null)
                {
                    this.entity.IsStatic = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets Tag.
        /// </summary>
        [EvergineMember(1)]
        public string Tag
        {
            get
            {
                return this.tag;
            }

            set
            {
                this.tag = value;

                // Keeps the live entity in step once it exists. Before recreation only the backing
                // field changes.
                if (this.entity != null)
                {
                    this.entity.Tag = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets Components.
        /// </summary>
        [EvergineMember(7)]
        public List<Component> Components { get; set; }

        /// <summary>
        /// Gets or sets Children.
        /// </summary>
        [EvergineMember(8)]
        public List<SceneItemModel> Children { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityItemModel"/> class.
        /// </summary>
        public EntityItemModel()
        {
            this.Components = new List<Component>();
            this.Children = new List<SceneItemModel>();
            // New entities start enabled. Without this the bool default would leave them disabled.
            this.isEnabled = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityItemModel"/> class.
        /// </summary>
        /// <param name="entity">The <see cref="Entity"/>.</param>
        /// <param name="maintainPrefabs">Keep <see cref="PrefabInstance"/> inside instance.</param>
        public EntityItemModel(Entity entity, bool maintainPrefabs = true)
        {
            // Goes through the property setter, so the captured entity becomes the live one, and
            // reading Entity later does not rebuild it.
            this.Entity = entity;
            this.id = entity.Id;
            this.name = entity.Name;
            this.isEnabled = entity.IsEnabled;
            this.isStatic = entity.IsStatic;
            this.tag = entity.Tag;
            // Null when the entity has no component list. RecreateEntity and Clean iterate this
            // list, so they expect it to be non-null.
            this.Components = entity.Components?.ToList();

            // With maintainPrefabs, a child that is a prefab root stays a PrefabInstanceModel.
            // Otherwise the whole subtree is flattened into plain entity models. Children flagged
            // DontSave are never captured.
            if (maintainPrefabs)
            {
                this.Children = entity.ChildEntities
                                      .Where(e => !e.Flags.HasFlag(HideFlags.DontSave))
                                      .Select(e => SceneItemModel.GetSceneItem(e))
                                      .ToList();
            }
            else
            {
                this.Children = entity.ChildEntities
                                      .Where(e => !e.Flags.HasFlag(HideFlags.DontSave))
                                      .Select(e => (SceneItemModel)new EntityItemModel(e, maintainPrefabs))
                                      .ToList();
            }
        }

        /// <inheritdoc/>
        public override void RecreateEntity()
        {
            // Recreate Entity
            this.entity = new Entity()
            {
                Name = this.name,
                IsStatic = this.isStatic,
                IsEnabled = this.isEnabled,
                Tag = this.tag,
                Id = this.id,
            };

            // Components go in before children. Each child's Entity getter may rebuild that child
            // on demand.
            foreach (var component in this.Components)
            {
                this.Entity.AddComponent(component);
            }

            foreach (var child in this.Children)
            {
                this.Entity.AddChild(child.Entity);
            }

            // Raises Recreated only after the entity, its components and its children are all in
            // place.
            base.RecreateEntity();
        }

        /// <summary>
        /// Add Component to Entity.
        /// </summary>
        /// <remarks>First removes a component of the same type from its current owner.</remarks>
        /// <param name="c">Component.</param>
        public void AddComponent(Component c)
        {
            // Detaches the component's type from its previous owner so it is not attached to two
            // entities.
            if (c.Owner != null)
            {
                c.Owner.RemoveComponent(c.GetType());
            }

            this.Components.Add(c);
            // Reading Entity here rebuilds the entity if it was not yet created, and that rebuild
            // already adds every listed component.
            this.Entity.AddComponent(c);
        }

        /// <inheritdoc/>
        public override void Clean()
        {
            // Components and children are detached before the entity reference is dropped. The
            // next read of Entity then builds a fresh tree.
            foreach (var component in this.Components)
            {
                component.Detach();
            }

            foreach (var child in this.Children)
            {
                this.entity.DetachChild(child.Entity);
                child.Clean();
            }

            this.entity = null;
        }

        /// <summary>
        /// Remove Component from Entity.
        /// </summary>
        /// <param name="component">The component to remove.</param>
        public void RemoveComponent(Component component)
        {
            // Remove Component from Model
            if (component != null && this.Components.Contains(component))
            {
                this.Components.Remove(component);
            }

            // Remove Component from Entity
            this.Entity.RemoveComponent(component);
        }

        /// <summary>
        /// Adds a child <see cref="SceneItemModel"/> to the parent Entity.
        /// </summary>
        /// <param name="newChild">New child element.</param>
        /// <param name="order">Insertion order.</param>
        public virtual void AddChild(SceneItemModel newChild, int order = 0)
        {
            this.Children.Add(newChild);
            // With no live entity only the model list changes. RecreateEntity attaches the child
            // later.
            if (this.entity != null)
            {
                var newChildEntity = newChild.Entity;

                if (newChildEntity.Parent == null)
                {
                    this.entity.AddChild(newChild.Entity);
                }
                else
                {
                    // Nothing is done when the child already sits under this entity. Otherwise it
                    // is detached from its old parent first, so it never has two parents.
                    if (newChildEntity.Parent.Id != this.Id)
                    {
                        newChildEntity.Parent.DetachChild(newChild.Id);
                        this.entity.AddChild(newChild.Entity);
                    }
                }
            }
        }

        /// <summary>
        /// Detachs a child from its parent.
        /// </summary>
        /// <param name="childId">Child entity to detach.</param>
        public virtual void DetachChild(Guid childId)
        {
            // Unknown ids are ignored. The model list and the entity are then left unchanged.
            var element = this.Children.Where(c => c.Id == childId).FirstOrDefault();

            if (element != null)
            {
                this.Children.Remove(element);
                this.Entity.DetachChild(childId);
            }
        }

        /// <inheritdoc/>
        public override void RandomizeId()
        {
            // New ids go to this entity, its components and, recursively, its children. This lets
            // a copy coexist with its source in one scene.
            this.id = System.Guid.NewGuid();

            foreach (var c in this.Components)
            {
                c.Id = System.Guid.NewGuid();
            }

            foreach (var child in this.Children)
            {
                child.RandomizeId();
            }
        }
    }
}
