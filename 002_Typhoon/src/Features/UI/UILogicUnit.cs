/*
 * Holds the scene components behind the toolbox buttons and carries out their actions. These cover
 * camera projection, grid and bounding-box visibility, framing the selected entity, and point
 * selection. The camera, grid and bounding-box members are found by tag, and the Is properties
 * read their live state.
 */
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.GaussianSplatting;
using Typhoon.Features.Camera3d;
using Typhoon.Features.Manipulation;
using Typhoon.Features.PointSelection;

namespace Typhoon.Features.UI
{
    public class UILogicUnit : Component
    {
        [BindComponent(source: BindComponentSource.Scene, tag: "MainCamera")]
        public Camera3DBehavior CameraBehavior;

        [BindEntity(tag: "Grid")]
        public Entity Grid;

        [BindComponent(source: BindComponentSource.Scene, tag: "BBoxDrawable")]
        public GenericBBoxDrawable BBoxDrawable;

        [BindSceneManager]
        private SceneEntitiesManager sceneManager;

        [BindComponent(source: BindComponentSource.Scene, tag: "Selector")]
        private SelectionSystem selectionSystem;

        public bool IsOrthogonalCameraEnabled => this.CameraBehavior.OrthoEnable;

        public bool IsGridEnabled => this.Grid.IsEnabled;

        /// <summary>
        /// Reads the bounding-box drawable's enabled flag, which SwitchBoundingBoxVisibility
        /// toggles.
        /// </summary>
        public bool IsBoundingBoxEnabled => this.BBoxDrawable.IsEnabled;

        public void CenterOnSelectedEntity()
        {
            // The box is transformed by the entity's world matrix before use; when there is no
            // box, nothing happens.
            var selectedEntityBb = this.sceneManager.GetSelectedEntityBBox();
            if (selectedEntityBb.HasValue)
            {
                var transform = this.sceneManager.SelectedEntity.FindComponent<Transform3D>();
                var bboxTransformed = Evergine.Mathematics.BoundingBox.Transform(selectedEntityBb.Value, transform.WorldTransform);

                this.CameraBehavior.CenterInBoundingBox(bboxTransformed);
            }
        }

        /// <summary>
        /// Builds the world-space box the same way as CenterOnSelectedEntity and passes it to
        /// OrbitAroundBoundingBox with 1f.
        /// </summary>
        public void OrbitAroundSelectedEntity()
        {
            var selectedEntityBb = this.sceneManager.GetSelectedEntityBBox();
            if (selectedEntityBb.HasValue)
            {
                var transform = this.sceneManager.SelectedEntity.FindComponent<Transform3D>();
                var bboxTransformed = Evergine.Mathematics.BoundingBox.Transform(selectedEntityBb.Value, transform.WorldTransform);

                this.CameraBehavior.OrbitAroundBoundingBox(bboxTransformed, 1f);
            }
        }

        public void SwitchViewMode()
        {
            // The flag is flipped first, so SetOrthogonalView and the renderer loop below both see
            // the new mode.
            this.CameraBehavior.OrthoEnable = !this.CameraBehavior.OrthoEnable;
            this.CameraBehavior.SetOrthogonalView(this.CameraBehavior.OrthoEnable);

            foreach (Entity gaussianSplatEntity in this.sceneManager.GetGaussianSplatsEntities())
            {
                var perspectiveRenderer = gaussianSplatEntity.FindComponent<GSplatRenderer>();
                var orthoRenderer = gaussianSplatEntity.FindComponent<GSplatPointRenderer>();

                // Each splat entity enables GSplatRenderer only in perspective mode and
                // GSplatPointRenderer only in orthographic mode, so exactly one of the two is on.
                perspectiveRenderer.IsEnabled = !this.CameraBehavior.OrthoEnable;
                orthoRenderer.IsEnabled = this.CameraBehavior.OrthoEnable;
            }
        }

        public void SwitchGridVisibility()
        {
            this.Grid.IsEnabled = !this.Grid.IsEnabled;
        }

        public void SwitchBoundingBoxVisibility()
        {
            this.BBoxDrawable.IsEnabled = !this.BBoxDrawable.IsEnabled;
        }

        public void PerformSelection(Typhoon.Features.PointSelection.Mode selectionMode)
        {
            // Indices 0 to uint.MaxValue span every index a uint can hold, so the chosen mode is
            // applied over the whole range.
            var selectRange = new Typhoon.Features.PointSelection.SelectRange
            {
                StartIndex = 0,
                EndIndex = uint.MaxValue,
                SelectionMode = selectionMode
            };

            this.selectionSystem.SelectRange(selectRange);
        }
    }
}
