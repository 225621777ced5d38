using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using Typhoon.Features.ProgressiveRendering;

namespace Typhoon.Features.LimitBox
{
    /// <summary>
    /// Component that controls the limit box of a point cloud.
    /// </summary>
    public class LimitBoxComponent : Component
    {
                [BindComponent(isExactType: true)]
        private Transform3D transform3D;

        private Entity? targetEntity;
        /// <summary>
        /// Gets or sets the target entity of the limit box.
        /// The limit box size is updated according to the bounding box of the target entity. If the target entity is not a point cloud, the limit box is not updated.
        /// </summary>
        public Entity? TargetEntity
        {
            get => this.targetEntity;
            set
            {
                // A null value and the entity already targeted are ignored, so a cleared selection
                // keeps the box on the last cloud.
                if (this.targetEntity == value || value is null)
                {
                    return;
                }

                // Entities without a point cloud drawable or without a bounding box are ignored;
                // the box stays on the previous target and keeps its size.
                var drawable = value.FindComponent<PointCloudDrawable>();
                if (drawable is not null)
                {
                    var boundingBox = drawable.BoundingBox;
                    if (boundingBox is not null)
                    {
                        this.targetEntity = value;
                        this.transform3D.Position = boundingBox?.Center ?? new Vector3();
                        // The box spans the cloud's bounding box through scale alone, which relies
                        // on the drawn cube being unit sized around the origin.
                        this.transform3D.Scale = (boundingBox?.Max - boundingBox?.Min) ?? new Vector3();
                    }
                }
            }
        }

        internal LimitBoxState CurrentState { get; private set; } = LimitBoxState.None;

        /// <summary>
        /// Cycles None, then with handlers, then without handlers, then back to None; only a
        /// non-None state re-enables the owner, and disabling is left to the drawable.
        /// </summary>
        internal void NextState()
        {
            LimitBoxState next = this.CurrentState switch
            {
                LimitBoxState.None => LimitBoxState.LimitBoxWithHandlers,
                LimitBoxState.LimitBoxWithHandlers => LimitBoxState.LimitBoxWithoutHandlers,
                LimitBoxState.LimitBoxWithoutHandlers => LimitBoxState.None,
                _ => throw new System.InvalidOperationException(),
            };
            if (next != LimitBoxState.None)
            {
                this.Owner.IsEnabled = true;
            }

            this.CurrentState = next;
        }
    }
}
