using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evergine.Framework.Graphics;

namespace Evergine.Framework.XR.RenderableModels
{
    /// <summary>
    /// Gets renderable models or device representations.
    /// </summary>
    public abstract class XRRenderableModels : DisposableObject
    {
        /// <summary>
        /// Occurs when [on new model available].
        /// </summary>
        public event EventHandler<string> OnNewModelAvailable;

        /// <summary>
        /// Enumerates models that are available.
        /// </summary>
        public abstract IEnumerable<string> AvailableModels
        {
            get;
        }

        /// <summary>
        /// Gets the specified model, returning true when done.
        /// </summary>
        /// <param name="modelName">Renderable model name</param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{TResult}" />representing the asynchronous operation to be completed.</returns>
        public abstract Task<Model> TryGetRenderableModelAsync(string modelName);

        /// <summary>
        /// Fires the on new model available.
        /// </summary>
        /// <param name="modelName">Renderable model name</param>
        protected void FireOnNewModelAvailable(string modelName) => this.OnNewModelAvailable?.Invoke(this, modelName);

        /// <summary>
        /// This level owns nothing to release. Subclasses that hold loaded models or native
        /// resources override Destroy.
        /// </summary>
        protected override void Destroy()
        {
        }
    }
}
