using System;
using System.IO;
using System.Threading.Tasks;
using Evergine.Framework.Graphics;

namespace Evergine.Framework.Runtimes
{
    /// <summary>
    /// Model read/write runtime.
    /// </summary>
    public abstract class ModelRuntime
    {
        /// <summary>
        /// Gets the extension.
        /// </summary>
        /// <value>
        /// The extension.
        /// </value>
        public abstract string Extension { get; }

        /// <summary>
        /// When overridden in a derived class, reads a model form a stream.
        /// </summary>
        /// <param name="stream">The stream with model data.</param>
        /// <param name="materialAssigner">The material assigner function.</param>
        /// <returns>
        /// A decoded model.
        /// </returns>
        public abstract Task<Model> Read(Stream stream, Func<MaterialData, Task<Material>> materialAssigner = null);
    }
}
