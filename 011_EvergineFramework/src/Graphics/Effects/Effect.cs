using System;
using System.Collections.Generic;
using System.Reflection;
using Evergine.Common;
using Evergine.Common.Dependencies;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects.Analyzer;

namespace Evergine.Framework.Graphics.Effects
{
    /// <summary>
    /// Base class of the different types of shaders which have multiple techniques with multiple passes.
    /// </summary>
    public abstract class Effect : DisposableObject, ILoadable, IDependencyObject
    {
        /// <summary>
        /// Directives array.
        /// </summary>
        protected DirectivesGroup[] directivesGroups;

        /// <summary>
        /// Passes array.
        /// </summary>
        protected string[] passes;

        /// <summary>
        /// Dictionary of cached techniques.
        /// </summary>
        protected Dictionary<int, EffectTechnique> techniquesCached;

        /// <summary>
        /// Graphics context
        /// </summary>
        public GraphicsContext graphicsContext;

        /// <summary>
        /// Resource layout info of the complete effect
        /// </summary>
        protected GraphicsResourceInfo[] graphicsResourcesInfo;

        /// <summary>
        /// The Constant buffer pool.
        /// </summary>
        public ConstantBufferPool ConstantBufferPool;

        /// <summary>
        /// The shared cbuffer.
        /// </summary>
        protected Dictionary<int, ConstantBuffer> sharedCBufferBySlot;

        /// <summary>
        /// Gets the effect type.
        /// </summary>
        public abstract ShaderAnalyzer.EffectTypes EffectType { get; }

        /// <summary>
        /// When an effect is updated, this event is raised.
        /// </summary>
        public event EventHandler<ILoadable> Invalidated;

        /// <summary>
        /// Gets the stored dependencies
        /// </summary>
        public Lazy<List<IDependencyLink>> Dependencies { get; } = new Lazy<List<IDependencyLink>>();

        /// <inheritdoc/>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets the reader version.
        /// </summary>
        public Version ReaderVersion => Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// Gets the shared CBuffer by slot.
        /// </summary>
        public Dictionary<int, ConstantBuffer> SharedCBufferBySlot
        {
            // Reading this property may allocate GPU constant buffers and a new
            // ConstantBufferPool. Before the first read, graphicsResourcesInfo and graphicsContext
            // must already be set.
            get
            {
                // Create shared resources on demand
                //   - If we create the resources in constructor, then the resources will be created even if we dont' need (for example using the effect as container of methods)
                //   - If create the resources always by demand, then all methods are much more complicated
                if (this.sharedCBufferBySlot == null)
                {
                    // CreateSharedResources assigns the field before it fills it, so the getter
                    // cannot recurse into itself from there.
                    this.CreateSharedResources();
                }

                return this.sharedCBufferBySlot;
            }
        }

        /// <summary>
        /// Gets the array of the available (or possible active) directives.
        /// </summary>
        /// <value>
        /// The array of the directives.
        /// </value>
        public DirectivesGroup[] Directives => this.CollectDirectives();

        /// <summary>
        /// Gets the compiled passes.
        /// </summary>
        /// <value>
        /// The compile passes.
        /// </value>
        public string[] Passes => this.passes;

        /// <summary>
        /// Gets graphics resources information.
        /// </summary>
        /// <returns>
        /// Information about graphics resources needed.
        /// </returns>
        public GraphicsResourceInfo[] GraphicsResourcesInfo => this.graphicsResourcesInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="Effect" /> class.
        /// </summary>
        public Effect() => this.Id = Guid.NewGuid();

        /// <summary>
        /// Gets the effect technique (compiles and creates resources if it was not previously done) with the specified parameters.
        /// </summary>
        /// <param name="passName">The pass name.</param>
        /// <param name="activeDirectives">The active directives.</param>
        /// <returns>The effect technique.</returns>
        public abstract EffectTechnique GetEffectTechnique(string passName, string[] activeDirectives);

        /// <summary>
        /// Determines whether a pass is required with specified directives.
        /// </summary>
        /// <param name="passName">Name of the pass.</param>
        /// <param name="activeDirectives">The directives.</param>
        /// <returns>
        ///   <c>true</c> if pass is required; otherwise, <c>false</c>.
        /// </returns>
        public abstract bool IsPassRequiredWithDirectives(string passName, string[] activeDirectives);

        /// <summary>
        /// Collect directives.
        /// </summary>
        /// <returns>Directives found in the shader.</returns>
        protected virtual DirectivesGroup[] CollectDirectives() => this.directivesGroups;

