/*
 * Extends BaseMaterial with an id, an instancing flag, a transparency order bias and a render
 * layer. The effect, textures and samplers it is given, and its layer description, are registered
 * with LoadableDependenciesManager under the member name and slot used to set them, and Destroy
 * unregisters the material. Clone builds a second material on the same effect and copies its state
 * without going through those setters.
 */
using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Common.Dependencies;
using Evergine.Common.Graphics;
using Evergine.Common.Graphics.VertexFormats;
using Evergine.Common.Helpers;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Managers;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Evergine.Framework.Graphics
{
    public class Material : BaseMaterial, ILoadable, IDependencyObject
    {
        /// <summary>
        /// Raised by Invalidate with the replacement instance as the argument.
        /// </summary>
        public event EventHandler<ILoadable> Invalidated;

        public Lazy<List<IDependencyLink>> Dependencies { get; } = new Lazy<List<IDependencyLink>>();

        /// <summary>
        /// Gets or sets a value indicating whether the instances can use BaseInstancing.
        /// </summary>
        public bool AllowInstancing { get; set; }

        /// <summary>
        /// Gets or sets the order bias used for transparency sorting.
        /// </summary>
        [RenderPropertyAsInput(-512, 511, AsSlider = true, DesiredChange = 1, DesiredLargeChange = 5)]
        public int OrderBias
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether the material was loaded from assets service.
        /// </summary>
        public bool LoadedFromAssetsService { get; internal set; }

        /// <summary>
        /// Gets or sets the layer description.
        /// </summary>
        public RenderLayerDescription LayerDescription
        {
            get
            {
                return this.layerDescriptionLink.Value;
            }

            set
            {
                // Assigning the current layer does nothing. Otherwise the state-changed handler
                // moves from the old layer to the new one, so only the current layer forwards
                // changes, and then a material state change is raised; either side may be null.
                if (this.layerDescriptionLink.Value != value)
                {
                    if (this.layerDescriptionLink.Value is not null)
                    {
                        this.layerDescriptionLink.Value.RenderLayerStateChanged -= this.FireRenderLayerStateChanged;
                    }

                    this.layerDescriptionLink.Value = value;
                    if (this.layerDescriptionLink.Value is not null)
                    {
                        this.layerDescriptionLink.Value.RenderLayerStateChanged += this.FireRenderLayerStateChanged;
                    }

                    this.FireMaterialStateChanged();
                }
            }
        }

        /// <inheritdoc />
        public Guid Id { get; set; }

        /// <summary>
        /// Version of the executing assembly, not of any stored data.
        /// </summary>
        public System.Version ReaderVersion => Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// Enables dependency links for both textures and samplers.
        /// </summary>
        public Material(Effect effect)
            : this(effect, true, true)
        {
        }

        public Material(
            Effect effect,
            bool isTexturesDependencyLinkEnabled,
            bool isSamplersDependencyLinkEnabled)
            : base(effect)
        {
            this.IsTexturesDependencyLinkEnabled = isTexturesDependencyLinkEnabled;
            this.IsSamplersDependencyLinkEnabled = isSamplersDependencyLinkEnabled;

            // Every instance gets a fresh id, clones included.
            this.Id = Guid.NewGuid();

            // Created in the constructor because both accessors of LayerDescription go through
            // this link.
            this.layerDescriptionLink = LoadableDependenciesManager.RegisterPropertyDependencyLink<RenderLayerDescription>(this, nameof(this.LayerDescription));
        }

        protected override void InitilizeEffect(Effect effect)
        {
            // Ignored once destruction has started or the material is disposed.
            if (this.isDestroying || this.Disposed)
            {
                return;
            }

            // Registered under this method's name before base initialization runs.
            LoadableDependenciesManager.RegisterDelegateDependencyLink(this, effect, nameof(this.InitilizeEffect));

            base.InitilizeEffect(effect);

            if (this.effect is null)
            {
                // A missing effect is only logged; no exception is thrown here.
                Trace.TraceError($"Effect is null for Material with ID: {this.Id}");
            }
        }

        public override void SetTexture(Texture texture, int slot = 0)
        {
            // A link is registered only when the slot's texture actually changes and texture links
            // are enabled. Base SetTexture runs in every case.
            if (this.TextureSlots[slot].Texture != texture)
            {
                if (this.IsTexturesDependencyLinkEnabled)
                {
                   LoadableDependenciesManager.RegisterDelegateDependencyLink(this, texture, nameof(this.SetTexture), slot);
                }
            }

            base.SetTexture(texture, slot);
        }

        public override void SetSampler(SamplerState sampler, int slot = 0)
        {
            // Unlike SetTexture, an out-of-range slot or an unchanged sampler makes the whole call
            // a no-op, including the base call.
            if (slot < this.SamplerSlots.Length
                && this.SamplerSlots[slot].Sampler != sampler)
            {
                if (this.IsSamplersDependencyLinkEnabled)
                {
                    LoadableDependenciesManager.RegisterDelegateDependencyLink(this, sampler, nameof(this.SetSampler), slot);
                }

                base.SetSampler(sampler, slot);
            }
        }

        public void Invalidate(ILoadable newInstance)
        {
            this.Invalidated?.Invoke(this, newInstance);
        }

        protected override void Destroy()
        {
            // Base teardown runs first, then the dependency registration is removed.
            base.Destroy();

            // Unregister this instance from LoadableDependenciesManager
            LoadableDependenciesManager.Unregister(this);
        }

        public Material Clone()
        {
            // Uses the same effect and link flags, but the constructor assigns a new Id.
            Material cloned = new Material(this.Effect, this.IsTexturesDependencyLinkEnabled, this.IsSamplersDependencyLinkEnabled);

            if (this.activeDirectivesNames != null)
            {
                // Copies the array so the clone gets its own directive list.
                cloned.ActiveDirectivesNames = (string[])this.ActiveDirectivesNames.Clone();
            }

            cloned.LayerDescription = this.LayerDescription;
            cloned.OrderBias = this.OrderBias;
            cloned.AllowInstancing = this.AllowInstancing;

            for (int i = 0; i < this.CBuffers.Length; i++)
            {
                ConstantBuffer thisCBuffer = this.CBuffers[i];

                // Only buffers with the Default update policy are copied, and other buffers keep
                // what the new material set up. The copy takes the source buffer's size, and both
                // materials come from the same effect, so the layouts match index by index. The
                // buffer is marked dirty so the copied data counts as changed.
                if (thisCBuffer.CBufferInfo.UpdatePolicy == BufferUpdatePolicy.Default)
                {
                    ConstantBuffer clonedCBuffer = cloned.CBuffers[i];
                    unsafe
                    {
                        Unsafe.CopyBlock((void*)clonedCBuffer.Data, (void*)thisCBuffer.Data, thisCBuffer.Size);
                    }

                    clonedCBuffer.Dirty = true;
                }
            }

            // Slot arrays are copied element by element, which bypasses SetTexture and SetSampler,
            // so no dependency links are registered for the clone's slots.
            this.TextureSlots.CopyTo(cloned.TextureSlots, 0);
            this.SamplerSlots.CopyTo(cloned.SamplerSlots, 0);
            this.UABuffers.CopyTo(cloned.UABuffers, 0);

            return cloned;
        }

        /// <inheritdoc />
        public void ReleaseUnusedMemory()
        {
        }

        /// <summary>
        /// The layer description value.
        /// </summary>
        private readonly LoadableDependencyLink<RenderLayerDescription> layerDescriptionLink;
        /// <summary>
        /// Fixed by the constructor. This flag and the next one decide whether SetTexture and
        /// SetSampler register links.
        /// </summary>
        private bool IsTexturesDependencyLinkEnabled;
        private bool IsSamplersDependencyLinkEnabled;
    }
}
