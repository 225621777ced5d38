namespace Typhoon.Effects.Selection.GaussianSplatting;

using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Common.Attributes;

/// <summary>
/// MaterialDecorator for Selection/GaussianSplatting/SelectionSplats/OperationInSplats
/// </summary>
[MaterialDecorator("e38e3aa1-aa7a-4859-a452-15330b32acbb")]
public class OperationInSplats : ComputeTaskDecorator
{

    /// <summary>
    /// Initializes a new instance of the <see cref="OperationInSplats" /> class.
    /// </summary>
    /// <param name="effect">The Effect</param>
    public OperationInSplats(Effect effect) : base(new ComputeTask(effect))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OperationInSplats" /> class.
    /// </summary>
    /// <param name="computeTask">The Compute Task</param>
    public OperationInSplats(ComputeTask computeTask) : base(computeTask)
    {
    }

    /// <summary>
    /// Gets or sets the value of NumSplats
    /// </summary>
    public uint PerObject_NumSplats { get => this.material.CBuffers[0].GetBufferData<uint>(0); set => this.material.CBuffers[0].SetBufferData<uint>(value, 0); }

    /// <summary>
    /// Gets or sets the value of TextureWidth
    /// </summary>
    public uint PerObject_TextureWidth { get => this.material.CBuffers[0].GetBufferData<uint>(4); set => this.material.CBuffers[0].SetBufferData<uint>(value, 4); }

    /// <summary>
    /// Gets or sets the value of FirstSelectionGen
    /// </summary>
    public uint PerObject_FirstSelectionGen { get => this.material.CBuffers[0].GetBufferData<uint>(8); set => this.material.CBuffers[0].SetBufferData<uint>(value, 8); }

    /// <summary>
    /// Gets or sets the value of LastSelectionGen
    /// </summary>
    public uint PerObject_LastSelectionGen { get => this.material.CBuffers[0].GetBufferData<uint>(12); set => this.material.CBuffers[0].SetBufferData<uint>(value, 12); }

    /// <summary>
    /// Gets or sets the value of SelectionTexture
    /// </summary>
    public Evergine.Common.Graphics.Texture SelectionTexture { get => this.material.UABuffers[0].UATexture; set => this.material.SetUATexture(value, 0); }
}
