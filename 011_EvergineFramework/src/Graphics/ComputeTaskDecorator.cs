using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Represents a ComputeTaskDecorator
    /// </summary>
    public abstract class ComputeTaskDecorator : BaseMaterialDecorator
    {
        public ComputeTask ComputeTask
        {
            // Null when the wrapped material is not a ComputeTask, in which case every Run call
            // below throws.
            get => this.material as ComputeTask;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComputeTaskDecorator"/> class.
        /// </summary>
        /// <param name="computeTask">The compute task material.</param>
        public ComputeTaskDecorator(ComputeTask computeTask)
            : base(computeTask)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComputeTaskDecorator"/> class.
        /// </summary>
        /// <param name="effect">The compute effect.</param>
        public ComputeTaskDecorator(Effect effect)
            : base(new ComputeTask(effect))
        {
        }

        /// <summary>
        /// Runs the task for the internal Compute CommandQueue.
        /// </summary>
        /// <param name="groupCountX">Number of groups X to dispatch.</param>
        /// <param name="groupCountY">Number of groups Y to dispatch.</param>
        /// <param name="groupCountZ">Number of groups Z to dispatch.</param>
        /// <param name="pass">The pass name to use. Default value is Default.</param>
        public void Run(uint groupCountX, uint groupCountY, uint groupCountZ, string pass = "Default")
        {
            // Blocks until the internal queue is idle, as in ComputeTask.Run.
            this.ComputeTask.Run(groupCountX, groupCountY, groupCountZ, pass);
        }

        /// <summary>
        /// Runs the task for a specific command buffer.
        /// </summary>
        /// <param name="computeCommandBuffer">The compute command buffer.</param>
        /// <param name="groupCountX">Number of groups X to dispatch.</param>
        /// <param name="groupCountY">Number of groups Y to dispatch.</param>
        /// <param name="groupCountZ">Number of groups Z to dispatch.</param>
        /// <param name="pass">The pass name to use. Default value is Default.</param>
        /// <param name="profileMarker">Optional debug marker recorded around the dispatch.</param>
        public void Run(CommandBuffer computeCommandBuffer, uint groupCountX, uint groupCountY, uint groupCountZ, string pass = "Default", string profileMarker = null)
        {
            if (profileMarker != null)
            {
                computeCommandBuffer.BeginDebugMarker(profileMarker);
            }

            // Records into the given command buffer; the caller submits it.
            this.ComputeTask.Run(computeCommandBuffer, groupCountX, groupCountY, groupCountZ, pass);

            if (profileMarker != null)
            {
                computeCommandBuffer.EndDebugMarker();
            }
        }

        /// <summary>
        ///  Helper to dispatch a 1 dimensional task where threads are considered independent (no need to sync)
        /// </summary>
        /// <param name="computeCommandBuffer">The compute command buffer.</param>
        /// <param name="threadCountX">Total thread count</param>
        /// <param name="groupSizeX">Thread count in thread groups (should match compute shader)</param>
        /// <param name="pass">The pass name to use. Default value is Default.</param>
        public void Run1D(CommandBuffer computeCommandBuffer, uint threadCountX, uint groupSizeX = 64u, string pass = "Default")
        {
            // Group count is rounded up to cover every thread, e.g. 100 threads in groups of 64
            // gives 2 groups.
            this.ComputeTask.Run1D(computeCommandBuffer, threadCountX, groupSizeX, pass);
        }

        /// <summary>
        /// Helper to dispatch a 1 dimensional task where threads are considered independent (no need to sync)
        /// </summary>
        /// <param name="threadCountX">Total thread count</param>
        /// <param name="groupSizeX">Thread count in thread groups (should match compute shader)</param>
        /// <param name="pass">The pass name to use. Default value is Default.</param>
        public void Run1D(uint threadCountX, uint groupSizeX = 64u, string pass = "Default")
        {
            // Submits and waits on the wrapped task's internal queue.
            this.ComputeTask.Run1D(threadCountX, groupSizeX, pass);
        }

        /// <summary>
        ///  Helper to dispatch a 2 dimensional task where threads are considered independent (no need to sync)
        /// </summary>
        /// <param name="computeCommandBuffer">The compute command buffer.</param>
        /// <param name="threadCountX">Total thread count on the X axis.</param>
        /// <param name="threadCountY">Total thread count on the Y axis.</param>
        /// <param name="groupSizeX">Thread count in thread groups in X axis (should match compute shader).</param>
        /// <param name="groupSizeY">Thread count in thread groups in Y axis (should match compute shader).</param>
        /// <param name="pass">The pass name to use. Default value is Default.</param>
        public void Run2D(CommandBuffer computeCommandBuffer, uint threadCountX, uint threadCountY, uint groupSizeX = 8u, uint groupSizeY = 8u, string pass = "Default")
        {
            // Each axis is rounded up to whole groups; the caller submits the command buffer.
            this.ComputeTask.Run2D(computeCommandBuffer, threadCountX, threadCountY, groupSizeX, groupSizeY, pass);
        }

        /// <summary>
        ///  Helper to dispatch a 2 dimensional task where threads are considered independent (no need to sync)
        /// </summary>
        /// <param name="threadCountX">Total thread count on the X axis.</param>
        /// <param name="threadCountY">Total thread count on the Y axis.</param>
        /// <param name="groupSizeX">Thread count in thread groups in X axis (should match compute shader).</param>
        /// <param name="groupSizeY">Thread count in thread groups in Y axis (should match compute shader).</param>
        /// <param name="pass">The pass name to use. Default value is Default.</param>
        public void Run2D(uint threadCountX, uint threadCountY, uint groupSizeX = 8u, uint groupSizeY = 8u, string pass = "Default")
        {
            // Submits and waits on the wrapped task's internal queue.
            this.ComputeTask.Run2D(threadCountX, threadCountY, groupSizeX, groupSizeY, pass);
        }

        /// <summary>
        /// Helper to dispatch a 3 dimensional task where threads are considered independent (no need to sync)
        /// </summary>
        /// <param name="computeCommandBuffer">The compute command buffer.</param>
        /// <param name="threadCountX">Total thread count on the X axis.</param>
        /// <param name="threadCountY">Total thread count on the Y axis.</param>
        /// <param name="threadCountZ">Total thread count on the Z axis.</param>
        /// <param name="groupSizeX">Thread count in thread groups in X axis (should match compute shader).</param>
        /// <param name="groupSizeY">Thread count in thread groups in Y axis (should match compute shader).</param>
        /// <param name="groupSizeZ">Thread count in thread groups in Z axis (should match compute shader).</param>
        /// <param name="pass">The pass name to use. Default value is Default.</param>
        public void Run3D(CommandBuffer computeCommandBuffer, uint threadCountX, uint threadCountY, uint threadCountZ, uint groupSizeX, uint groupSizeY, uint groupSizeZ, string pass = "Default")
        {
            // All three group sizes must be given and should match the shader's declared sizes.
            this.ComputeTask.Run3D(computeCommandBuffer, threadCountX, threadCountY, threadCountZ, groupSizeX, groupSizeY, groupSizeZ, pass);
        }

        /// <summary>
        /// Helper to dispatch a 3 dimensional task where threads are considered independent (no need to sync)
        /// </summary>
        /// <param name="threadCountX">Total thread count on the X axis.</param>
        /// <param name="threadCountY">Total thread count on the Y axis.</param>
        /// <param name="threadCountZ">Total thread count on the Z axis.</param>
        /// <param name="groupSizeX">Thread count in thread groups in X axis (should match compute shader).</param>
        /// <param name="groupSizeY">Thread count in thread groups in Y axis (should match compute shader).</param>
        /// <param name="groupSizeZ">Thread count in thread groups in Z axis (should match compute shader).</param>
        /// <param name="pass">The pass name to use. Default value is Default.</param>
        public void Run3D(uint threadCountX, uint threadCountY, uint threadCountZ, uint groupSizeX, uint groupSizeY, uint groupSizeZ, string pass = "Default")
        {
            // Submits and waits on the wrapped task's internal queue after rounding each axis up.
            this.ComputeTask.Run3D(threadCountX, threadCountY, threadCountZ, groupSizeX, groupSizeY, groupSizeZ, pass);
        }
    }
}
