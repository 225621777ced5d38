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
    [MaterialDecorator("600243df-cd10-43ef-aec0-ce3c680821dd")]
    public class GSplatEffect : MaterialDecorator
    {
        /// <summary>
        /// Wraps a new Material built from the effect; each property setter then writes into that
        /// material's constant buffers or resource slots.
        /// </summary>
        public GSplatEffect(Effect effect)
            : base(new Material(effect))
        {
        }

        /// <summary>
        /// Decorates an existing material, so writes through this wrapper change that material's
        /// data.
        /// </summary>
        public GSplatEffect(Material material)
            : base(material)
        {
        }

        /// <summary>
        /// The model matrix takes bytes 0-63 of constant buffer 0.
        /// </summary>
        public Matrix4x4 PerObject_Matrix_model
        {
            get { return this.material.CBuffers[0].GetBufferData<Matrix4x4>(0); }
            set { this.material.CBuffers[0].SetBufferData(value, 0); }
        }

        /// <summary>
        /// Constant buffer 1 holds the view matrix at 0 and the projection matrix at 64, 64 bytes
        /// each.
        /// </summary>
        public Matrix4x4 Matrices_CamView
        {
            get { return this.material.CBuffers[1].GetBufferData<Matrix4x4>(0); }
            set { this.material.CBuffers[1].SetBufferData(value, 0); }
        }

        public Matrix4x4 Matrices_CamProjection
        {
            get { return this.material.CBuffers[1].GetBufferData<Matrix4x4>(64); }
            set { this.material.CBuffers[1].SetBufferData(value, 64); }
        }

        /// <summary>
        /// This float3 covers bytes 128-139, so the far plane fits into the rest of the same
        /// 16-byte group at 140.
        /// </summary>
        public Vector3 Matrices_View_position
        {
            get { return this.material.CBuffers[1].GetBufferData<Vector3>(128); }
            set { this.material.CBuffers[1].SetBufferData(value, 128); }
        }

        public float Matrices_FarPlane
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(140); }
            set { this.material.CBuffers[1].SetBufferData(value, 140); }
        }

        /// <summary>
        /// The near plane starts the next 16-byte group at 144.
        /// </summary>
        public float Matrices_NearPlane
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(144); }
            set { this.material.CBuffers[1].SetBufferData(value, 144); }
        }

        /// <summary>
        /// In constant buffer 2 the viewport size takes bytes 0-7, the texture params 8-15, the
        /// cursor 16-23 and the alpha threshold 24-27.
        /// </summary>
        public Vector2 ViewportParams_Viewport
        {
            get { return this.material.CBuffers[2].GetBufferData<Vector2>(0); }
            set { this.material.CBuffers[2].SetBufferData(value, 0); }
        }

        public UInt2 ViewportParams_Tex_params
        {
            get { return this.material.CBuffers[2].GetBufferData<UInt2>(8); }
            set { this.material.CBuffers[2].SetBufferData(value, 8); }
        }

        public UInt2 ViewportParams_Cursor
        {
            get { return this.material.CBuffers[2].GetBufferData<UInt2>(16); }
            set { this.material.CBuffers[2].SetBufferData(value, 16); }
        }

        public float ViewportParams_AlphaThreshold
        {
            get { return this.material.CBuffers[2].GetBufferData<float>(24); }
            set { this.material.CBuffers[2].SetBufferData(value, 24); }
        }

        /// <summary>
        /// Starts at 32, the next 16-byte boundary, which leaves bytes 28-31 unused; the color
        /// spans bytes 32-43.
        /// </summary>
        public Vector3 ViewportParams_SelectionColor
        {
            get { return this.material.CBuffers[2].GetBufferData<Vector3>(32); }
            set { this.material.CBuffers[2].SetBufferData(value, 32); }
        }

        /// <summary>
        /// The selection id fills the last 4 bytes of the group that starts at 32.
        /// </summary>
        public uint ViewportParams_CurrentSelectionID
        {
            get { return this.material.CBuffers[2].GetBufferData<uint>(44); }
            set { this.material.CBuffers[2].SetBufferData(value, 44); }
        }

        /// <summary>
        /// The preview color begins the next 16-byte group at 48.
        /// </summary>
        public Vector3 ViewportParams_PreviewSelectionColor
        {
            get { return this.material.CBuffers[2].GetBufferData<Vector3>(48); }
            set { this.material.CBuffers[2].SetBufferData(value, 48); }
        }

        /// <summary>
        /// Texture slots 0-5 hold the splat textures in declaration order; each getter reads back
        /// whatever the slot currently holds.
        /// </summary>
        public Texture SplatColor
        {
            get { return this.material.TextureSlots[0].Texture; }
            set { this.material.SetTexture(value, 0); }
        }

        public Texture TransformA
        {
            get { return this.material.TextureSlots[1].Texture; }
            set { this.material.SetTexture(value, 1); }
        }

        public Texture TransformB
        {
            get { return this.material.TextureSlots[2].Texture; }
            set { this.material.SetTexture(value, 2); }
        }

        public Texture SplatOrder
        {
            get { return this.material.TextureSlots[3].Texture; }
            set { this.material.SetTexture(value, 3); }
        }

        public Texture SplatSH
        {
            get { return this.material.TextureSlots[4].Texture; }
            set { this.material.SetTexture(value, 4); }
        }

        public Texture SelectionTexture
        {
            get { return this.material.TextureSlots[5].Texture; }
            set { this.material.SetTexture(value, 5); }
        }

        /// <summary>
        /// The structured buffer shares the slot numbering with the textures and takes slot 6.
        /// </summary>
        public Buffer SplatViewData
        {
            get { return this.material.TextureSlots[6].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 6); }
        }
    }
}
