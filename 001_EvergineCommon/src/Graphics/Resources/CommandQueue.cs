using System;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// A queue that hands out command buffers and runs the submitted ones on the device.
    /// </summary>
    public abstract class CommandQueue : IDisposable
    {
        public abstract string Name { get; set; }

        /// <summary>
        /// Gets a command buffer to record into.
        /// </summary>
        public abstract CommandBuffer CommandBuffer();

        public abstract void Submit();

        public abstract void WaitIdle();

        public abstract void Dispose();
    }
}