        /// <inheritdoc/>
        protected override void Destroy()
        {
            // Every constructor creates techniquesCached, so this loop only depends on the effect
            // having been constructed. Each cached technique owns its shader objects and resource
            // layout, so those are released here and not by the technique.
            foreach (var technique in this.techniquesCached.Values)
            {
                // dispose the shader state description.
                switch (technique.ShaderStateDescription)
                {
                    // Shader stages the pass does not use stay null, which is why every stage is
                    // disposed through a null-conditional call.
                    case GraphicsShaderStateDescription graphicsDescription:
                        graphicsDescription.VertexShader?.Dispose();
                        graphicsDescription.HullShader?.Dispose();
                        graphicsDescription.DomainShader?.Dispose();
                        graphicsDescription.GeometryShader?.Dispose();
                        graphicsDescription.PixelShader?.Dispose();
                        break;
                    case ComputeShaderStateDescription computeDescription:
                        computeDescription.ComputeShader?.Dispose();
                        break;
                }

                // dispose the resource layout.
                technique.ResourceLayout.Dispose();
            }

            // remove techniques
            this.techniquesCached.Clear();

            // remove objects pooled
            this.ConstantBufferPool?.Dispose();

            // remove shared constant buffers.
            if (this.sharedCBufferBySlot != null)
            {
                // Only buffers whose update policy is not Custom were ever put in this dictionary.
                // Custom buffers are not owned here and are not disposed.
                foreach (var sharedCBuffer in this.sharedCBufferBySlot)
                {
                    sharedCBuffer.Value.Dispose();
                }

                // Setting the field to null lets the SharedCBufferBySlot getter rebuild the
                // buffers if it is read after destruction.
                this.sharedCBufferBySlot = null;
            }

            // Unregistering comes last, after every graphics resource owned by this effect has
            // been released.
            LoadableDependenciesManager.Unregister(this);
        }

        /// <summary>
        /// Creates shared resources.
        /// </summary>
        protected void CreateSharedResources()
        {
            // The field is assigned first so that the property access below returns this same
            // dictionary and does not trigger creation again.
            this.sharedCBufferBySlot = new Dictionary<int, ConstantBuffer>();
            // graphicsResourcesInfo must be non-null here. A Library effect never calls this
            // method, because it has no resource layout.
            for (int i = 0; i < this.graphicsResourcesInfo.Length; i++)
            {
                GraphicsResourceInfo graphicsResourceInfo = this.graphicsResourcesInfo[i];
                if (graphicsResourceInfo.Type == GraphicsResourceInfo.ResourceTypes.ConstantBuffer)
                {
                    // A resource typed as ConstantBuffer is expected to be a ConstantBufferInfo.
                    // Its UpdatePolicy is read immediately, so any other type would fail at that
                    // point.
                    var constantBufferInfo = graphicsResourceInfo as ConstantBufferInfo;

                    // Buffers with the Custom policy are supplied by the caller. One shared buffer
                    // is created per slot for every other policy, so two infos with the same slot
                    // would make Add throw.
                    if (constantBufferInfo.UpdatePolicy != UpdatePolicy.Custom)
                    {
                        var constanBuffer = new ConstantBuffer(this.graphicsContext, constantBufferInfo, true);
                        this.SharedCBufferBySlot.Add(constantBufferInfo.Slot, constanBuffer);
                    }
                }
            }

            // The pool is created after the shared buffers exist, and it replaces any pool built
            // by an earlier call.
            this.ConstantBufferPool = new ConstantBufferPool(this);
        }

        /// <summary>
        /// Invalidate the loadable element.
        /// </summary>
        /// <param name="newInstance">Loadable new instance.</param>
        public void Invalidate(ILoadable newInstance) => this.Invalidated?.Invoke(this, newInstance);

