/*
 * Wraps a material for a point cloud effect and maps its inputs to typed properties. Constant
 * buffer 0 holds a 64-byte world-view-projection matrix. Constant buffer 1 holds three camera
 * vectors at byte offsets 16, 32 and 48, so each one starts its own 16-byte block. Constant buffer
 * 2 holds a sprite size at byte 0, and the points themselves are bound as a structured buffer in
 * slot 0 rather than as a texture.
 */
namespace Typhoon.Effects
{
    using Evergine.Common.Graphics;
    using Evergine.Framework.Graphics;
    using Evergine.Framework.Graphics.Effects;
    using Evergine.Mathematics;

    // Decorator class for Typhoon/PointCloud Effect
    [MaterialDecorator("5507cc42-01ba-48f9-983b-8de4940431c0")]
    public class PointCloudEffect : MaterialDecorator
    {
        /// <summary>
        /// Creates a fresh material from the effect; the second constructor reuses an existing
        /// material with its current values.
        /// </summary>
        public PointCloudEffect(Effect effect) : base(new Material(effect))
        {
        }

        public PointCloudEffect(Material material) : base(material)
        {
        }

        public Matrix4x4 PerDrawCall_WorldViewProj
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<Matrix4x4>(0);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<Matrix4x4>(value, 0);
            }
        }

        public Vector3 PerCamera_CameraUp
        {
            get
            {
                // The camera vectors are spaced 16 bytes apart, so each 12-byte Vector3 occupies a
                // separate block.
                return this.material.CBuffers[1].GetBufferData<Vector3>(16);
            }
            set
            {
                this.material.CBuffers[1].SetBufferData<Vector3>(value, 16);
            }
        }

        public Vector3 PerCamera_CameraRight
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<Vector3>(32);
            }
            set
            {
                this.material.CBuffers[1].SetBufferData<Vector3>(value, 32);
            }
        }

        public Vector3 PerCamera_CameraPosition
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<Vector3>(48);
            }
            set
            {
                this.material.CBuffers[1].SetBufferData<Vector3>(value, 48);
            }
        }

        public float Parameters_PointSpriteSize
        {
            get
            {
                // A single float at the start of constant buffer 2.
                return this.material.CBuffers[2].GetBufferData<float>(0);
            }
            set
            {
                this.material.CBuffers[2].SetBufferData<float>(value, 0);
            }
        }

        public Evergine.Common.Graphics.Buffer PointsBuffer
        {
            get
            {
                // The getter reads the structured buffer held in texture slot 0; the setter binds
                // it through SetSBuffer at the same index.
                return this.material.TextureSlots[0].StructuredBuffer;
            }
            set
            {
                this.material.SetSBuffer(value, 0);
            }
        }
    }
}
