namespace Typhoon.Effects.Selection;

using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Common.Attributes;

/// <summary>
/// MaterialDecorator for Selection/MouseOnPointCloud
/// </summary>
[MaterialDecorator("e49bd2a5-70b6-4856-96ff-64121f919443")]
public class MouseOnPointCloud : ComputeTaskDecorator
{

    /// <summary>
    /// Initializes a new instance of the <see cref="MouseOnPointCloud" /> class.
    /// </summary>
    /// <param name="effect">The Effect</param>
    public MouseOnPointCloud(Effect effect) : base(new ComputeTask(effect))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MouseOnPointCloud" /> class.
    /// </summary>
    /// <param name="computeTask">The Compute Task</param>
    public MouseOnPointCloud(ComputeTask computeTask) : base(computeTask)
    {
    }

    /// <summary>
    /// Gets or sets the value of Pixel
    /// </summary>
    public Evergine.Mathematics.UInt2 ParamsBuffer_Pixel { get => this.material.CBuffers[0].GetBufferData<Evergine.Mathematics.UInt2>(0); set => this.material.CBuffers[0].SetBufferData<Evergine.Mathematics.UInt2>(value, 0); }

    /// <summary>
    /// Gets or sets the value of OffsetPixel
    /// </summary>
    public Evergine.Mathematics.UInt2 ParamsBuffer_OffsetPixel { get => this.material.CBuffers[0].GetBufferData<Evergine.Mathematics.UInt2>(8); set => this.material.CBuffers[0].SetBufferData<Evergine.Mathematics.UInt2>(value, 8); }

    /// <summary>
    /// Gets or sets the value of WindowSize
    /// </summary>
    public Evergine.Mathematics.UInt2 ParamsBuffer_WindowSize { get => this.material.CBuffers[0].GetBufferData<Evergine.Mathematics.UInt2>(16); set => this.material.CBuffers[0].SetBufferData<Evergine.Mathematics.UInt2>(value, 16); }

    /// <summary>
    /// Gets or sets the value of DistanceMultiplier
    /// </summary>
    public uint ParamsBuffer_DistanceMultiplier { get => this.material.CBuffers[0].GetBufferData<uint>(24); set => this.material.CBuffers[0].SetBufferData<uint>(value, 24); }

    /// <summary>
    /// Gets or sets the value of NumYThreads
    /// </summary>
    public uint ParamsBuffer_NumYThreads { get => this.material.CBuffers[0].GetBufferData<uint>(28); set => this.material.CBuffers[0].SetBufferData<uint>(value, 28); }

    /// <summary>
    /// Gets or sets the value of PreviousPos
    /// </summary>
    public Evergine.Mathematics.Vector3 ParamsBuffer_PreviousPos { get => this.material.CBuffers[0].GetBufferData<Evergine.Mathematics.Vector3>(32); set => this.material.CBuffers[0].SetBufferData<Evergine.Mathematics.Vector3>(value, 32); }

    /// <summary>
    /// Gets or sets the value of CurrentFrameReprojectBuffer
    /// </summary>
    public Evergine.Common.Graphics.Buffer CurrentFrameReprojectBuffer { get => this.material.TextureSlots[0].StructuredBuffer; set => this.material.SetSBuffer(value, 0); }

    /// <summary>
    /// Gets or sets the value of PointBuffer0
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer0 { get => this.material.TextureSlots[1].StructuredBuffer; set => this.material.SetSBuffer(value, 1); }

    /// <summary>
    /// Gets or sets the value of PointBuffer1
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer1 { get => this.material.TextureSlots[2].StructuredBuffer; set => this.material.SetSBuffer(value, 2); }

    /// <summary>
    /// Gets or sets the value of PointBuffer2
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer2 { get => this.material.TextureSlots[3].StructuredBuffer; set => this.material.SetSBuffer(value, 3); }

    /// <summary>
    /// Gets or sets the value of PointBuffer3
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer3 { get => this.material.TextureSlots[4].StructuredBuffer; set => this.material.SetSBuffer(value, 4); }

    /// <summary>
    /// Gets or sets the value of PointBuffer4
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer4 { get => this.material.TextureSlots[5].StructuredBuffer; set => this.material.SetSBuffer(value, 5); }

    /// <summary>
    /// Gets or sets the value of PointBuffer5
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer5 { get => this.material.TextureSlots[6].StructuredBuffer; set => this.material.SetSBuffer(value, 6); }

    /// <summary>
    /// Gets or sets the value of PointBuffer6
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer6 { get => this.material.TextureSlots[7].StructuredBuffer; set => this.material.SetSBuffer(value, 7); }

    /// <summary>
    /// Gets or sets the value of PointBuffer7
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer7 { get => this.material.TextureSlots[8].StructuredBuffer; set => this.material.SetSBuffer(value, 8); }

    /// <summary>
    /// Gets or sets the value of PointBuffer8
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer8 { get => this.material.TextureSlots[9].StructuredBuffer; set => this.material.SetSBuffer(value, 9); }

    /// <summary>
    /// Gets or sets the value of PointBuffer9
    /// </summary>
    public Evergine.Common.Graphics.Buffer PointBuffer9 { get => this.material.TextureSlots[10].StructuredBuffer; set => this.material.SetSBuffer(value, 10); }

    /// <summary>
    /// Gets or sets the value of Output
    /// </summary>
    public Evergine.Common.Graphics.Buffer Output { get => this.material.UABuffers[0].UABuffer; set => this.material.SetUABuffer(value, 0); }
}
