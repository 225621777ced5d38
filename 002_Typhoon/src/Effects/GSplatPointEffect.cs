/*
 * Wraps a material built from a point-sprite effect and exposes its shader inputs as typed
 * properties, each reading or writing a fixed byte offset in one of two constant buffers, or a
 * texture slot. Constant buffer 1 packs a Vector3 at bytes 0 to 11, a float at byte 12 and a UInt2
 * at byte 16.
 */
namespace Typhoon.Effects
{
    using Evergine.Framework.Graphics;
    using Evergine.Framework.Graphics.Effects;
    using Evergine.Mathematics;

    // Decorator class for Typhoon/GsplatPoint Effect
    [MaterialDecorator("0cd913ab-a39c-400f-81d5-e9f50b763b7f")]
    public class GSplatPointEffect : MaterialDecorator
    {
        /// <summary>
        /// Builds a new material from the effect; the other constructor wraps an existing material,
        /// so its current buffer values are kept.
        /// </summary>
        public GSplatPointEffect(Effect effect) : base(new Material(effect))
        {
        }

        public GSplatPointEffect(Material material) : base(material)
        {
        }

        public Matrix4x4 PerObject_WorldViewProjection
        {
            get
            {
                // A Matrix4x4 is 64 bytes, so this value fills bytes 0 to 63 of constant buffer 0.
                return this.material.CBuffers[0].GetBufferData<Matrix4x4>(0);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<Matrix4x4>(value, 0);
            }
        }

        public Vector3 Properties_Color
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<Vector3>(0);
            }
            set
            {
                this.material.CBuffers[1].SetBufferData<Vector3>(value, 0);
            }
        }

        public float Properties_PointSize
        {
            get
            {
                // Offset 12 is the first byte after the 12-byte Color vector, so both share one
                // 16-byte block.
                return this.material.CBuffers[1].GetBufferData<float>(12);
            }
            set
            {
                this.material.CBuffers[1].SetBufferData<float>(value, 12);
            }
        }

        public UInt2 Properties_Tex_params
        {
            get
            {
                // Occupies bytes 16 to 23, the block after Color and PointSize.
                return this.material.CBuffers[1].GetBufferData<UInt2>(16);
            }
            set
            {
                this.material.CBuffers[1].SetBufferData<UInt2>(value, 16);
            }
        }

        public Evergine.Common.Graphics.Texture TransformA
        {
            get
            {
                return this.material.TextureSlots[0].Texture;
            }
            set
            {
                // Binds the texture to slot 0; the getter reads the same slot back.
                this.material.SetTexture(value, 0);
            }
        }
    }
}
