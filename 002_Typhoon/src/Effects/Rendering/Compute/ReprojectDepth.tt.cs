/*
 * Gives named access to a compute task with a wider binding set than ComputeDepth. Constant buffer
 * 0 holds a ViewProj matrix plus screen, count, depth-range, limit-box and selection fields. There
 * are fourteen read-only structured slots and the same four writable UA buffers in the same order.
 * The read-only slots hold the buffer bound as previous-frame reproject data, ten point buffers,
 * the color and visibility label buffers and a cloud-data buffer. Every property maps straight
 * onto the material, so values persist only on the wrapped task.
 */
namespace Typhoon.Effects.Rendering.Compute
{
    using Evergine.Common.Graphics;
    using Evergine.Framework.Graphics;
    using Evergine.Framework.Graphics.Effects;
    using Evergine.Mathematics;
    using System;
    
    
    [global::Evergine.Framework.Graphics.MaterialDecoratorAttribute("0495298c-d333-4010-9b57-54007121b614")]
    public class ReprojectDepth : ComputeTaskDecorator
    {
        /// <summary>
        /// Builds a new ComputeTask from the effect, so each decorator made this way wraps a
        /// distinct task.
        /// </summary>
        public ReprojectDepth(Evergine.Framework.Graphics.Effects.Effect effect) : 
                base(new Evergine.Framework.Graphics.ComputeTask(effect))
        {
        }

        public ReprojectDepth(Evergine.Framework.Graphics.ComputeTask computeTask) : 
                base(computeTask)
        {
        }

        /// <summary>
        /// Fills bytes 0–63, so all later offsets are measured from 64.
        /// </summary>
        public Matrix4x4 ParamsBuffer_ViewProj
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
        /// ScreenSize (64–71), NumPixels (72) and NumPoints (76) fill the row after the matrix.
        /// NumPoints is at 76 here but at 72 in ComputeDepth, so fields with the same name do not
        /// share offsets across the two layouts.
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

        public uint ParamsBuffer_NumPixels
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

        public uint ParamsBuffer_NumPoints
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

