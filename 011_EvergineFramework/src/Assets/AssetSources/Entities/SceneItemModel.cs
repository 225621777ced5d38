namespace Evergine.Framework.Assets.AssetSources.Entities
{
    using System;

    /// <summary>
    /// Represents an object inside a <see cref="SceneModel"/>.
    /// </summary>
    public abstract class SceneItemModel
    {
        /// <summary>
        /// The path separator.
        /// </summary>
        protected const char PropertySeparator = '#';

        /// <summary>
        /// The identifier.
        /// </summary>
        protected Guid id;

        /// <summary>
        /// The entity implementation.
        /// </summary>
        protected Entity entity;

        /// <summary>
        /// Gets the relative entity path.
        /// </summary>
        public string EntityPath { get => this.entity.EntityPath; }

        /// <summary>
        /// Gets the state.
        /// </summary>
        public AttachableObjectState State => this.Entity.State;

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public Guid Id
        {
            get
            {
                return this.id;
            }

            set
            {
                this.id = value;
                if (this.entity != null)
                {
                    this.entity.Id = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether entity is recreated.
        /// </summary>
        public bool IsEntityRecreated => this.entity != null;

        /// <summary>
        /// Recreated event.
        /// </summary>
        public event EventHandler<SceneItemModel> Recreated;

        /// <summary>
        /// Gets or sets the Entity.
        /// </summary>
        public Entity Entity
        {
            get
            {
                // Reading Entity lazily rebuilds it. Any read of the property can therefore create
                // a whole entity tree.
                if (this.entity == null)
                {
                    this.RecreateEntity();
                }

                return this.entity;
            }

            protected set
            {
                this.entity = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SceneItemModel"/> class.
        /// </summary>
        public SceneItemModel()
        {
            // Every model starts with a fresh identifier unless one is assigned later.
            this.id = Guid.NewGuid();
        }

        /// <summary>
        /// Release all references.
        /// </summary>
        public abstract void Clean();

        /// <summary>
        /// Set default values.
        /// </summary>
        protected virtual void DefaultValues()
        {
            this.id = Guid.NewGuid();
        }

        /// <summary>
        /// Recreates the <see cref="Entity"/> from component and additional properties.
        /// </summary>
        public virtual void RecreateEntity()
        {
            this.Recreated?.Invoke(this, this);
        }

        /// <summary>
        /// Randomize entity identifiers.
        /// </summary>
        public abstract void RandomizeId();

        /// <summary>
        /// Get the SceneItemModel from entity.
        /// </summary>
        /// <param name="entity">Evergine entity.</param>
        /// <returns>SceneItem model.</returns>
        public static SceneItemModel GetSceneItem(Entity entity)
        {
            // Only a prefab's root element becomes a PrefabInstanceModel. Inner prefab elements
            // are captured as plain entity models.
            if (entity.PrefabSource != null && entity.PrefabSource.RawEntity.id == entity.PrefabElementId)
            {
                // Maintains the prefab reference in tooling
                return new PrefabInstanceModel(entity);
            }
            else
            {
                return new EntityItemModel(entity);
            }
        }
    }
}