        /// <summary>
        /// Get required resource layout for buffer, textures and samplers
        /// </summary>
        /// <param name="resourceLayoutUsage">The resource usage.</param>
        /// <returns>Defined resource layout with slots</returns>
        protected ResourceLayout GetResourceLayout(GraphicsResourceUsage[] resourceLayoutUsage)
        {
            // Elements are grouped by kind in a fixed order: constant buffers, structured buffers,
            // textures, samplers, then read/write resources. Inside each group they follow the
            // order of graphicsResourcesInfo.
            List<LayoutElementDescription> layoutElementDescriptions = new List<LayoutElementDescription>();

            // Constant Buffers
            for (int i = 0; i < this.graphicsResourcesInfo.Length; i++)
            {
                if (this.graphicsResourcesInfo[i] is ConstantBufferInfo constantBufferInfo)
                {
                    // resourceLayoutUsage is indexed in parallel with graphicsResourcesInfo, so it
                    // must be at least as long and in the same order.
                    GraphicsResourceUsage resourceLayout = resourceLayoutUsage[i];
                    // Only PerDrawCall and PerView buffers are marked dynamic, so they can be
                    // rebound with different offsets. Every other policy binds statically.
                    bool isDynamic = (constantBufferInfo.UpdatePolicy == UpdatePolicy.PerDrawCall) || (constantBufferInfo.UpdatePolicy == UpdatePolicy.PerView);
                    // A Custom buffer reserves 0 bytes because its storage is not allocated by
                    // this effect. Every other buffer reserves its full declared size.
                    uint allocatedBytes = constantBufferInfo.UpdatePolicy == UpdatePolicy.Custom ? 0 : constantBufferInfo.Size;

                    // A Stages value of Undefined means no stage of this pass reads the resource,
                    // so the resource is left out of the layout.
                    if (resourceLayout.Stages != ShaderStages.Undefined)
                    {
                        layoutElementDescriptions.Add(new LayoutElementDescription((uint)constantBufferInfo.Slot, ResourceType.ConstantBuffer, resourceLayout.Stages, isDynamic, allocatedBytes));
                    }
                }
            }

            // Structured Buffers
            for (int i = 0; i < this.graphicsResourcesInfo.Length; i++)
            {
                if (this.graphicsResourcesInfo[i] is StructuredBufferInfo structuredBufferInfo)
                {
                    GraphicsResourceUsage resourceLayout = resourceLayoutUsage[i];
                    if ((structuredBufferInfo != null) && (resourceLayout.Stages != ShaderStages.Undefined))
                    {
                        layoutElementDescriptions.Add(new LayoutElementDescription((uint)structuredBufferInfo.Slot, ResourceType.StructuredBuffer, resourceLayout.Stages, false, 0));
                    }
                }
            }

            // Texture
            for (int i = 0; i < this.graphicsResourcesInfo.Length; i++)
            {
                if (this.graphicsResourcesInfo[i] is TextureInfo textureInfo)
                {
                    GraphicsResourceUsage layoutUsage = resourceLayoutUsage[i];
                    if ((textureInfo != null) && (layoutUsage.Stages != ShaderStages.Undefined))
                    {
                        layoutElementDescriptions.Add(new LayoutElementDescription((uint)textureInfo.Slot, ResourceType.Texture, layoutUsage.Stages, false, 0));
                    }
                }
            }

            // Samplers
            for (int i = 0; i < this.graphicsResourcesInfo.Length; i++)
            {
                if (this.graphicsResourcesInfo[i] is SamplerInfo samplerInfo)
                {
                    GraphicsResourceUsage resourceLayout = resourceLayoutUsage[i];
                    if ((samplerInfo != null) && (resourceLayout.Stages != ShaderStages.Undefined))
                    {
                        layoutElementDescriptions.Add(new LayoutElementDescription((uint)samplerInfo.Slot, ResourceType.Sampler, resourceLayout.Stages, false, 0));
                    }
                }
            }

            // UAVs
            for (int i = 0; i < this.graphicsResourcesInfo.Length; i++)
            {
                if (this.graphicsResourcesInfo[i] is UnorderedAccessBufferInfo uabInfo)
                {
                    GraphicsResourceUsage resourceLayout = resourceLayoutUsage[i];
                    if ((uabInfo != null) && (resourceLayout.Stages != ShaderStages.Undefined))
                    {
                        // A read/write resource becomes either a read/write texture or a
                        // read/write structured buffer, and the same slot numbering is kept for
                        // both.
                        if (uabInfo.IsTexture())
                        {
                            layoutElementDescriptions.Add(new LayoutElementDescription((uint)uabInfo.Slot, ResourceType.TextureReadWrite, resourceLayout.Stages, false, 0));
                        }
                        else
                        {
                            layoutElementDescriptions.Add(new LayoutElementDescription((uint)uabInfo.Slot, ResourceType.StructuredBufferReadWrite, resourceLayout.Stages, false, 0));
                        }
                    }
                }
            }

            // Create resource layout
            ResourceLayoutDescription resourceLayoutDescriptionConstantBuffers = new ResourceLayoutDescription(layoutElementDescriptions.ToArray());
            // The caller owns the returned layout. Destroy releases it through the cached
            // technique.
            return this.graphicsContext.Factory.CreateResourceLayout(ref resourceLayoutDescriptionConstantBuffers);
        }

        /// <inheritdoc/>
        public void ReleaseUnusedMemory()
        {
        }
    }
}
