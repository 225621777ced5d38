/*
 * Describes, as a value type, a contiguous run of render objects from StartIndex to EndIndex
 * inclusive that share one mesh processor. The processor turns the run into a RenderUnit, and
 * Collect, Prepare and Render all forward to that unit, so EmitBatchToProcessor must succeed
 * before any of them is called.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Materials;
using System;
using System.Runtime.CompilerServices;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Array of <seealso cref="RenderUnit"/> with the same settings given a <seealso cref="BatchKey"/>
    /// </summary>
    public struct RenderBatch
    {
        public int Id;
        public int BatchIdx;
        public int StartIndex;
        public int EndIndex;
        public MeshProcessor MeshProcessor;
        public RenderObjectInfo TemplateRenderObjectInfo;
        public RenderFeature RenderFeature;
        internal RenderUnit RenderUnit;

        /// <summary>
        /// Both ends are inclusive: StartIndex 4 and EndIndex 7 give a count of 4.
        /// </summary>
        public int Count => EndIndex - StartIndex + 1;

        public bool EmitBatchToProcessor(DrawContext drawContext)
        {
            // A null MeshProcessor leaves RenderUnit null and returns false. Because this is a
            // struct, the unit is stored only in the instance the call runs on, not in copies made
            // earlier.
            this.RenderUnit = this.MeshProcessor?.EmitBatch(this.StartIndex, this.Count, drawContext, drawContext.MeshAccessor);
            return this.RenderUnit != null;
        }

        public void CollectTemplate(DrawContext drawContext)
        {
            this.TemplateRenderObjectInfo.Collect(drawContext);
        }

        public void Collect(DrawContext drawContext)
        {
            this.RenderUnit.Collect(drawContext);
        }

        public void Prepare(CommandBuffer commandBuffer, DrawContext drawContext)
        {
            this.RenderUnit.Prepare(commandBuffer, drawContext);
        }

        public void Render(CommandBuffer commandBuffer, DrawContext drawContext, int passId = 0)
        {
            this.RenderUnit.Render(commandBuffer, drawContext, passId);
        }
    }
}
