using Evergine.Common.Attributes;
using System.Collections.Generic;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Marks an entity subtree as belonging to one LOD index of the nearest parent LODGroup.
    /// </summary>
    public class LODEntry : Component
    {
        private int lod;

        /// <summary>
        /// Gets or sets the LOD of the component.
        /// </summary>
        public int LOD
        {
            get => this.lod;

            set
            {
                if (this.lod != value)
                {
                    this.lod = value;
                    // A changed index regroups levels on the group's next pre-render.
                    this.lodGroup?.MarkLODGroupDirty();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the entity must be disabled with the LOD.
        /// </summary>
        public bool DisableEntity { get; set; }


        /// <summary>
        /// Gets or sets the list of drawables.
        /// </summary>
        [IgnoreEvergineAttribute]
        [DontRenderProperty]
        [BindComponent(isExactType: false, isRequired: false)]
        public List<Drawable> Drawables { get; set; }

        /// <summary>
        /// Gets or sets the list of base models.
        /// </summary>
        [IgnoreEvergineAttribute]
        [DontRenderProperty]
        [BindComponent(isExactType: false, isRequired: false)]
        public List<BaseModel> BaseModels { get; set; }

        protected override void Start()
        {
            base.Start();

            // The group re-collects its entries only when dirty, so a new entry must mark it.
            this.lodGroup?.MarkLODGroupDirty();
        }

        protected override void OnDetached()
        {
            // Marked before the base detach so the group is still bound.
            this.lodGroup?.MarkLODGroupDirty();
            base.OnDetached();
        }

        public void RefreshLOD(bool isEnabled)
        {
            // With DisableEntity the whole owner entity is toggled and its drawables are left
            // alone.
            if (this.DisableEntity)
            {
                 this.Owner.IsEnabled = isEnabled;
                 return;
            }

            // A null Drawables list makes the comparison false, so the loop is skipped.
            for (int i = 0; i < this.Drawables?.Count; i++)
            {
                this.Drawables[i].IsEnabled = isEnabled;
            }
        }

        [BindComponent(isRequired: true, source: BindComponentSource.Parents)]
        private LODGroup lodGroup;
    }
}
