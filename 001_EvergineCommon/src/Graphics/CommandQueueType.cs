namespace Evergine.Common.Graphics
{
    /// <summary>
    /// The CommandQueueType describes the type of queue to use.
    /// </summary>
    public enum CommandQueueType
    {
        /// <summary>
        /// Represents a command buffer that the GPU can execute.
        /// Direct command lists support all command list functions.
        /// </summary>
        Graphics = 0x00,

        /// <summary>
        /// Represents a compute command buffer that the GPU can execute.
        /// A compute command list supports Compute and Copy methods.
        /// </summary>
        Compute = 0x02,

        /// <summary>
        /// Represents a copy command buffer that the GPU can execute.
        /// A copy command list supports the Copy methods.
        /// </summary>
        Copy = 0x03,
    }
}
