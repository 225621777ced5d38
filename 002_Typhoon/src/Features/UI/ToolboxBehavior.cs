/*
 * Draws a small fixed toolbox window every frame. Its image buttons toggle the orthographic
 * camera, grid, bounding box and limit box, and centre the camera on the selection. Icons are
 * loaded once in OnAttached and turned into ImGui texture references. Update reads state from
 * UILogicUnit and the limit-box component to colour each button, and sends clicks back to them.
 */
using System;
using Evergine.Bindings.Imgui;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Services;
using Evergine.UI;
using Typhoon.Features.LimitBox;

namespace Typhoon.Features.UI
{
    public class ToolboxBehavior : Behavior
    {
        /// <summary>
        /// Bound from the owner entity; it supplies the toggle state and actions for most buttons.
        /// </summary>
        [BindComponent()]
        private UILogicUnit uiLogic;

        [BindSceneManager]
        private SceneEntitiesManager sceneManager;

        /// <summary>
        /// Found in the scene by the LimitBox tag; its state picks the limit-box button colour.
        /// </summary>
        [BindComponent(source: BindComponentSource.Scene, tag: "LimitBox")]
        private LimitBoxComponent limitBoxComponent;

        private ImTextureRef orthogonalIcon;
        private ImTextureRef limitBoxIcon;
        private ImTextureRef scanPointsIcon;
        private ImTextureRef gridIcon;
        private ImTextureRef boundingBoxIcon;
        private ImTextureRef centerIcon;

        /// <inheritdoc/>
        protected override bool OnAttached()
        {
            bool attached = base.OnAttached();

            this.LoadTextures();

            return attached;
        }

        /// <inheritdoc/>
        protected override unsafe void Update(TimeSpan gameTime)
        {
            var displaySize = ImGuiUtils.GetIODisplaySize();

            // ImGuiCond.Always re-places the window every frame. The pivot (0, 0.5) anchors its
            // left-middle point, so on a 1080-high display the window's vertical centre sits at y
            // = 540, 20 units from the left edge.
            ImguiNative.igSetNextWindowPos(new Evergine.Mathematics.Vector2(20f, displaySize.Y / 2f), ImGuiCond.Always, Evergine.Mathematics.Vector2.UnitY / 2);

            // The window has no title, move, resize or collapse, and auto-resize fits it to its
            // buttons.
            ImguiNative.igBegin("Toolbox", null, ImGuiWindowFlags.AlwaysAutoResize | ImGuiWindowFlags.NoResize | ImGuiWindowFlags.NoTitleBar | ImGuiWindowFlags.NoMove | ImGuiWindowFlags.NoCollapse);

            // Image buttons use FramePadding as their padding, so this push applies to every
            // button until the pop near the end.
            ImguiNative.igPushStyleVar_Vec2(ImGuiStyleVar.FramePadding, Style.ImageButtonPadding);

            // Each push of the Button colour is popped right after its button, so the highlight
            // affects only that button; off buttons get a transparent background.
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.Button, this.uiLogic.IsOrthogonalCameraEnabled ? Style.AccentColor : Evergine.Mathematics.Vector4.Zero);
            // UVs 0 to 1 show the whole texture, the zero background is transparent, and the white
            // tint leaves the icon colours unchanged.
            if (ImguiNative.igImageButton("OrthogonalCamera", this.orthogonalIcon, Style.ImageButtonSize, Evergine.Mathematics.Vector2.Zero, Evergine.Mathematics.Vector2.One, Evergine.Mathematics.Vector4.Zero, Evergine.Mathematics.Vector4.One))
            {
                this.uiLogic.SwitchViewMode();
            }
            ImguiNative.igPopStyleColor(1);
            // The hover check refers to the button just drawn, since popping a colour does not
            // change the last item.
            if (ImGuiUtils.IsItemHovered())
            {
                ImguiNative.igSetTooltip("Toggle orthogonal camera");
            }

            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.Button, this.uiLogic.IsGridEnabled ? Style.AccentColor : Evergine.Mathematics.Vector4.Zero);
            if (ImguiNative.igImageButton("Grid", this.gridIcon, Style.ImageButtonSize, Evergine.Mathematics.Vector2.Zero, Evergine.Mathematics.Vector2.One, Evergine.Mathematics.Vector4.Zero, Evergine.Mathematics.Vector4.One))
            {
                this.uiLogic.SwitchGridVisibility();
            }
            ImguiNative.igPopStyleColor(1);
            if (ImGuiUtils.IsItemHovered())
            {
                ImguiNative.igSetTooltip("Toggle grid");
            }