        /// <summary>
        /// Near (80), Far (84) and CurrentSelectionId (88) share one row. Bytes 92–95 stay unused
        /// so MinLimitBox starts a fresh row at 96.
        /// </summary>
        public float ParamsBuffer_Near
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<float>(80);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<float>(value, 80);
            }
        }

        public float ParamsBuffer_Far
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

        public uint ParamsBuffer_CurrentSelectionId
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<uint>(88);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<uint>(value, 88);
            }
        }

        /// <summary>
        /// MinLimitBox (96–107) and MaxLimitBox (112–123) use the same offsets as in ComputeDepth.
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
        /// Takes the 4 bytes at 124 that ComputeDepth gives to CurrentSelectionId, which sits at 88
        /// in this layout.
        /// </summary>
        public uint ParamsBuffer_NumCloudData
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
        /// Selection fields start at 128 rather than 192 because no world matrix comes before them.
        /// The radius at 128 lets MinSelectionCube pack into 132–143 of the same row.
        /// </summary>
        public float ParamsBuffer_SelectionSquaredRadius
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<float>(128);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<float>(value, 128);
            }
        }

        public Vector3 ParamsBuffer_MinSelectionCube
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<Vector3>(132);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<Vector3>(value, 132);
            }
        }

        /// <summary>
        /// MaxSelectionCube (144), SelectionSpherePos (160), SelectionColor (176) and
        /// PreviewSelectionColor (192) each open a new 16-byte row and leave 4 unused bytes after
        /// them. The last one ends at byte 203.
        /// </summary>
        public Vector3 ParamsBuffer_MaxSelectionCube
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<Vector3>(144);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<Vector3>(value, 144);
            }
        }

        public Vector3 ParamsBuffer_SelectionSpherePos
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<Vector3>(160);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<Vector3>(value, 160);
            }
        }

        public Vector3 ParamsBuffer_SelectionColor
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<Vector3>(176);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<Vector3>(value, 176);
            }
        }

        public Vector3 ParamsBuffer_PreviewSelectionColor
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<Vector3>(192);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<Vector3>(value, 192);
            }
        }

        /// <summary>
        /// Read-only slot 0, kept separate from the writable CurrentFrameReprojectBuffer in UA slot
        /// 1. On each dispatch the caller chooses which buffer is bound as the previous one.
        /// </summary>
        public Evergine.Common.Graphics.Buffer PrevFrameReprojectBuffer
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

        /// <summary>
        /// For PointBuffer0 through PointBuffer9, the slot number is the digit plus one, so
        /// PointBuffer4 binds slot 5. ColorLabelBuffer, VisibilityLabelBuffer and CloudDataBuffer
        /// follow at 11, 12 and 13.
        /// </summary>
        public Evergine.Common.Graphics.Buffer PointBuffer0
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

        public Evergine.Common.Graphics.Buffer PointBuffer1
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

        public Evergine.Common.Graphics.Buffer PointBuffer2
        {
            get
            {
                return this.material.TextureSlots[3].StructuredBuffer;
            }
            set
            {
                this.material.SetSBuffer(value, 3);
            }
        }

        public Evergine.Common.Graphics.Buffer PointBuffer3
        {
            get
            {
                return this.material.TextureSlots[4].StructuredBuffer;
            }
            set
            {
                this.material.SetSBuffer(value, 4);
            }
        }

        public Evergine.Common.Graphics.Buffer PointBuffer4
        {
            get
            {
                return this.material.TextureSlots[5].StructuredBuffer;
            }
            set
            {
                this.material.SetSBuffer(value, 5);
            }
        }

        public Evergine.Common.Graphics.Buffer PointBuffer5
        {
            get
            {
                return this.material.TextureSlots[6].StructuredBuffer;
            }
            set
            {
                this.material.SetSBuffer(value, 6);
            }
        }

        public Evergine.Common.Graphics.Buffer PointBuffer6
        {
            get
            {
                return this.material.TextureSlots[7].StructuredBuffer;
            }
            set
            {
                this.material.SetSBuffer(value, 7);
            }
        }

        public Evergine.Common.Graphics.Buffer PointBuffer7
        {
            get
            {
                return this.material.TextureSlots[8].StructuredBuffer;
            }
            set
            {
                this.material.SetSBuffer(value, 8);
            }
        }

        public Evergine.Common.Graphics.Buffer PointBuffer8
        {
            get
            {
                return this.material.TextureSlots[9].StructuredBuffer;
            }
            set
            {
                this.material.SetSBuffer(value, 9);
            }
        }

        public Evergine.Common.Graphics.Buffer PointBuffer9
        {
            get
            {
                return this.material.TextureSlots[10].StructuredBuffer;
            }
            set
            {
                this.material.SetSBuffer(value, 10);
            }
        }

        /// <summary>
        /// The label buffers sit at 11 and 12 here but at 1 and 2 in ComputeDepth, so the same
        /// Buffer has to be bound through each decorator's own property.
        /// </summary>
        public Evergine.Common.Graphics.Buffer ColorLabelBuffer
        {
            get
            {
                return this.material.TextureSlots[11].StructuredBuffer;
            }
            set
            {
                this.material.SetSBuffer(value, 11);
            }
        }

        public Evergine.Common.Graphics.Buffer VisibilityLabelBuffer
        {
            get
            {
                return this.material.TextureSlots[12].StructuredBuffer;
            }
            set
            {
                this.material.SetSBuffer(value, 12);
            }
        }

        public Evergine.Common.Graphics.Buffer CloudDataBuffer
        {
            get
            {
                return this.material.TextureSlots[13].StructuredBuffer;
            }
            set
            {
                this.material.SetSBuffer(value, 13);
            }
        }

        /// <summary>
        /// UA slots 0–3 repeat ComputeDepth's order (depth, current-frame reproject, RG, BS), so
        /// the same four Buffer objects can go to either task at identical indices.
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
