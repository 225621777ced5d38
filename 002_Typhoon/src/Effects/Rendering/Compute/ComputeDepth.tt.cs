/*
 * Gives callers named, typed access to one compute task's material, in place of raw byte offsets
 * and slot numbers. Each scalar, vector or matrix property reads or writes a fixed byte offset in
 * constant buffer 0. Each Buffer property either reads and binds a read-only structured slot
 * (point, color-label and visibility-label buffers) or a read-write UA slot (depth, current-frame
 * reproject, RG and BS buffers). The class keeps no state of its own: a setter's value lives only
 * in the wrapped material, and every getter returns what that material holds at the time.
 */
namespace Typhoon.Effects.Rendering.Compute
{
    using Evergine.Common.Graphics;
    using Evergine.Framework.Graphics;
    using Evergine.Framework.Graphics.Effects;
    using Evergine.Mathematics;
    using System;
    
    
    [global::Evergine.Framework.Graphics.MaterialDecoratorAttribute("fbab81d6-fe03-4987-964d-da4222cacc08")]
    public class ComputeDepth : ComputeTaskDecorator
    {
        /// <summary>
        /// Builds a new ComputeTask from the effect, so each decorator made this way wraps its own
        /// task rather than sharing one.
        /// </summary>
        public ComputeDepth(Evergine.Framework.Graphics.Effects.Effect effect) : 
                base(new Evergine.Framework.Graphics.ComputeTask(effect))
        {
        }

        public ComputeDepth(Evergine.Framework.Graphics.ComputeTask computeTask) : 
                base(computeTask)
        {
        }

        /// <summary>
        /// The matrix takes 16 floats of 4 bytes, bytes 0–63, so every later member starts at 64 or
        /// beyond.
        /// </summary>
        public Matrix4x4 ParamsBuffer_WorldViewProj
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

        /// <summary>
        /// A UInt2 is two 4-byte values (bytes 64–71), which puts NumPoints at 72.
        /// </summary>
        public UInt2 ParamsBuffer_ScreenSize
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<UInt2>(64);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<UInt2>(value, 64);
            }
        }

        public uint ParamsBuffer_NumPoints
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<uint>(72);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<uint>(value, 72);
            }
        }

        public uint ParamsBuffer_Offset
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<uint>(76);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<uint>(value, 76);
            }
        }

        public uint ParamsBuffer_BufferOffset
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<uint>(80);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<uint>(value, 80);
            }
        }

        /// <summary>
        /// Near (84) and Far (88) fill the row that starts at 80. Bytes 92–95 stay unused so
        /// MinLimitBox can open its own 16-byte row at 96.
        /// </summary>
        public float ParamsBuffer_Near
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<float>(84);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<float>(value, 84);
            }
        }

        public float ParamsBuffer_Far
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<float>(88);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<float>(value, 88);
            }
        }

        /// <summary>
        /// A Vector3 is 12 bytes, so MinLimitBox spans 96–107. MaxLimitBox starts at 112 to stay
        /// inside one 16-byte row.
        /// </summary>
        public Vector3 ParamsBuffer_MinLimitBox
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<Vector3>(96);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<Vector3>(value, 96);
            }
        }

        public Vector3 ParamsBuffer_MaxLimitBox
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<Vector3>(112);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<Vector3>(value, 112);
            }
        }

        /// <summary>
        /// Takes the 4 bytes left after MaxLimitBox (112–123), so this uint sits at 124 and
        /// WorldMatrix begins on a fresh row at 128.
        /// </summary>
        public uint ParamsBuffer_CurrentSelectionId
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<uint>(124);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<uint>(value, 124);
            }
        }

        /// <summary>
        /// Spans bytes 128–191. Moving or resizing it would shift every selection member that
        /// follows.
        /// </summary>
        public Matrix4x4 ParamsBuffer_WorldMatrix
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<Matrix4x4>(128);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<Matrix4x4>(value, 128);
            }
        }

        /// <summary>
        /// The float at 192 lets MinSelectionCube pack into 196–207 of the same row with no gap,
        /// unlike the limit-box pair.
        /// </summary>
        public float ParamsBuffer_SelectionSquaredRadius
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<float>(192);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<float>(value, 192);
            }
        }

        public Vector3 ParamsBuffer_MinSelectionCube
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<Vector3>(196);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<Vector3>(value, 196);
            }
        }

        public Vector3 ParamsBuffer_MaxSelectionCube
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<Vector3>(208);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<Vector3>(value, 208);
            }
        }

        /// <summary>
        /// SelectionSpherePos (224), SelectionColor (240) and PreviewSelectionColor (256) each open
        /// a new row and leave 4 unused bytes after them. The last one ends at byte 267.
        /// </summary>
        public Vector3 ParamsBuffer_SelectionSpherePos
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<Vector3>(224);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<Vector3>(value, 224);
            }
        }

        public Vector3 ParamsBuffer_SelectionColor
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<Vector3>(240);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<Vector3>(value, 240);
            }
        }

        public Vector3 ParamsBuffer_PreviewSelectionColor
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<Vector3>(256);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<Vector3>(value, 256);
            }
        }

        /// <summary>
        /// Read-only structured slot 0. The getter returns the buffer now in TextureSlots[0], and
        /// the setter binds through SetSBuffer. Slot indices must match the effect's binding order,
        /// because swapping two numbers binds the wrong buffer without any error here.
        /// </summary>
        public Evergine.Common.Graphics.Buffer PointBuffer
        {
            get
            {
                return this.material.TextureSlots[0].StructuredBuffer;
            }
            set
            {
                this.material.SetSBuffer(value, 0);
            }
        }

        public Evergine.Common.Graphics.Buffer ColorLabelBuffer
        {
            get
            {
                return this.material.TextureSlots[1].StructuredBuffer;
            }
            set
            {
                this.material.SetSBuffer(value, 1);
            }
        }

        public Evergine.Common.Graphics.Buffer VisibilityLabelBuffer
        {
            get
            {
                return this.material.TextureSlots[2].StructuredBuffer;
            }
            set
            {
                this.material.SetSBuffer(value, 2);
            }
        }

        /// <summary>
        /// UA slots 0–3 are the writable bindings. CopyToTexture binds buffers with the names
        /// DepthBuffer, RGBuffer and BSBuffer as read-only inputs instead.
        /// </summary>
        public Evergine.Common.Graphics.Buffer DepthBuffer
        {
            get
            {
                return this.material.UABuffers[0].UABuffer;
            }
            set
            {
                this.material.SetUABuffer(value, 0);
            }
        }

        public Evergine.Common.Graphics.Buffer CurrentFrameReprojectBuffer
        {
            get
            {
                return this.material.UABuffers[1].UABuffer;
            }
            set
            {
                this.material.SetUABuffer(value, 1);
            }
        }

        public Evergine.Common.Graphics.Buffer RGBuffer
        {
            get
            {
                return this.material.UABuffers[2].UABuffer;
            }
            set
            {
                this.material.SetUABuffer(value, 2);
            }
        }

        public Evergine.Common.Graphics.Buffer BSBuffer
        {
            get
            {
                return this.material.UABuffers[3].UABuffer;
            }
            set
            {
                this.material.SetUABuffer(value, 3);
            }
        }
    }
}
