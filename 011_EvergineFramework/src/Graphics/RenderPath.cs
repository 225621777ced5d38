/*
 * Base for a rendering strategy that owns an ordered array of render passes and renders them for a
 * draw context. RenderPasses fires the draw context's pre-render hook, renders the first
 * PassesToRender passes in order, then fires the post-render hook. The graphics context is
 * resolved from the application container at construction.
 */
using Evergine.Common.Graphics;
using Evergine.Common.Helpers;
using Evergine.Framework.Managers;
using System;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// RenderPath abstract class.
    /// </summary>
    public abstract class RenderPath : DisposableObject
    {
        /// <summary>
        /// Array of passes.
        /// </summary>
        protected RenderPass[] passes;
        /// <summary>
        /// Number of leading passes to render; the setters never let it exceed Passes.Length.
        /// </summary>
        protected int passesToRender;

        public string TypeName;
        public RenderPass[] Passes
        {
            get
            {
                return this.passes;
            }
            protected set
            {
                this.passes = value;
                // Assigning the passes resets the count to all of them, or to 0 for null.
                this.passesToRender = value != null ? value.Length : 0;
            }
        }

        public int PassesToRender
        {
            get
            {
                return this.passesToRender;
            }
            set
            {
                if (this.passes != null)
                {
                    // Clamped to the pass count: with 5 passes, setting 8 gives 5, and setting 2
                    // renders only the first two. While no passes exist, the value is ignored.
                    this.passesToRender = Math.Min(value, this.passes.Length);
                }
            }
        }

        public GraphicsContext GraphicsContext;

        /// <summary>
        /// The render manager.
        /// </summary>
        public BaseRenderManager RenderManager { get; private set; }

        /// <summary>
        /// The render pipeline.
        /// </summary>
        public RenderPipeline RenderPipeline => RenderManager.RenderPipeline;

        public virtual int DefaultPathId { get; } = 0;

        /// <summary>
        /// Gets the additional effect directives.
        /// </summary>
        public virtual string[] AdditionalEffectDirectives { get; } = Array.Empty<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderPath"/> class.
        /// </summary>
        /// <param name="renderManager">The render manager.</param>
        public RenderPath(RenderManager renderManager)
        {
            RenderManager = renderManager;
            // Recorded once from the runtime type, so each subclass reports its own name.
            TypeName = ReflectionHelper.GetTypeName(this);
            // A GraphicsContext must be registered in the application container before any render
            // path is created.
            GraphicsContext = Application.Current.Container.Resolve<GraphicsContext>();
        }

        public abstract void Render(DrawContext drawContext, CommandBuffer commandBuffer);

        /// <summary>
        /// Does nothing by default; subclasses may override it to collect per draw context.
        /// </summary>
        public virtual void Collect(DrawContext drawContext)
        {
        }

        /// <summary>
        /// Render all the passes.
        /// </summary>
        protected void RenderPasses(DrawContext drawContext, CommandBuffer commandBuffer)
        {
            drawContext.FireOnPreRender(commandBuffer);

            this.RenderPassesInternal(drawContext, commandBuffer);

            drawContext.FireOnPostRender(commandBuffer);
        }

        protected virtual void RenderPassesInternal(DrawContext drawContext, CommandBuffer commandBuffer)
        {
            // A count of zero or less renders nothing.
            for (int i = 0; i < this.PassesToRender; i++)
            {
                var pass = this.Passes[i];
                pass.Render(drawContext, commandBuffer);
            }
        }

        /// <summary>
        /// Destroy this instance.
        /// </summary>
        protected override void Destroy()
        {
        }
    }
}
