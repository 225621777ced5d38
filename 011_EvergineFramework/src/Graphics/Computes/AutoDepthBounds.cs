/*
 * Gives typed access to the bindings of a depth compute effect: one Vector2 in constant buffer 0,
 * a depth source in texture slot 0, and a float result buffer in UA slot 0.
 */
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;
using Evergine.Framework.Graphics.Effects;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics.Computes
{
    [MaterialDecorator("d9736e8c-45e9-4cb4-97ab-a671b03b59b1")]
    public class AutoDepthBounds : ComputeTaskDecorator
    {
        public AutoDepthBounds(Effect effect)
            : base(new ComputeTask(effect))
        {
        }

        public AutoDepthBounds(ComputeTask computeTask)
            : base(computeTask)
        {
        }

        // Vector2: Params.DepthRemap
        public Vector2 Params_DepthRemap
        {
            get { return this.material.CBuffers[0].GetBufferData<Vector2>(0); }
            set { this.material.CBuffers[0].SetBufferData(value, 0); }
        }

        // Texture2D<Vector4>: Depth
        public Texture Depth
        {
            // Depth and DepthView both address texture slot 0, one as a Texture and one as a
            // TextureView, so they are two ways to fill a single binding.
            get { return this.material.TextureSlots[0].Texture; }
            set { this.material.SetTexture(value, 0); }
        }

        // Texture2D<Single>: DepthView
        public TextureView DepthView
        {
            get { return this.material.TextureSlots[0].TextureView; }
            set { this.material.SetTextureView(value, 0); }
        }

        // Out Single[]: Output
        public Buffer Output
        {
            // Read-write buffers have their own index space, separate from texture slots, so UA
            // slot 0 here does not clash with texture slot 0.
            get { return this.material.UABuffers[0].UABuffer; }
            set { this.material.SetUABuffer(value, 0); }
        }
    }
}
