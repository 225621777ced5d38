using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evergine.Framework.Managers;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Keeps the forward light buffer of a render path: the lights visible to the camera being
    /// collected are written as <see cref="ForwardLightStruct"/> entries, and each object gets a mask
    /// of the entries whose lights reach its bounds.
    /// </summary>
    internal class LightCache : IDisposable
    {
        private readonly RenderManager renderManager;
        private readonly List<Light> collectedLights = new List<Light>();
        private bool disposed;

        /// <summary>
        /// Unmanaged buffer of <see cref="ForwardRenderPath.MaxLightCount"/> entries; the pointer
        /// never changes, so draw contexts may keep it.
        /// </summary>
        public IntPtr LightBuffer { get; private set; }

        /// <summary>
        /// Size of the light buffer in bytes.
        /// </summary>
        public int LightBufferSize { get; private set; }

        public LightCache(RenderManager renderManager)
        {
            this.renderManager = renderManager;
            this.LightBufferSize = (int)ForwardRenderPath.MaxLightCount * Unsafe.SizeOf<ForwardLightStruct>();
            this.LightBuffer = Marshal.AllocHGlobal(this.LightBufferSize);
            unsafe
            {
                Unsafe.InitBlock(this.LightBuffer.ToPointer(), 0, (uint)this.LightBufferSize);
            }
        }

        /// <summary>
        /// Starts a new collection: no light is in the buffer until CollectLights runs.
        /// </summary>
        public void Collect()
        {
            this.collectedLights.Clear();
        }

        /// <summary>
        /// Writes the lights visible to the camera into the buffer (up to the maximum count).
        /// </summary>
        public unsafe void CollectLights(CameraDrawContext drawContext)
        {
            this.collectedLights.Clear();
            if (drawContext == null)
            {
                return;
            }

            var visibleLights = drawContext.CullingResult.VisibleLights;
            var lights = (ForwardLightStruct*)this.LightBuffer;
            for (int i = 0; i < visibleLights.Count && this.collectedLights.Count < ForwardRenderPath.MaxLightCount; i++)
            {
                Light light = visibleLights[i];
                if (light?.Transform == null)
                {
                    continue;
                }

                ref ForwardLightStruct entry = ref lights[this.collectedLights.Count];
                entry = default;
                entry.Position = light.Transform.Position;
                entry.Direction = light.Transform.Forward;
                entry.Left = light.Transform.Left;
                entry.Color = light.LinearColor.AsVector3;
                entry.Intensity = light.Intensity;
                entry.LightType = light.LightType;
                entry.ShadowBias = light.ShadowBias;
                entry.ShadowOpacity = light.ShadowOpacity;
                entry.ShadowMapIndex = light.IsShadowEnabled && light.LightDrawContext != null ? light.LightDrawContext.ShadowMapIndex : -1;
                entry.ShadowProjectionIndex = light.LightDrawContext != null ? light.LightDrawContext.ShadowProjectionIndex : -1;
                if (light is CubemapLight cubemapLight)
                {
                    entry.Radius = cubemapLight.LightRange;
                }
                else if (light is SpotLight spotLight)
                {
                    entry.Radius = spotLight.LightRange;
                    entry.Falloff = spotLight.Falloff;
                }

                this.collectedLights.Add(light);
            }

            drawContext.EffectAutoParamSource.LightCount = (uint)this.collectedLights.Count;
        }

        /// <summary>
        /// Gets the mask of collected lights (bit = buffer index) that reach the bounding box.
        /// </summary>
        public ulong QueryLightMask(DrawContext drawContext, ref BoundingBox boundingBox)
        {
            ulong mask = 0;
            for (int i = 0; i < this.collectedLights.Count; i++)
            {
                if (this.collectedLights[i].Intersects(ref boundingBox))
                {
                    mask |= 1UL << i;
                }
            }

            return mask;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            if (!this.disposed)
            {
                Marshal.FreeHGlobal(this.LightBuffer);
                this.LightBuffer = IntPtr.Zero;
                this.disposed = true;
            }
        }
    }
}
