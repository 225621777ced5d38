namespace Typhoon.Effects.Rendering;

using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Common.Attributes;

/// <summary>
/// MaterialDecorator for Rendering/Distribute
/// </summary>
[MaterialDecorator("438c1757-ee8f-498a-a7af-298fea2d65b2")]
public class Distribute : ComputeTaskDecorator
{

    /// <summary>
    /// Initializes a new instance of the <see cref="Distribute" /> class.
    /// </summary>
    /// <param name="effect">The Effect</param>
    public Distribute(Effect effect) : base(new ComputeTask(effect))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Distribute" /> class.
    /// </summary>
    /// <param name="computeTask">The Compute Task</param>
    public Distribute(ComputeTask computeTask) : base(computeTask)
    {
    }

    /// <summary>
    /// Gets or sets the value of NumPoints
    /// </summary>
    public uint ParamsBuffer_NumPoints { get => this.material.CBuffers[0].GetBufferData<uint>(0); set => this.material.CBuffers[0].SetBufferData<uint>(value, 0); }

    /// <summary>
    /// Gets or sets the value of Offset
    /// </summary>
    public uint ParamsBuffer_Offset { get => this.material.CBuffers[0].GetBufferData<uint>(4); set => this.material.CBuffers[0].SetBufferData<uint>(value, 4); }

    /// <summary>
    /// Gets or sets the value of InputBuffer
    /// </summary>
    public Evergine.Common.Graphics.Buffer InputBuffer { get => this.material.TextureSlots[0].StructuredBuffer; set => this.material.SetSBuffer(value, 0); }

    /// <summary>
    /// Gets or sets the value of DistributeIndicesBuffer
    /// </summary>
    public Evergine.Common.Graphics.Buffer DistributeIndicesBuffer { get => this.material.TextureSlots[1].StructuredBuffer; set => this.material.SetSBuffer(value, 1); }

    /// <summary>
    /// Gets or sets the value of PointBuffer0
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer0 { get => this.material.UABuffers[0].UABuffer; set => this.material.SetUABuffer(value, 0); }

    /// <summary>
    /// Gets or sets the value of PointBuffer1
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer1 { get => this.material.UABuffers[1].UABuffer; set => this.material.SetUABuffer(value, 1); }

    /// <summary>
    /// Gets or sets the value of PointBuffer2
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer2 { get => this.material.UABuffers[2].UABuffer; set => this.material.SetUABuffer(value, 2); }

    /// <summary>
    /// Gets or sets the value of PointBuffer3
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer3 { get => this.material.UABuffers[3].UABuffer; set => this.material.SetUABuffer(value, 3); }

    /// <summary>
    /// Gets or sets the value of PointBuffer4
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer4 { get => this.material.UABuffers[4].UABuffer; set => this.material.SetUABuffer(value, 4); }

    /// <summary>
    /// Gets or sets the value of PointBuffer5
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer5 { get => this.material.UABuffers[5].UABuffer; set => this.material.SetUABuffer(value, 5); }

    /// <summary>
    /// Gets or sets the value of PointBuffer6
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer6 { get => this.material.UABuffers[6].UABuffer; set => this.material.SetUABuffer(value, 6); }

    /// <summary>
    /// Gets or sets the value of PointBuffer7
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer7 { get => this.material.UABuffers[7].UABuffer; set => this.material.SetUABuffer(value, 7); }

    /// <summary>
    /// Gets or sets the value of PointBuffer8
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer8 { get => this.material.UABuffers[8].UABuffer; set => this.material.SetUABuffer(value, 8); }

    /// <summary>
    /// Gets or sets the value of PointBuffer9
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer9 { get => this.material.UABuffers[9].UABuffer; set => this.material.SetUABuffer(value, 9); }
}
