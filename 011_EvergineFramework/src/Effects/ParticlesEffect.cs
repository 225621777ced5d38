using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Mathematics;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Evergine.Framework.Effects;

/// <summary>
/// ParticlesDraw effect class.
/// </summary>
[MaterialDecorator("5d0ed39b-6526-4c39-8de0-d00d78ba5de0")]
public class ParticlesEffect : MaterialDecorator
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ParticlesEffect" /> class.
    /// </summary>
    /// <param name="effect">The effect.</param>
    public ParticlesEffect(Effect effect)
        : base(new Material(effect))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ParticlesEffect" /> class.
    /// </summary>
    /// <param name="material">The material.</param>
    public ParticlesEffect(Material material)
        : base(material)
    {
    }

    /// <summary>
    /// Gets or sets the IViewProj.
    /// </summary>
    public Matrix4x4 Matrices_ViewProj
    {
        get
        {
            // ViewProj fills bytes 0 to 63, with WorldInverse directly after at 64 to 127.
            return this.material.CBuffers[0].GetBufferData<Matrix4x4>(0);
        }

        set
        {
            this.material.CBuffers[0].SetBufferData(value, 0);
        }
    }

    /// <summary>
    /// Gets or sets the IWorldInverse.
    /// </summary>
    public Matrix4x4 Matrices_WorldInverse
    {
        get
        {
            return this.material.CBuffers[0].GetBufferData<Matrix4x4>(64);
        }

        set
        {
            this.material.CBuffers[0].SetBufferData(value, 64);
        }
    }

    /// <summary>
    /// Gets or sets the CameraUp.
    /// </summary>
    public Vector3 Matrices_CameraUp
    {
        get
        {
            // CameraUp at 128 and CameraRight at 144 each start a 16-byte row, leaving four unused
            // bytes after each Vector3.
            return this.material.CBuffers[0].GetBufferData<Vector3>(128);
        }

        set
        {
            this.material.CBuffers[0].SetBufferData(value, 128);
        }
    }

    /// <summary>
    /// Gets or sets the CameraRight.
    /// </summary>
    public Vector3 Matrices_CameraRight
    {
        get
        {
            return this.material.CBuffers[0].GetBufferData<Vector3>(144);
        }

        set
        {
            this.material.CBuffers[0].SetBufferData(value, 144);
        }
    }

    /// <summary>
    /// Gets or sets the ParticleTexture.
    /// </summary>
    public Texture ParticleTexture
    {
        get
        {
            return this.material.TextureSlots[0].Texture;
        }

        set
        {
            this.material.SetTexture(value, 0);
        }
    }

    /// <summary>
    /// Gets or sets the ParticleBuffer.
    /// </summary>
    public Buffer ParticleBuffer
    {
        get
        {
            // The particle buffer is bound read-only in TextureSlots[1], next to the texture in
            // slot 0, and is not a writable UABuffers entry.
            return this.material.TextureSlots[1].StructuredBuffer;
        }

        set
        {
            this.material.SetSBuffer(value, 1);
        }
    }

    /// <summary>
    /// Gets or sets the sampler.
    /// </summary>
    public SamplerState Sampler
    {
        get
        {
            return this.material.SamplerSlots[0].Sampler;
        }

        set
        {
            this.material.SetSampler(value, 0);
        }
    }
}
