namespace Typhoon.Effects.Rendering.Compute;

using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Common.Attributes;

/// <summary>
/// MaterialDecorator for Rendering/Compute/ClearDepth
/// </summary>
[MaterialDecorator("1fa8122f-aba4-44fe-acaa-8b6079951ecd")]
public class ClearDepth : ComputeTaskDecorator
{

    /// <summary>
    /// Initializes a new instance of the <see cref="ClearDepth" /> class.
    /// </summary>
    /// <param name="effect">The Effect</param>
    public ClearDepth(Effect effect) : base(new ComputeTask(effect))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ClearDepth" /> class.
    /// </summary>
    /// <param name="computeTask">The Compute Task</param>
    public ClearDepth(ComputeTask computeTask) : base(computeTask)
    {
    }

    /// <summary>
    /// Gets or sets the value of NumPixels
    /// </summary>
    public uint ParamsBuffer_NumPixels { get => this.material.CBuffers[0].GetBufferData<uint>(0); set => this.material.CBuffers[0].SetBufferData<uint>(value, 0); }

    /// <summary>
    /// Gets or sets the value of DepthBuffer
    /// </summary>
    public Evergine.Common.Graphics.Buffer DepthBuffer { get => this.material.UABuffers[0].UABuffer; set => this.material.SetUABuffer(value, 0); }

    /// <summary>
    /// Gets or sets the value of CurrentFrameReprojectBuffer
    /// </summary>
    public Evergine.Common.Graphics.Buffer CurrentFrameReprojectBuffer { get => this.material.UABuffers[1].UABuffer; set => this.material.SetUABuffer(value, 1); }

    /// <summary>
    /// Gets or sets the value of RGBuffer
    /// </summary>
    public Evergine.Common.Graphics.Buffer RGBuffer { get => this.material.UABuffers[2].UABuffer; set => this.material.SetUABuffer(value, 2); }

    /// <summary>
    /// Gets or sets the value of BSBuffer
    /// </summary>
    public Evergine.Common.Graphics.Buffer BSBuffer { get => this.material.UABuffers[3].UABuffer; set => this.material.SetUABuffer(value, 3); }
}
