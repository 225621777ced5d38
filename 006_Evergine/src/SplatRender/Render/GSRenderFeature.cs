using System;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;

namespace SplatRender.Render
{
    /// <summary>
    /// Render feature for Gaussian Splatting.
    /// </summary>
    public class GSRenderFeature : RenderFeature
    {
        /// <summary>
        /// Gets the supported feature types.
        /// </summary>
        /// <value>
        /// A <see cref="Type"/> array with supported feature types.
        /// </value>
        public override Type[] FeatureTypes => new System.Type[]
        {
            typeof(GSRenderInfo),
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="GSRenderFeature" /> class.
        /// </summary>
        /// <param name="renderManager">The render manager instance.</param>
        public GSRenderFeature(RenderManager renderManager)
            : base(renderManager)
        {
            // Each feature owns one processor; GSplatRenderer registers the feature only once per
            // render manager, so a second processor is never added.
            this.RegisterMeshProcessor(new GSMeshProcessor());
        }

        /// <summary>
        /// Adds the specified object to the render feature.
        /// </summary>
        /// <param name="objectInfo">The object to add.</param>
        public override void Add(RenderObjectInfo objectInfo)
        {
            // These overrides only forward to the base and serve as extension points.
            base.Add(objectInfo);
        }

        /// <inheritdoc/>
        public override void Initialize()
        {
            base.Initialize();
        }

        /// <inheritdoc />
        public override void Collect()
        {
            base.Collect();
        }
    }
}
