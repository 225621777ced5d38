// Code generated from a template.

using System;
using System.Runtime.CompilerServices;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Mathematics;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Evergine.GaussianSplatting.Effects
{
    [MaterialDecorator("0cd913ab-a39c-400f-81d5-e9f50b763b7f")]
    public class GSplatPointEffect : MaterialDecorator
    {
        /// <summary>
        /// Wraps a new Material built from the effect; the other constructor decorates an existing
        /// material instead.
        /// </summary>
        public GSplatPointEffect(Effect effect)
            : base(new Material(effect))
        {
        }

        public GSplatPointEffect(Material material)
            : base(material)
        {
        }

        /// <summary>
        /// A single combined matrix takes bytes 0-63 of constant buffer 0.
        /// </summary>
        public Matrix4x4 PerObject_WorldViewProjection
        {
            get { return this.material.CBuffers[0].GetBufferData<Matrix4x4>(0); }
            set { this.material.CBuffers[0].SetBufferData(value, 0); }
        }

        /// <summary>
        /// The color spans bytes 0-11 of constant buffer 1, and the point size packs into bytes
        /// 12-15 of the same 16-byte group.
        /// </summary>
        public Vector3 Properties_Color
        {
            get { return this.material.CBuffers[1].GetBufferData<Vector3>(0); }
            set { this.material.CBuffers[1].SetBufferData(value, 0); }
        }

        public float Properties_PointSize
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(12); }
            set { this.material.CBuffers[1].SetBufferData(value, 12); }
        }

        /// <summary>
        /// The texture params start the next 16-byte group at 16.
        /// </summary>
        public UInt2 Properties_Tex_params
        {
            get { return this.material.CBuffers[1].GetBufferData<UInt2>(16); }
            set { this.material.CBuffers[1].SetBufferData(value, 16); }
        }

        /// <summary>
        /// Slots 0 and 1 hold textures and slot 2 the structured buffer; these indices differ from
        /// GSplatEffect, where TransformA sits in slot 1.
        /// </summary>
        public Texture TransformA
        {
            get { return this.material.TextureSlots[0].Texture; }
            set { this.material.SetTexture(value, 0); }
        }

        public Texture SelectionTexture
        {
            get { return this.material.TextureSlots[1].Texture; }
            set { this.material.SetTexture(value, 1); }
        }

        public Buffer SplatData
        {
            get { return this.material.TextureSlots[2].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 2); }
        }
    }
}
