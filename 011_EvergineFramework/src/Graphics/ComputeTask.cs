using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Represents a GPU compute task.
    /// </summary>
    public class ComputeTask : BaseMaterial
    {
        protected CommandQueue ComputeCommandQueue;

        /// <summary>
        /// Reused between dispatches to avoid allocating the barrier lists each time.
        /// </summary>
        private List<Buffer.Barrier> bufferBarriers = new List<Buffer.Barrier>();
        private List<Texture.Barrier> textureBarriers = new List<Texture.Barrier>();
        private ComputePipelineState computePipelineState;
        private MaterialPassResources currentMaterialPassResources;
        private GraphicsPresenter graphicsPresenter;
        /// <summary>
        /// Keyed by the hash of the compute shader description, so techniques whose descriptions
        /// hash alike share one pipeline.
        /// </summary>
        private readonly Dictionary<uint, ComputePipelineState> pipelineStateCache;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComputeTask"/> class.
        /// </summary>
        /// <param name="effect">The compute effect.</param>
        public ComputeTask(Effect effect)
            : base(effect)
        {
            this.pipelineStateCache = new Dictionary<uint, ComputePipelineState>();
            this.graphicsPresenter = Application.Current.Container.Resolve<GraphicsPresenter>();
            // A derived class may set its own queue; otherwise the presenter's graphics queue is
            // used, and it stays null when no presenter is registered.
            if (this.ComputeCommandQueue == null)
            {
                this.ComputeCommandQueue = this.graphicsPresenter?.GraphicsCommandQueue;
            }
        }

        protected void PrepareComputeTask(CommandBuffer computeCommandBuffer, string passName)
        {
            // Free resources when they are not going to be used anymore
            if (this.currentMaterialPassResources != null)
            {
                // The previous pass resources are handed to the presenter for deferred release
                // rather than disposed at once, since earlier dispatches may still use them.
                this.graphicsPresenter?.EnqueueDeferredAction(this.currentMaterialPassResources);
            }

            // Resources are looked up from the active directives and the pass name, so changing
            // either selects another resource set.
            this.currentMaterialPassResources = this.GetMaterialResources(this.activeDirectivesNames, passName);

            // Clear barriers
            this.bufferBarriers.Clear();
            this.textureBarriers.Clear();

            // Barriers come from the resources bound in this pass, and are applied before the
            // dispatch so earlier writes to them are visible.
            this.currentMaterialPassResources.ResourceSet.CollectBarriers(this.bufferBarriers, this.textureBarriers);

            // Apply barriers
            computeCommandBuffer.Barrier(this.bufferBarriers.ToArray(), this.textureBarriers.ToArray());

            var technique = this.currentMaterialPassResources.EffectTechnique;
            var computeDescription = technique.ShaderStateDescription as ComputeShaderStateDescription;
            // A technique with no compute description hashes to 0 and is cached under that key.
            uint stateHash = (uint)(computeDescription?.GetHashCode() ?? 0);

            // Create or retrieve cached pipeline state
            if (!this.pipelineStateCache.TryGetValue(stateHash, out var pipelineState))
            {
                var pipelineDescription = new ComputePipelineDescription()
                {
                    shaderDescription = this.currentMaterialPassResources.EffectTechnique.ShaderStateDescription as ComputeShaderStateDescription,
                    ResourceLayouts = new ResourceLayout[] { this.currentMaterialPassResources.ResourceLayout },
                };

                // Apply thread group sizes from the technique if specified
                if (technique.ThreadGroupSize != null && technique.ThreadGroupSize.Length >= 3)
                {
                    var groupSizes = technique.ThreadGroupSize;
                    pipelineDescription.ThreadGroupSizeX = groupSizes[0];
                    pipelineDescription.ThreadGroupSizeY = groupSizes[1];
                    pipelineDescription.ThreadGroupSizeZ = groupSizes[2];
                }

                pipelineState = this.graphicsContext.Factory.CreateComputePipeline(ref pipelineDescription);
                // Pipelines live until Destroy disposes them; they are not released when a
                // technique stops being used.
                this.pipelineStateCache.Add(stateHash, pipelineState);
            }
            this.computePipelineState = pipelineState;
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
            // With no compute queue there is nowhere to submit, so this overload fails fast.
            if (this.ComputeCommandQueue == null)
            {
                throw new InvalidOperationException($"{nameof(ComputeTask)} doesn't have a Compute CommandQueue defined");
            }

            var commandBuffer = this.ComputeCommandQueue.CommandBuffer();

            commandBuffer.Begin();
            this.Run(commandBuffer, groupCountX, groupCountY, groupCountZ, pass);
            commandBuffer.End();

            commandBuffer.Commit();
            this.ComputeCommandQueue.Submit();
            // Blocks the calling thread until the GPU finishes, so results are ready on return at
            // the cost of a full queue stall.
            this.ComputeCommandQueue.WaitIdle();
        }

        /// <summary>
        /// Runs the task for a specific command buffer.
        /// </summary>
        /// <param name="computeCommandBuffer">The compute command buffer.</param>
        /// <param name="groupCountX">Number of groups X to dispatch.</param>
        /// <param name="groupCountY">Number of groups Y to dispatch.</param>
        /// <param name="groupCountZ">Number of groups Z to dispatch.</param>
        /// <param name="pass">The pass name to use. Default value is Default.</param>
        public void Run(CommandBuffer computeCommandBuffer, uint groupCountX, uint groupCountY, uint groupCountZ, string pass = "Default")
        {
            // Selects resources, applies barriers and picks the pipeline before the derived class
            // binds its parameters in Prepare.
            this.PrepareComputeTask(computeCommandBuffer, pass);

            this.Prepare(computeCommandBuffer);

            var resourceSet = this.currentMaterialPassResources.ResourceSet;

            // Set pipeline, resources and dispatch
            computeCommandBuffer.SetComputePipelineState(this.computePipelineState);
            computeCommandBuffer.SetResourceSet(resourceSet);
            computeCommandBuffer.Dispatch(groupCountX, groupCountY, groupCountZ);

            // The resources are also queued for deferred release after the dispatch is recorded.
            this.graphicsPresenter?.EnqueueDeferredAction(this.currentMaterialPassResources);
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
            // Group count is rounded up so every thread is covered, e.g. 100 threads in groups of
            // 64 gives 2 groups; the shader must ignore the surplus threads.
            this.Run(
                computeCommandBuffer,
                groupCountX: MathHelper.DivideByMultiple(threadCountX, groupSizeX),
                groupCountY: 1,
                groupCountZ: 1,
                pass: pass);
        }

        /// <summary>
        /// Helper to dispatch a 1 dimensional task where threads are considered independent (no need to sync)
        /// </summary>
        /// <param name="threadCountX">Total thread count</param>
        /// <param name="groupSizeX">Thread count in thread groups (should match compute shader)</param>
        /// <param name="pass">The pass name to use. Default value is Default.</param>
        public void Run1D(uint threadCountX, uint groupSizeX = 64u, string pass = "Default")
        {
            // Submits and waits on the internal queue, with the same rounded-up group count as the
            // overload above.
            this.Run(
                groupCountX: MathHelper.DivideByMultiple(threadCountX, groupSizeX),
                groupCountY: 1,
                groupCountZ: 1,
                pass: pass);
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
            // Each axis is rounded up separately, e.g. 1920 x 1080 in 8 x 8 groups gives 240 x 135
            // groups.
            this.Run(
                computeCommandBuffer,
                groupCountX: MathHelper.DivideByMultiple(threadCountX, groupSizeX),
                groupCountY: MathHelper.DivideByMultiple(threadCountY, groupSizeY),
                groupCountZ: 1,
                pass: pass);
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
            // Same rounding as the overload above, submitted and awaited on the internal queue.
            this.Run(
                groupCountX: MathHelper.DivideByMultiple(threadCountX, groupSizeX),
                groupCountY: MathHelper.DivideByMultiple(threadCountY, groupSizeY),
                groupCountZ: 1,
                pass: pass);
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
            // Each of the three axes is rounded up separately to whole groups; there are no
            // default group sizes here.
            this.Run(
                computeCommandBuffer,
                groupCountX: MathHelper.DivideByMultiple(threadCountX, groupSizeX),
                groupCountY: MathHelper.DivideByMultiple(threadCountY, groupSizeY),
                groupCountZ: MathHelper.DivideByMultiple(threadCountZ, groupSizeZ),
                pass: pass);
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
            // Submits and waits on the internal queue after rounding each axis up to whole groups.
            this.Run(
                groupCountX: MathHelper.DivideByMultiple(threadCountX, groupSizeX),
                groupCountY: MathHelper.DivideByMultiple(threadCountY, groupSizeY),
                groupCountZ: MathHelper.DivideByMultiple(threadCountZ, groupSizeZ),
                pass: pass);
        }

        protected override void Destroy()
        {
            // Base cleanup runs first, then the cached pipelines this task created are disposed.
            base.Destroy();
            foreach (var pipelineState in this.pipelineStateCache.Values)
            {
                pipelineState?.Dispose();
            }
            this.pipelineStateCache.Clear();
            // The queue is only detached, not disposed, since it may be the presenter's shared
            // queue.
            this.ComputeCommandQueue = null;
        }
    }
}
