namespace Typhoon.Effects.Selection;

using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Common.Attributes;

/// <summary>
/// MaterialDecorator for Selection/SelectPoints
/// </summary>
[MaterialDecorator("85ca602a-fea8-4af0-918a-71d18894dfde")]
public class SelectPoints : ComputeTaskDecorator
{

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectPoints" /> class.
    /// </summary>
    /// <param name="effect">The Effect</param>
    public SelectPoints(Effect effect) : base(new ComputeTask(effect))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectPoints" /> class.
    /// </summary>
    /// <param name="computeTask">The Compute Task</param>
    public SelectPoints(ComputeTask computeTask) : base(computeTask)
    {
    }

    /// <summary>
    /// Gets or sets the value of WorldMatrix
    /// </summary>
    public Evergine.Mathematics.Matrix4x4 PerDrawCall_WorldMatrix { get => this.material.CBuffers[0].GetBufferData<Evergine.Mathematics.Matrix4x4>(0); set => this.material.CBuffers[0].SetBufferData<Evergine.Mathematics.Matrix4x4>(value, 0); }

    /// <summary>
    /// Gets or sets the value of Pos
    /// </summary>
    public Evergine.Mathematics.Vector3 ParamsBuffer_Pos { get => this.material.CBuffers[1].GetBufferData<Evergine.Mathematics.Vector3>(0); set => this.material.CBuffers[1].SetBufferData<Evergine.Mathematics.Vector3>(value, 0); }

    /// <summary>
    /// Gets or sets the value of SquaredRadius
    /// </summary>
    public float ParamsBuffer_SquaredRadius { get => this.material.CBuffers[1].GetBufferData<float>(12); set => this.material.CBuffers[1].SetBufferData<float>(value, 12); }

    /// <summary>
    /// Gets or sets the value of MinPixel
    /// </summary>
    public Evergine.Mathematics.Vector2 ParamsBuffer_MinPixel { get => this.material.CBuffers[1].GetBufferData<Evergine.Mathematics.Vector2>(16); set => this.material.CBuffers[1].SetBufferData<Evergine.Mathematics.Vector2>(value, 16); }

    /// <summary>
    /// Gets or sets the value of MaxPixel
    /// </summary>
    public Evergine.Mathematics.Vector2 ParamsBuffer_MaxPixel { get => this.material.CBuffers[1].GetBufferData<Evergine.Mathematics.Vector2>(24); set => this.material.CBuffers[1].SetBufferData<Evergine.Mathematics.Vector2>(value, 24); }

    /// <summary>
    /// Gets or sets the value of NumPoints
    /// </summary>
    public uint ParamsBuffer_NumPoints { get => this.material.CBuffers[1].GetBufferData<uint>(32); set => this.material.CBuffers[1].SetBufferData<uint>(value, 32); }

    /// <summary>
    /// Gets or sets the value of WindowSize
    /// </summary>
    public Evergine.Mathematics.UInt2 ParamsBuffer_WindowSize { get => this.material.CBuffers[1].GetBufferData<Evergine.Mathematics.UInt2>(36); set => this.material.CBuffers[1].SetBufferData<Evergine.Mathematics.UInt2>(value, 36); }

    /// <summary>
    /// Gets or sets the value of Offset
    /// </summary>
    public uint ParamsBuffer_Offset { get => this.material.CBuffers[1].GetBufferData<uint>(44); set => this.material.CBuffers[1].SetBufferData<uint>(value, 44); }

    /// <summary>
    /// Gets or sets the value of SelectLabel
    /// </summary>
    public uint ParamsBuffer_SelectLabel { get => this.material.CBuffers[1].GetBufferData<uint>(48); set => this.material.CBuffers[1].SetBufferData<uint>(value, 48); }

    /// <summary>
    /// Gets or sets the value of SelectionId
    /// </summary>
    public uint ParamsBuffer_SelectionId { get => this.material.CBuffers[1].GetBufferData<uint>(52); set => this.material.CBuffers[1].SetBufferData<uint>(value, 52); }

    /// <summary>
    /// Gets or sets the value of CurrentDeletionId
    /// </summary>
    public uint ParamsBuffer_CurrentDeletionId { get => this.material.CBuffers[1].GetBufferData<uint>(56); set => this.material.CBuffers[1].SetBufferData<uint>(value, 56); }

    /// <summary>
    /// Gets or sets the value of MinPoint
    /// </summary>
    public Evergine.Mathematics.Vector3 ParamsBuffer_MinPoint { get => this.material.CBuffers[1].GetBufferData<Evergine.Mathematics.Vector3>(64); set => this.material.CBuffers[1].SetBufferData<Evergine.Mathematics.Vector3>(value, 64); }

    /// <summary>
    /// Gets or sets the value of MaxPoint
    /// </summary>
    public Evergine.Mathematics.Vector3 ParamsBuffer_MaxPoint { get => this.material.CBuffers[1].GetBufferData<Evergine.Mathematics.Vector3>(80); set => this.material.CBuffers[1].SetBufferData<Evergine.Mathematics.Vector3>(value, 80); }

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
