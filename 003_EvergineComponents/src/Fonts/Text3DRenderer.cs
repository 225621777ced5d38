/*
 * Registers one render object, built from the first mesh of the owner's Text3DMesh and its
 * material, with the render manager, and rebuilds it whenever that component raises ChangedMesh.
 * Activation and deactivation toggle the object's IsEnabled, and detaching unsubscribes and
 * removes it. Each Draw copies the entity's transform, order bias, tag, culling and render flags
 * onto the render object. When DebugMode is set, it also draws the origin, text bounds, line
 * boxes, glyph points and used area with the 3D line batch.
 */
using System;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Materials;
using Evergine.Framework.Managers;
using Evergine.Framework.Services;
using Evergine.Mathematics;

namespace Evergine.Components.Fonts
{
    /// <summary>
    /// Text3D Mesh rendering component.
    /// </summary>
    public class Text3DRenderer : Drawable3D
    {
        // For debug
        Color orange = Color.Orange;
        /// <summary>
        /// Debug colors are kept as fields, not constants, because LineBatch3D takes them by ref:
        /// yellow origin, blue global box, light coral global min corner, green lines, red glyphs,
        /// orange used area.
        /// </summary>
        Color blue = Color.Blue;
        Color green = Color.Green;
        Color red = Color.Red;
        Color lightCoral = Color.LightCoral;
        Color yellow = Color.Yellow;

        /// <summary>
        /// Bound from the owner entity and marked required, so the component expects a Text3DMesh
        /// on the same entity.
        /// </summary>
        [BindComponent(isRequired: true, source: BindComponentSource.Owner)]
        public Text3DMesh Text3DMesh;

        public bool DebugMode { get; set; }
        /// <summary>
        /// Stays null when no mesh or material was available, which is why every user checks it
        /// first.
        /// </summary>
        protected RenderMeshInfo renderMeshInfo = default;

        /// <summary>
        /// Scratch corners recomputed on every DrawDebug call; they are fields so they can be
        /// passed by ref to the line batch.
        /// </summary>
        private Vector3 globalMin = default;
        private Vector3 globalMax = default;
        private Vector3 lineMin = default;
        private Vector3 lineMax = default;
        private Vector3 globalUseMin = default;
        private Vector3 globalUseMax = default;

        protected override bool OnAttached()
        {
            // Subscribing before the first refresh means any later mesh rebuild replaces the
            // registered render object.
            this.Text3DMesh.ChangedMesh += this.OnChangeMesh;
            this.RefreshMeshes();

            return base.OnAttached();
        }

        private void OnChangeMesh(object sender, MeshContainer e)
        {
            this.RefreshMeshes();
        }

        private void RefreshMeshes()
        {
            // The previous render object is removed first so a mesh change never leaves two
            // registered.
            this.DestroyMesh();

            if (this.Text3DMesh.Meshes != null)
            {
                // Only the first mesh in the container is rendered.
                var mesh = this.Text3DMesh.Meshes[0];
                var material = this.Text3DMesh.Material.Material;

                if (mesh != null && material != null)
                {
                    // IsEnabled copies IsActivated so a mesh rebuilt while the component is
                    // inactive stays hidden.
                    this.renderMeshInfo = new RenderMeshInfo(mesh, material)
                    {
                        MeshOrderBias = this.OrderBias,
                        IsEnabled = this.IsActivated
                    };

                    this.RenderManager.AddRenderObject(this.renderMeshInfo, this);
                }
            }
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // A render object may be missing; renderMeshInfo is only assigned when the mesh and
            // material were both present.
            if (this.renderMeshInfo != null)
            {
                this.renderMeshInfo.IsEnabled = true;
            }
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            if (this.renderMeshInfo != null)
            {
                this.renderMeshInfo.IsEnabled = false;
            }
        }

        protected override void OnDetached()
        {
            base.OnDetached();
            // Unsubscribing before destroying keeps a late ChangedMesh from registering a new
            // object after detach.
            this.Text3DMesh.ChangedMesh -= this.OnChangeMesh;
            this.DestroyMesh();
        }

        private void DestroyMesh()
        {
            if (this.renderMeshInfo != null)
            {
                // The object is removed from the manager before disposal, then cleared so
                // DestroyMesh can run again without effect.
                this.RenderManager.RemoveRenderObject(this.renderMeshInfo);
                this.renderMeshInfo.Dispose();
                this.renderMeshInfo = null;
            }
        }

