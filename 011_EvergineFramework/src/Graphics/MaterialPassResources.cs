/*
 * Binds one material to one named pass and a set of active directives. The constructor resolves
 * the effect technique once, and the GPU resource set is built lazily on the first read of
 * ResourceSet. Render states start from the material's layer description and are then patched by
 * the technique's override list. Each override's name and value strings are parsed into a
 * rasterizer, blend, depth-stencil or stencil-reference field. Setter registration walks the
 * material's constant buffers and texture slots, skips anything the technique never reads or that
 * has no semantic, and hands the rest to MaterialResourceSetters. Destroy raises
 * ResourceSetChanged once more and then detaches every listener.
 */
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Graphics.Effects.Analyzer;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using System;
using System.Diagnostics;
using ConstantBufferInfo = Evergine.Framework.Graphics.Effects.Analyzer.ConstantBufferInfo;
using ParameterInfo = Evergine.Framework.Graphics.Effects.Analyzer.ParameterInfo;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// MaterialPassResources class.
    /// </summary>
    public class MaterialPassResources : DisposableObject, GraphicsPresenter.IDeferredAction
    {
        /// <summary>
        /// The material.
        /// </summary>
        public readonly BaseMaterial Material;

        /// <summary>
        /// The pass name.
        /// </summary>
        public readonly string PassName;

        /// <summary>
        /// The active directives.
        /// </summary>
        public readonly string[] ActiveDirectives;

        /// <summary>
        /// The effect technique.
        /// </summary>
        public readonly EffectTechnique EffectTechnique;

        /// <summary>
        /// Deferred so that building the resource set costs nothing until ResourceSet is first
        /// read. The factory closure captures this instance, and with the default Lazy mode the set
        /// is built only once even if several threads read ResourceSet together.
        /// DisposePendingResources checks IsValueCreated so that it never forces the set into
        /// existence.
        /// </summary>
        private Lazy<MaterialPassResourceSet> materialPassResourceSet;

        /// <summary>
        /// Gets the resource layout.
        /// </summary>
        /// <value>
        /// The resource layout.
        /// </value>
        public ResourceLayout ResourceLayout => this.EffectTechnique?.ResourceLayout;

        /// <summary>
        /// Gets the resource set.
        /// </summary>
        /// <value>
        /// The resource set.
        /// </value>
        public ResourceSet ResourceSet => this.materialPassResourceSet.Value.ResourceSet;

        /// <summary>
        /// Gets the render states.
        /// </summary>
        /// <value>
        /// The render states.
        /// </value>
        /// <exception cref="System.Exception">ComputeTask doesn't allow to use RenderStates</exception>
        public RenderStateDescription RenderStates
        {
            // Recomputed on every read: the material's states are fetched again and the whole
            // override list is parsed again, so each access pays that parsing cost.
            get
            {
                // Only a Material carries a layer description; any other BaseMaterial falls
                // through to the exception below.
                if (this.Material is Material mat)
                {
                    // A Material with no layer description starts from
                    // RenderStateDescription.Default rather than failing.
                    RenderStateDescription renderStates = mat.LayerDescription?.RenderState ?? RenderStateDescription.Default;
                    // A null or empty override list leaves the material's states as they are;
                    // otherwise UpdatedRenderStates applies each override in array order.
                    if (this.EffectTechnique.OverrideRenderLayerProperties != null && this.EffectTechnique.OverrideRenderLayerProperties.Length > 0)
                    {
                        OverridedRenderLayerProperty[] overrideProperties = this.EffectTechnique.OverrideRenderLayerProperties;
                        return this.UpdatedRenderStates(renderStates, overrideProperties);
                    }

                    return renderStates;
                }

                // Reached for every BaseMaterial that is not a Material, so callers must only read
                // RenderStates on passes of a Material.
                throw new Exception("ComputeTask doesn't allow to use RenderStates");
            }
        }

        private GraphicsContext graphicsContext => this.Material.Effect.graphicsContext;

        /// <summary>
        /// Occurs when [resource set changed].
        /// </summary>
        public event EventHandler ResourceSetChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialPassResources" /> class.
        /// </summary>
        /// <param name="material">The material.</param>
        /// <param name="activeDirectives">The active directives.</param>
        /// <param name="passName">Name of the pass.</param>
        public MaterialPassResources(BaseMaterial material, string[] activeDirectives, string passName)
        {
            this.Material = material;
            this.ActiveDirectives = activeDirectives;
            this.PassName = passName;
            // The technique is resolved only here, from the pass name and directives. Changing the
            // contents of the ActiveDirectives array later does not select another technique.
            // Material.Effect must already be set when the constructor runs.
            this.EffectTechnique = this.Material.Effect.GetEffectTechnique(passName, this.ActiveDirectives);

            // Only the factory is stored here; MaterialPassResourceSet receives this instance when
            // the set is first needed, by which time every readonly field above has been assigned.
            this.materialPassResourceSet = new Lazy<MaterialPassResourceSet>(() =>
            {
                return new MaterialPassResourceSet(this);
            });
        }

        /// <summary>
        /// Fires the resource setchanged.
        /// </summary>
        public void FireResourceSetchanged()
        {
            // Passes null as the event arguments, so handlers must not read e; with no subscribers
            // the call does nothing.
            this.ResourceSetChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Clean all resources allocated.
        /// </summary>
        protected override void Destroy()
        {
            // Listeners are told one last time before the handlers are dropped, so anything
            // holding this pass's resource set learns that the pass is going away.
            this.FireResourceSetchanged();
            // Clearing the event releases every subscriber reference, and any later
            // FireResourceSetchanged call reaches no one.
            this.ResourceSetChanged = null;
        }

        /// <summary>
        /// Updates the material setters.
        /// </summary>
        /// <param name="materialSetters">The material setters.</param>
        public void UpdateMaterialSetters(MaterialResourceSetters materialSetters, bool cbuferSetters = true, bool textureSetters = true)
        {
            // Both flags default to true. Constant-buffer setters are registered before texture
            // setters, and either group can be refreshed alone by passing false for the other.
            if (cbuferSetters)
            {
                this.UpdateCBufferSetters(materialSetters);
            }

            if (textureSetters)
            {
                this.UpdateTextureSetters(materialSetters);
            }
        }

        /// <summary>
        /// Updates the cbuffer setters.
        /// </summary>
        /// <param name="materialSetters">The material setters.</param>
        public void UpdateCBufferSetters(MaterialResourceSetters materialSetters)
        {
            // Walks the material's constant buffers, not the technique's, so each buffer is looked
            // up in the technique's usage table before any of its parameters are considered.
            var cbuffers = this.Material.CBuffers;
            for (int i = 0; i < cbuffers.Length; i++)
            {
                ConstantBufferInfo cbufferInfo = cbuffers[i].CBufferInfo;
                // Throws when the technique has no usage entry with this buffer's type and slot,
                // so a buffer the technique does not declare at all aborts the whole update.
                GraphicsResourceUsage cbufferResourceUsage = this.FindResourceUsage(cbufferInfo);
                // A Stages mask of zero means no shader stage of this technique reads the buffer,
                // so none of its parameters get setters for this pass.
                if (cbufferResourceUsage.Stages == 0)
                {
                    // Unused cbuffer.
                    continue;
                }

                var parameters = cbufferInfo.Parameters;
                // Each parameter is checked on its own, so one buffer can end up with setters for
                // only some of its parameters.
                for (int j = 0; j < parameters.Length; j++)
                {
                    ParameterInfo parameterInfo = parameters[j];

                    // Matched by byte offset inside the buffer; FindParameterUsage throws if no
                    // usage entry shares the parameter's offset.
                    ParameterUsage parameterUsage = FindParameterUsage(cbufferResourceUsage as ConstantBufferUsage, parameterInfo);
                    // Unused parameters are dropped only for PerModel and PerDrawCall buffers. For
                    // example, a parameter this pass never reads is skipped in a PerModel buffer,
                    // yet in a buffer with any other update policy it still gets a setter.
                    if (!parameterUsage.IsUsed && (cbufferInfo.UpdatePolicy == UpdatePolicy.PerModel || cbufferInfo.UpdatePolicy == UpdatePolicy.PerDrawCall))
                    {
                        // If the cbuffer is not update per draw call it needs to be filled here because parameter can be used in other passes.
                        // Non used parameter.
                        continue;
                    }

                    // Parameters without a semantic get no automatic setter; their values are left
                    // for code outside this class to supply.
                    if (parameterInfo.Semantic == ParameterSemantic.None)
                    {
                        // Manual parameter.
                        continue;
                    }

                    // The buffer's slot is passed along so the setter writes into the matching
                    // constant buffer.
                    materialSetters.SetCBufferParameter(parameterInfo, cbufferInfo.Slot);
                }
            }
        }

        /// <summary>
        /// Registers automatic texture setters for the pass. Unlike constant buffers there is no
        /// parameter level, so each texture is either set as a whole or skipped.
        /// </summary>
        private void UpdateTextureSetters(MaterialResourceSetters materialSetters)
        {
            // Applies the same filtering as for constant buffers, per texture slot, with one extra
            // guard for slots that carry no texture info.
            TextureSlot[] textureSlots = this.Material.TextureSlots;
            for (int i = 0; i < textureSlots.Length; i++)
            {
                Effects.Analyzer.TextureInfo textureInfo = textureSlots[i].TextureInfo;
                // A null TextureInfo has nothing to match against the technique, so it must be
                // skipped before FindResourceUsage, which reads its Type and Slot.
                if (textureInfo == null)
                {
                    // Texture is not used
                    continue;
                }

                // Throws, as on the constant-buffer path, when the technique has no usage entry of
                // this type and slot.
                GraphicsResourceUsage resourceUsage = this.FindResourceUsage(textureInfo);
                if (resourceUsage.Stages == 0)
                {
                    // Unused texture.
                    continue;
                }

                // Textures without a semantic are left for code outside this class to bind.
                if (textureInfo.Semantic == TextureSemantic.None)
                {
                    // Manual texture.
                    continue;
                }

                // Only textures that carry a semantic and are read by at least one stage reach the
                // setters.
                materialSetters.SetTexture(textureInfo);
            }
        }

        private void CBuffer_BufferRefreshed(object sender, Buffer e)
        {
            this.FireResourceSetchanged();
        }

        /// <summary>
        /// Finds the input resource usage.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <returns>The resource usage.</returns>
        /// <exception cref="System.Exception">ResourceUsage not found</exception>
        public GraphicsResourceUsage FindResourceUsage(GraphicsResourceInfo info)
        {
            // Linear search over the technique's usage list. Type and slot must both match and the
            // first match wins, so resources of different types may share a slot number without
            // clashing.
            foreach (var item in this.EffectTechnique.GraphicsResourcesUsage)
            {
                if (item.Type == info.Type && item.Slot == info.Slot)
                {
                    return item;
                }
            }

            // The resource name is placed in the message to identify which buffer or texture the
            // technique lacks.
            throw new Exception("ResourceUsage not found for Resource:" + info.Name + " ");
        }

        /// <summary>
        /// Called by UpdateCBufferSetters for each parameter of a buffer the pass reads; it is
        /// static because it uses no instance state.
        /// </summary>
        internal static ParameterUsage FindParameterUsage(ConstantBufferUsage cbufferUsage, ParameterInfo parameter)
        {
            // Only the offset is compared, so parameters are identified by their position in the
            // buffer rather than by name, and the first entry at that offset is returned.
            foreach (var item in cbufferUsage.Parameters)
            {
                if (item.Offset == parameter.Offset)
                {
                    return item;
                }
            }

            // Thrown when the usage list has no entry at the parameter's offset.
            throw new Exception("ParameterUsage not found for Parameter:" + parameter.Name);
        }

        /// <summary>
        /// Adapt the original renderstate to make an specific version with the properties stablished by the techniquen renderLayer.
        /// </summary>
        /// <param name="originalRenderStates">Original RenderStatesDescription from material</param>
        /// <param name="overrideProperties">Properties from EffectTechnique</param>
        /// <returns>RenderState description with new properties</returns>
        private RenderStateDescription UpdatedRenderStates(RenderStateDescription originalRenderStates, OverridedRenderLayerProperty[] overrideProperties)
        {
            // Starts from the material's description, and overrides are layered on top in array
            // order, so when two entries name the same property the later one wins. For example,
            // CullMode=None followed by CullMode=Back ends with Back.
            RenderStateDescription updatedRenderStates = originalRenderStates;

            // Update properties
            for (int i = 0; i < overrideProperties.Length; i++)
            {
                var overridedProperty = overrideProperties[i];
                // Each entry is applied independently; an entry that fails to parse is logged and
                // skipped without stopping the loop.
                this.UpdatedProperty(ref updatedRenderStates, overridedProperty);
            }

            return updatedRenderStates;
        }

        public void DisposePendingResources()
        {
            // Checking IsValueCreated keeps a never-used pass from building its resource set only
            // to dispose nothing.
            if(materialPassResourceSet.IsValueCreated)
            {
                this.materialPassResourceSet.Value.DisposePendingResources();
            }
        }

        /// <summary>
        /// Applies one override to the description passed by ref, so the change lands directly in
        /// the working value held by UpdatedRenderStates.
        /// </summary>
        private void UpdatedProperty(ref RenderStateDescription renderStates, OverridedRenderLayerProperty property)
        {
            // Names are matched exactly and case-sensitively, and a name with no case here falls
            // to default and is ignored. A value that fails to parse is reported through
            // Trace.TraceError and leaves the states unchanged.
            switch (property.Name)
            {
                case "FillMode":
                    // Enum values are parsed ignoring letter case. Enum.TryParse also accepts
                    // plain numeric text such as "1", even for numbers that match no declared
                    // member.
                    if (Enum.TryParse(property.Value, true, out FillMode fillMode))
                    {
                        // Writing only on a difference leaves the state untouched when the
                        // override repeats the material's own value.
                        if (renderStates.RasterizerState.FillMode != fillMode)
                        {
                            // The rasterizer state is copied to a local, one field is changed, and
                            // the whole state is assigned back. This pattern recurs in the cases
                            // below and also works when the nested state is a value type.
                            var rasterizerState = renderStates.RasterizerState;
                            rasterizerState.FillMode = fillMode;
                            renderStates.RasterizerState = rasterizerState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to FillMode");
                    }

                    break;
                case "CullMode":
                    // CullMode uses the same case-insensitive enum parse as FillMode and writes
                    // into the rasterizer state.
                    if (Enum.TryParse(property.Value, true, out CullMode cullMode))
                    {
                        if (renderStates.RasterizerState.CullMode != cullMode)
                        {
                            var rasterizerState = renderStates.RasterizerState;
                            rasterizerState.CullMode = cullMode;
                            renderStates.RasterizerState = rasterizerState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to CullMode");
                    }

                    break;
                case "FrontCounterClockwise":
                    // bool.TryParse accepts "true" or "false" in any letter case; text such as "1"
                    // or "yes" fails and is logged.
                    if (bool.TryParse(property.Value, out bool frontCounterClockwise))
                    {
                        if (renderStates.RasterizerState.FrontCounterClockwise != frontCounterClockwise)
                        {
                            var rasterizerState = renderStates.RasterizerState;
                            rasterizerState.FrontCounterClockwise = frontCounterClockwise;
                            renderStates.RasterizerState = rasterizerState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to FrontCounterClockwise");
                    }

                    break;
                case "DepthBias":
                    // int.TryParse takes whole numbers only: "2" is applied, while "2.5" is logged
                    // and ignored.
                    if (int.TryParse(property.Value, out int depthBias))
                    {
                        if (renderStates.RasterizerState.DepthBias != depthBias)
                        {
                            var rasterizerState = renderStates.RasterizerState;
                            rasterizerState.DepthBias = depthBias;
                            renderStates.RasterizerState = rasterizerState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to DepthBias");
                    }

                    break;
                // The name must be written exactly as DepthBiasCLamp, with the capital L; the
                // spelling DepthBiasClamp matches no case and is ignored silently.
                case "DepthBiasCLamp":
                    // Parsed with int.TryParse in the same way as DepthBias.
                    if (int.TryParse(property.Value, out int depthBiasClamp))
                    {
                        if (renderStates.RasterizerState.DepthBiasClamp != depthBiasClamp)
                        {
                            var rasterizerState = renderStates.RasterizerState;
                            rasterizerState.DepthBiasClamp = depthBiasClamp;
                            renderStates.RasterizerState = rasterizerState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to DepthBiasCLamp");
                    }

                    break;
                case "SlopeScaledDepthBias":
                    // Also parsed as a whole number: "1" is applied, while "0.5" is logged and
                    // left out.
                    if (int.TryParse(property.Value, out int slopeScaledDepthBias))
                    {
                        if (renderStates.RasterizerState.SlopeScaledDepthBias != slopeScaledDepthBias)
                        {
                            var rasterizerState = renderStates.RasterizerState;
                            rasterizerState.SlopeScaledDepthBias = slopeScaledDepthBias;
                            renderStates.RasterizerState = rasterizerState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to SlopeScaledDepthBias");
                    }

                    break;
                case "DepthClipEnable":
                    // The bool overrides for depth clipping, scissor testing and line antialiasing
                    // all target the rasterizer state in the same way.
                    if (bool.TryParse(property.Value, out bool depthClipEnable))
                    {
                        if (renderStates.RasterizerState.DepthClipEnable != depthClipEnable)
                        {
                            var rasterizerState = renderStates.RasterizerState;
                            rasterizerState.DepthClipEnable = depthClipEnable;
                            renderStates.RasterizerState = rasterizerState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to DepthClipEnable");
                    }

                    break;
                case "ScissorEnable":
                    if (bool.TryParse(property.Value, out bool scissorEnable))
                    {
                        if (renderStates.RasterizerState.ScissorEnable != scissorEnable)
                        {
                            var rasterizerState = renderStates.RasterizerState;
                            rasterizerState.ScissorEnable = scissorEnable;
                            renderStates.RasterizerState = rasterizerState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to ScissorEnable");
                    }

                    break;
                case "AntialiasedLineEnable":
                    if (bool.TryParse(property.Value, out bool antialiasedLineEnable))
                    {
                        if (renderStates.RasterizerState.AntialiasedLineEnable != antialiasedLineEnable)
                        {
                            var rasterizerState = renderStates.RasterizerState;
                            rasterizerState.AntialiasedLineEnable = antialiasedLineEnable;
                            renderStates.RasterizerState = rasterizerState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to AntialiasedLineEnable");
                    }

                    break;
                // Blend overrides reach only render target 0; no case here addresses any other
                // render target.
                case "RT0BlendEnable":
                    if (bool.TryParse(property.Value, out bool rt0BlendEnable))
                    {
                        if (renderStates.BlendState.RenderTarget0.BlendEnable != rt0BlendEnable)
                        {
                            // Here the copied part is the description of render target 0, which is
                            // written back into BlendState.RenderTarget0.
                            var renderState = renderStates.BlendState.RenderTarget0;
                            renderState.BlendEnable = rt0BlendEnable;
                            renderStates.BlendState.RenderTarget0 = renderState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to RT0BlendEnable");
                    }

                    break;
                case "RT0SourceBlendColor":
                    // Source and destination blend factors, for both color and alpha, are all
                    // parsed into the Blend enum, ignoring case.
                    if (Enum.TryParse(property.Value, true, out Blend rt0SourceBlendColor))
                    {
                        if (renderStates.BlendState.RenderTarget0.SourceBlendColor != rt0SourceBlendColor)
                        {
                            var renderState = renderStates.BlendState.RenderTarget0;
                            renderState.SourceBlendColor = rt0SourceBlendColor;
                            renderStates.BlendState.RenderTarget0 = renderState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to RT0SourceBlendColor");
                    }

                    break;
                case "RT0DestinationBlendColor":
                    if (Enum.TryParse(property.Value, true, out Blend rt0DestinationBlendColor))
                    {
                        if (renderStates.BlendState.RenderTarget0.DestinationBlendColor != rt0DestinationBlendColor)
                        {
                            var renderState = renderStates.BlendState.RenderTarget0;
                            renderState.DestinationBlendColor = rt0DestinationBlendColor;
                            renderStates.BlendState.RenderTarget0 = renderState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to RT0DestinationBlendColor");
                    }

                    break;
                case "RT0BlendOperationColor":
                    // Color and alpha blend operations are parsed into BlendOperation.
                    if (Enum.TryParse(property.Value, true, out BlendOperation rt0BlendOperationColor))
                    {
                        if (renderStates.BlendState.RenderTarget0.BlendOperationColor != rt0BlendOperationColor)
                        {
                            var renderState = renderStates.BlendState.RenderTarget0;
                            renderState.BlendOperationColor = rt0BlendOperationColor;
                            renderStates.BlendState.RenderTarget0 = renderState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to RT0BlendOperationColor");
                    }

                    break;
                case "RT0SourceBlendAlpha":
                    if (Enum.TryParse(property.Value, true, out Blend rt0SourceBlendAlpha))
                    {
                        if (renderStates.BlendState.RenderTarget0.SourceBlendAlpha != rt0SourceBlendAlpha)
                        {
                            var renderState = renderStates.BlendState.RenderTarget0;
                            renderState.SourceBlendAlpha = rt0SourceBlendAlpha;
                            renderStates.BlendState.RenderTarget0 = renderState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to RT0SourceBlendAlpha");
                    }

                    break;
                case "RT0DestinationBlendAlpha":
                    if (Enum.TryParse(property.Value, true, out Blend rt0DestinationBlendAlpha))
                    {
                        if (renderStates.BlendState.RenderTarget0.DestinationBlendAlpha != rt0DestinationBlendAlpha)
                        {
                            var renderState = renderStates.BlendState.RenderTarget0;
                            renderState.DestinationBlendAlpha = rt0DestinationBlendAlpha;
                            renderStates.BlendState.RenderTarget0 = renderState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to RT0DestinationBlendAlpha");
                    }

                    break;
                case "RT0BlendOperationAlpha":
                    if (Enum.TryParse(property.Value, true, out BlendOperation rt0BlendOperationAlpha))
                    {
                        if (renderStates.BlendState.RenderTarget0.BlendOperationAlpha != rt0BlendOperationAlpha)
                        {
                            var renderState = renderStates.BlendState.RenderTarget0;
                            renderState.BlendOperationAlpha = rt0BlendOperationAlpha;
                            renderStates.BlendState.RenderTarget0 = renderState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to RT0BlendOperationAlpha");
                    }

                    break;
                case "RT0ColorWriteChannels":
                    // Enum.TryParse also accepts a comma-separated list of names and combines them
                    // bitwise, so several channels can be given in one value.
                    if (Enum.TryParse(property.Value, true, out ColorWriteChannels rt0ColorWriteChannels))
                    {
                        if (renderStates.BlendState.RenderTarget0.ColorWriteChannels != rt0ColorWriteChannels)
                        {
                            var renderState = renderStates.BlendState.RenderTarget0;
                            renderState.ColorWriteChannels = rt0ColorWriteChannels;
                            renderStates.BlendState.RenderTarget0 = renderState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to RT0ColorWriteChannels");
                    }

                    break;
                case "AlphaToCoverageEnable":
                    // AlphaToCoverageEnable and IndependentBlendEnable live on the blend state
                    // itself rather than on a render target, so the whole blend state is copied
                    // and written back.
                    if (bool.TryParse(property.Value, out bool alphaToCoverageEnable))
                    {
                        if (renderStates.BlendState.AlphaToCoverageEnable != alphaToCoverageEnable)
                        {
                            var blendState = renderStates.BlendState;
                            blendState.AlphaToCoverageEnable = alphaToCoverageEnable;
                            renderStates.BlendState = blendState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to AlphaToCoverageEnable");
                    }

                    break;
                case "IndependentBlendEnable":
                    if (bool.TryParse(property.Value, out bool independentBlendEnable))
                    {
                        if (renderStates.BlendState.IndependentBlendEnable != independentBlendEnable)
                        {
                            var blendState = renderStates.BlendState;
                            blendState.IndependentBlendEnable = independentBlendEnable;
                            renderStates.BlendState = blendState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to IndependentBlendEnable");
                    }

                    break;
                // Depth-stencil overrides copy the whole depth-stencil state, change one field and
                // write it back.
                case "DepthEnable":
                    if (bool.TryParse(property.Value, out bool depthEnable))
                    {
                        if (renderStates.DepthStencilState.DepthEnable != depthEnable)
                        {
                            var depthStencilState = renderStates.DepthStencilState;
                            depthStencilState.DepthEnable = depthEnable;
                            renderStates.DepthStencilState = depthStencilState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to DepthEnable");
                    }

                    break;
                case "DepthWriteMask":
                    // DepthWriteMask is given here as a boolean value and is parsed with
                    // bool.TryParse.
                    if (bool.TryParse(property.Value, out bool depthWriteMask))
                    {
                        if (renderStates.DepthStencilState.DepthWriteMask != depthWriteMask)
                        {
                            var depthStencilState = renderStates.DepthStencilState;
                            depthStencilState.DepthWriteMask = depthWriteMask;
                            renderStates.DepthStencilState = depthStencilState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to DepthWriteMask");
                    }

                    break;
                case "DepthFunction":
                    // Comparison functions, for depth here and for each stencil face below, are
                    // parsed into ComparisonFunction.
                    if (Enum.TryParse(property.Value, true, out ComparisonFunction depthFunction))
                    {
                        if (renderStates.DepthStencilState.DepthFunction != depthFunction)
                        {
                            var depthStencilState = renderStates.DepthStencilState;
                            depthStencilState.DepthFunction = depthFunction;
                            renderStates.DepthStencilState = depthStencilState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to DepthFunction");
                    }

                    break;
                case "StencilEnable":
                    if (bool.TryParse(property.Value, out bool stencilEnable))
                    {
                        if (renderStates.DepthStencilState.StencilEnable != stencilEnable)
                        {
                            var depthStencilState = renderStates.DepthStencilState;
                            depthStencilState.StencilEnable = stencilEnable;
                            renderStates.DepthStencilState = depthStencilState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to StencilEnable");
                    }

                    break;
                case "StencilReadMask":
                    // byte.TryParse limits masks to the range 0 through 255; "256" or "-1" fails
                    // and is logged.
                    if (byte.TryParse(property.Value, out byte stencilReadMask))
                    {
                        if (renderStates.DepthStencilState.StencilReadMask != stencilReadMask)
                        {
                            var stencilState = renderStates.DepthStencilState;
                            stencilState.StencilReadMask = stencilReadMask;
                            renderStates.DepthStencilState = stencilState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to StencilReadMask");
                    }

                    break;
                case "StencilWriteMask":
                    // Uses the same 0 to 255 range as the read mask.
                    if (byte.TryParse(property.Value, out byte stencilWriteMask))
                    {
                        if (renderStates.DepthStencilState.StencilWriteMask != stencilWriteMask)
                        {
                            var stencilState = renderStates.DepthStencilState;
                            stencilState.StencilWriteMask = stencilWriteMask;
                            renderStates.DepthStencilState = stencilState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to StencilWriteMask");
                    }

                    break;
                case "FrontFaceStencilFailOperation":
                    // Front-face stencil operations are copied out of DepthStencilState.FrontFace,
                    // changed, and written back into FrontFace.
                    if (Enum.TryParse(property.Value, true, out StencilOperation frontFaceStencilFailOperation))
                    {
                        if (renderStates.DepthStencilState.FrontFace.StencilFailOperation != frontFaceStencilFailOperation)
                        {
                            var frontFaceStencilState = renderStates.DepthStencilState.FrontFace;
                            frontFaceStencilState.StencilFailOperation = frontFaceStencilFailOperation;
                            renderStates.DepthStencilState.FrontFace = frontFaceStencilState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to FrontFaceStencilFailOperation");
                    }

                    break;
                case "FrontFaceStencilDepthFailOperation":
                    if (Enum.TryParse(property.Value, true, out StencilOperation frontFaceStencilDepthFailOperation))
                    {
                        if (renderStates.DepthStencilState.FrontFace.StencilDepthFailOperation != frontFaceStencilDepthFailOperation)
                        {
                            var frontFaceStencilState = renderStates.DepthStencilState.FrontFace;
                            frontFaceStencilState.StencilDepthFailOperation = frontFaceStencilDepthFailOperation;
                            renderStates.DepthStencilState.FrontFace = frontFaceStencilState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to FrontFaceStencilDepthFailOperation");
                    }

                    break;

                case "FrontFaceStencilPassOperation":
                    if (Enum.TryParse(property.Value, true, out StencilOperation frontFaceStencilPassOperation))
                    {
                        if (renderStates.DepthStencilState.FrontFace.StencilPassOperation != frontFaceStencilPassOperation)
                        {
                            var frontFaceStencilState = renderStates.DepthStencilState.FrontFace;
                            frontFaceStencilState.StencilPassOperation = frontFaceStencilPassOperation;
                            renderStates.DepthStencilState.FrontFace = frontFaceStencilState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to FrontFaceStencilPassOperation");
                    }

                    break;
                case "FrontFaceStencilFunction":
                    // The per-face stencil function is parsed ignoring case, like DepthFunction.
                    if (Enum.TryParse(property.Value, true, out ComparisonFunction frontFaceStencilFunction))
                    {
                        if (renderStates.DepthStencilState.FrontFace.StencilFunction != frontFaceStencilFunction)
                        {
                            var frontFaceStencilState = renderStates.DepthStencilState.FrontFace;
                            frontFaceStencilState.StencilFunction = frontFaceStencilFunction;
                            renderStates.DepthStencilState.FrontFace = frontFaceStencilState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to FrontFaceStencilFunction");
                    }

                    break;
                case "BackFaceStencilFailOperation":
                    // The back-face cases mirror the front-face ones but read and write
                    // DepthStencilState.BackFace.
                    if (Enum.TryParse(property.Value, true, out StencilOperation backceStencilFailOperation))
                    {
                        if (renderStates.DepthStencilState.BackFace.StencilFailOperation != backceStencilFailOperation)
                        {
                            var backceStencilState = renderStates.DepthStencilState.BackFace;
                            backceStencilState.StencilFailOperation = backceStencilFailOperation;
                            renderStates.DepthStencilState.BackFace = backceStencilState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to BackFaceStencilFailOperation");
                    }

                    break;
                case "BackFaceStencilDepthFailOperation":
                    if (Enum.TryParse(property.Value, true, out StencilOperation backFaceStencilDepthFailOperation))
                    {
                        if (renderStates.DepthStencilState.BackFace.StencilDepthFailOperation != backFaceStencilDepthFailOperation)
                        {
                            var backFaceStencilState = renderStates.DepthStencilState.BackFace;
                            backFaceStencilState.StencilDepthFailOperation = backFaceStencilDepthFailOperation;
                            renderStates.DepthStencilState.BackFace = backFaceStencilState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to BackFaceStencilDepthFailOperation");
                    }

                    break;

                case "BackFaceStencilPassOperation":
                    if (Enum.TryParse(property.Value, true, out StencilOperation backFaceStencilPassOperation))
                    {
                        if (renderStates.DepthStencilState.BackFace.StencilPassOperation != backFaceStencilPassOperation)
                        {
                            var backFaceStencilState = renderStates.DepthStencilState.BackFace;
                            backFaceStencilState.StencilPassOperation = backFaceStencilPassOperation;
                            renderStates.DepthStencilState.BackFace = backFaceStencilState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to BackFaceStencilPassOperation");
                    }

                    break;
                case "BackFaceStencilFunction":
                    if (Enum.TryParse(property.Value, true, out ComparisonFunction backFaceStencilFunction))
                    {
                        if (renderStates.DepthStencilState.BackFace.StencilFunction != backFaceStencilFunction)
                        {
                            var backFaceStencilState = renderStates.DepthStencilState.BackFace;
                            backFaceStencilState.StencilFunction = backFaceStencilFunction;
                            renderStates.DepthStencilState.BackFace = backFaceStencilState;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to BackFaceStencilFunction");
                    }

                    break;
                case "StencilReference":
                    // The stencil reference sits directly on the description, so it is set without
                    // copying a nested state.
                    if (int.TryParse(property.Value, out int stencilReference))
                    {
                        if (renderStates.StencilReference != stencilReference)
                        {
                            renderStates.StencilReference = stencilReference;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"RenderState Property: {property.Value} failed while it was parsing to StencilReference");
                    }

                    break;
                // Unrecognized names end here and change nothing, with no error logged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Implements GraphicsPresenter.IDeferredAction by forwarding to DisposePendingResources,
        /// so it has no effect while the resource set has not been created.
        /// </summary>
        public void ExecuteDeferred()
        {
            this.DisposePendingResources();
        }
    }
}
