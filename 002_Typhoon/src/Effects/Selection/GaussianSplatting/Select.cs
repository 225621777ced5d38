namespace Typhoon.Effects.Selection.GaussianSplatting;

using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Common.Attributes;

/// <summary>
/// MaterialDecorator for Selection/GaussianSplatting/SelectionSplats/Select
/// </summary>
[MaterialDecorator("f2feef12-30a2-4bd7-8822-ae02b9a020ac")]
public class Select : ComputeTaskDecorator
{

    /// <summary>
    /// Initializes a new instance of the <see cref="Select" /> class.
    /// </summary>
    /// <param name="effect">The Effect</param>
    public Select(Effect effect) : base(new ComputeTask(effect))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Select" /> class.
    /// </summary>
    /// <param name="computeTask">The Compute Task</param>
    public Select(ComputeTask computeTask) : base(computeTask)
    {
    }

    /// <summary>
    /// Gets or sets the value of TransformMatrix
    /// </summary>
    public Evergine.Mathematics.Matrix4x4 PerObject_TransformMatrix { get => this.material.CBuffers[0].GetBufferData<Evergine.Mathematics.Matrix4x4>(0); set => this.material.CBuffers[0].SetBufferData<Evergine.Mathematics.Matrix4x4>(value, 0); }

    /// <summary>
    /// Gets or sets the value of NumSplats
    /// </summary>
    public uint PerObject_NumSplats { get => this.material.CBuffers[0].GetBufferData<uint>(64); set => this.material.CBuffers[0].SetBufferData<uint>(value, 64); }

    /// <summary>
    /// Gets or sets the value of TextureWidth
    /// </summary>
    public uint PerObject_TextureWidth { get => this.material.CBuffers[0].GetBufferData<uint>(68); set => this.material.CBuffers[0].SetBufferData<uint>(value, 68); }

    /// <summary>
    /// Gets or sets the value of CurrentSelectionID
    /// </summary>
    public uint PerObject_CurrentSelectionID { get => this.material.CBuffers[0].GetBufferData<uint>(72); set => this.material.CBuffers[0].SetBufferData<uint>(value, 72); }

    /// <summary>
    /// Gets or sets the value of CurrentDeletionId
    /// </summary>
    public uint PerObject_CurrentDeletionId { get => this.material.CBuffers[0].GetBufferData<uint>(76); set => this.material.CBuffers[0].SetBufferData<uint>(value, 76); }

    /// <summary>
    /// Gets or sets the value of IDToAsign
    /// </summary>
    public uint PerObject_IDToAsign { get => this.material.CBuffers[0].GetBufferData<uint>(80); set => this.material.CBuffers[0].SetBufferData<uint>(value, 80); }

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
    /// Gets or sets the value of WindowSize
    /// </summary>
    public Evergine.Mathematics.UInt2 ParamsBuffer_WindowSize { get => this.material.CBuffers[1].GetBufferData<Evergine.Mathematics.UInt2>(32); set => this.material.CBuffers[1].SetBufferData<Evergine.Mathematics.UInt2>(value, 32); }

    /// <summary>
    /// Gets or sets the value of MinPoint
    /// </summary>
    public Evergine.Mathematics.Vector3 ParamsBuffer_MinPoint { get => this.material.CBuffers[1].GetBufferData<Evergine.Mathematics.Vector3>(48); set => this.material.CBuffers[1].SetBufferData<Evergine.Mathematics.Vector3>(value, 48); }

    /// <summary>
    /// Gets or sets the value of MaxPoint
    /// </summary>
    public Evergine.Mathematics.Vector3 ParamsBuffer_MaxPoint { get => this.material.CBuffers[1].GetBufferData<Evergine.Mathematics.Vector3>(64); set => this.material.CBuffers[1].SetBufferData<Evergine.Mathematics.Vector3>(value, 64); }

    /// <summary>
    /// Gets or sets the value of SplatData
    /// </summary>
    public Evergine.Common.Graphics.Buffer SplatData { get => this.material.TextureSlots[0].StructuredBuffer; set => this.material.SetSBuffer(value, 0); }

    /// <summary>
    /// Gets or sets the value of SelectionTexture
    /// </summary>
    public Evergine.Common.Graphics.Texture SelectionTexture { get => this.material.UABuffers[0].UATexture; set => this.material.SetUATexture(value, 0); }

    /// <summary>
    /// Gets or sets the value of SelectionTextureView
    /// </summary>
    public Evergine.Common.Graphics.TextureView SelectionTextureView { get => this.material.UABuffers[0].UATextureView; set => this.material.SetUATextureView(value, 0); }
}