        public override void Draw(DrawContext drawContext)
        {
            if (this.renderMeshInfo == null)
            {
                return;
            }

            // These values are pushed every frame, so changes to the transform, order bias, owner
            // tag or flags take effect on the next Draw.
            this.renderMeshInfo.IsCullingEnabled = this.IsCullingEnabled;

            this.renderMeshInfo.Transform = this.Transform.WorldTransform;
            this.renderMeshInfo.PreTransform = this.Transform.PreWorldTransform;
            this.renderMeshInfo.MeshOrderBias = this.OrderBias;
            this.renderMeshInfo.Tag = this.Owner.Tag;
            this.renderMeshInfo.RenderFlags = this.RenderFlags;

            if (this.DebugMode)
            {
                this.DrawDebug();
            }
        }

        private void DrawDebug()
        {
            // Debug drawing is skipped unless the render manager is a RenderManager instance.
            if (!(this.RenderManager is RenderManager))
            {
                return;
            }

            LineBatch3D lineBatch3D = this.RenderManager.LineBatch3D;
            var worldTransform = this.Transform.WorldTransform;

            // 1.Text position origin point
            Vector3 origin = Vector3.Zero;
            lineBatch3D.DrawPoint(ref origin, ref worldTransform, 0.2f * this.Text3DMesh.ScaleFactor, ref yellow);

            // 2.Text Global rectangle
            this.globalMin = Vector3.Zero;
            // Y uses the negated height because the box grows toward negative Y; with Origin (0.5,
            // 0.5) and Size (4, 2), globalMin is (-2, 1) and globalMax is (2, -1).
            this.globalMin.X -= this.Text3DMesh.Origin.X * this.Text3DMesh.Size.X;
            this.globalMin.Y -= this.Text3DMesh.Origin.Y * -this.Text3DMesh.Size.Y;
            this.globalMax = this.globalMin;
            this.globalMax.X += this.Text3DMesh.Size.X;
            this.globalMax.Y += -this.Text3DMesh.Size.Y;
            lineBatch3D.DrawRectangle(ref this.globalMin, ref this.globalMax, ref worldTransform, ref this.blue);
            lineBatch3D.DrawPoint(ref this.globalMin, ref worldTransform, 0.1f * this.Text3DMesh.ScaleFactor, ref lightCoral);

            // 3.Lines rectangles
            var lines = this.Text3DMesh.lineRenderInfo;
            // Starts at float.MaxValue so the first line sets it; with no lines it stays MaxValue,
            // and that value is added to the used-area corner.
            float minAlignmentOffsetX = float.MaxValue;
            for (int i = 0; i < lines.Count; i++)
            {
                LineInfo line = lines[i];
                this.lineMin = this.globalMin;
                // Each line box is offset from the global corner by the line's position, its own
                // horizontal alignment and the mesh's shared vertical alignment.
                this.lineMin.X += line.Position.X + line.AlignmentOffsetX;
                this.lineMin.Y += line.Position.Y + this.Text3DMesh.alignmentOffsetY;
                this.lineMax = this.lineMin;
                this.lineMax.X += line.Size.X;
                this.lineMax.Y += line.Size.Y;
                lineBatch3D.DrawRectangle(ref this.lineMin, ref this.lineMax, ref worldTransform, ref this.green);
                minAlignmentOffsetX = Math.Min(minAlignmentOffsetX, line.AlignmentOffsetX);

                // Debug glyphs
                var glyphs = lines[i].Glyphs;
                for (int j = 0; j < glyphs.Count; j++)
                {
                    GlyphRenderInfo glyph = glyphs[j];
                    // Glyph points are placed relative to their line's min corner.
                    var position = this.lineMin;
                    position.X += glyph.Position.X;
                    position.Y += glyph.Position.Y;
                    lineBatch3D.DrawPoint(ref position, ref worldTransform, 0.1f * this.Text3DMesh.ScaleFactor, ref red);
                }
            }

            // 4.Text Global use rectangle
            this.globalUseMin = this.globalMin;
            // The used area begins at the smallest horizontal alignment offset of all lines and
            // spans TextSize.
            this.globalUseMin.X += minAlignmentOffsetX;
            this.globalUseMin.Y += this.Text3DMesh.alignmentOffsetY;
            this.globalUseMax = this.globalUseMin;
            this.globalUseMax.X += this.Text3DMesh.TextSize.X;
            this.globalUseMax.Y += this.Text3DMesh.TextSize.Y;
            lineBatch3D.DrawRectangle(ref this.globalUseMin, ref this.globalUseMax, ref worldTransform, ref this.orange);
        }
    }
}