            // The bounding-box and center buttons are disabled together while no entity is
            // selected, up to the EndDisabled below.
            ImguiNative.igBeginDisabled(this.sceneManager.SelectedEntity == null);
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.Button, this.uiLogic.IsBoundingBoxEnabled ? Style.AccentColor : Evergine.Mathematics.Vector4.Zero);
            if (ImguiNative.igImageButton("BoundingBox", this.boundingBoxIcon, Style.ImageButtonSize, Evergine.Mathematics.Vector2.Zero, Evergine.Mathematics.Vector2.One, Evergine.Mathematics.Vector4.Zero, Evergine.Mathematics.Vector4.One))
            {
                this.uiLogic.SwitchBoundingBoxVisibility();
            }
            ImguiNative.igPopStyleColor(1);
            if (ImGuiUtils.IsItemHovered())
            {
                ImguiNative.igSetTooltip("Toggle bounding-box");
            }


            // No colour is pushed here, so this button keeps the style's normal Button colour.
            if (ImguiNative.igImageButton("Center", this.centerIcon, Style.ImageButtonSize, Evergine.Mathematics.Vector2.Zero, Evergine.Mathematics.Vector2.One, Evergine.Mathematics.Vector4.Zero, Evergine.Mathematics.Vector4.One))
            {
                this.uiLogic.CenterOnSelectedEntity();
            }
            if (ImGuiUtils.IsItemHovered())
            {
                ImguiNative.igSetTooltip("Center camera at selected item");
            }
            ImguiNative.igEndDisabled();


            ImguiNative.igBeginDisabled(this.sceneManager.PointCloudCount == 0);
            Evergine.Mathematics.Vector4 limitBoxColor;
            // With handlers the button shows the accent colour, without handlers dark green, and
            // in any other state a transparent background.
            switch (limitBoxComponent.CurrentState)
            {
                case LimitBoxState.LimitBoxWithHandlers: limitBoxColor = Style.AccentColor; break;
                case LimitBoxState.LimitBoxWithoutHandlers: limitBoxColor = new Evergine.Mathematics.Vector4(0f, 0.5f, 0f, 1); break;
                default: limitBoxColor = Evergine.Mathematics.Vector4.Zero; break;
            }
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.Button, limitBoxColor);
            if (ImguiNative.igImageButton("LimitBox", this.limitBoxIcon, Style.ImageButtonSize, Evergine.Mathematics.Vector2.Zero, Evergine.Mathematics.Vector2.One, Evergine.Mathematics.Vector4.Zero, Evergine.Mathematics.Vector4.One))
            {
                // Each click moves the limit box to its next state, which sets the button colour
                // on the next frame.
                limitBoxComponent.NextState();
            }
            ImguiNative.igPopStyleColor(1);
            if (ImGuiUtils.IsItemHovered())
            {
                ImguiNative.igSetTooltip("Toggle limit-box");
            }
            ImguiNative.igEndDisabled();

            // Pops the FramePadding pushed before the first button; pushes and pops must balance
            // before igEnd.
            ImguiNative.igPopStyleVar(1);

            ImguiNative.igEnd();
        }

        private void LoadTextures()
        {
            // Each icon is loaded as a Texture asset and registered with the ImGui manager, which
            // returns a reference that igImageButton can draw.
            var assetsService = Application.Current.Container.Resolve<AssetsService>();
            var imguiManager = this.Managers.FindManager<ImGuiManager>(false);

            Texture orthogonalCameraIconTexture = assetsService.Load<Texture>(EvergineContent.Textures.fi_rr_model_cube_arrows_png, false);
            this.orthogonalIcon = imguiManager.CreateImGuiBinding(orthogonalCameraIconTexture);

            Texture limitBoxIconTexture = assetsService.Load<Texture>(EvergineContent.Textures.fi_rr_model_cube_png, false);
            this.limitBoxIcon = imguiManager.CreateImGuiBinding(limitBoxIconTexture);

            Texture scanPointsIconTexture = assetsService.Load<Texture>(EvergineContent.Textures.fi_rr_thumbtack_png, false);
            this.scanPointsIcon = imguiManager.CreateImGuiBinding(scanPointsIconTexture);

            Texture gridIconTexture = assetsService.Load<Texture>(EvergineContent.Textures.fi_rr_grid_alt_png, false);
            this.gridIcon = imguiManager.CreateImGuiBinding(gridIconTexture);

            Texture boundingBoxIconTexture = assetsService.Load<Texture>(EvergineContent.Textures.fi_rr_model_cube_space_png, false);
            this.boundingBoxIcon = imguiManager.CreateImGuiBinding(boundingBoxIconTexture);
                        
            Texture centerIconTexture = assetsService.Load<Texture>(EvergineContent.Textures.fi_rr_target_png, false);
            this.centerIcon = imguiManager.CreateImGuiBinding(centerIconTexture);
        }
    }
}
