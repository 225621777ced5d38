/*
 * Exposes the inputs of a compute task as typed properties. Constant buffer 0 holds eight
 * consecutive uints at byte offsets 0, 4, 8 and so on up to 28, 32 bytes in total: a point count,
 * an offset, a from/to label pair and two from/to generation pairs. Ten unordered-access buffers
 * are bound in slots 0 to 9. Callers set the counts, the labels, the generations and the buffers
 * through these properties before running the task. Each getter reads the value that is currently
 * stored in the task, not a cached copy held by this class.
 */
namespace Typhoon.Effects
{
    using Evergine.Common.Graphics;
    using Evergine.Framework.Graphics;
    using Evergine.Framework.Graphics.Effects;
    using Evergine.Mathematics;

    // Decorator class for compute/MergeLabels Effect
    [MaterialDecorator("80ae1822-1cea-4361-afac-b21752267433")]
    public class MergeLabelsEffect : ComputeTaskDecorator
    {
        /// <summary>
        /// Wraps a new compute task created from the effect; the second constructor wraps an
        /// existing task and keeps the values it already holds.
        /// </summary>
        public MergeLabelsEffect(Effect effect) : base(new ComputeTask(effect))
        {
        }

        public MergeLabelsEffect(ComputeTask computeTask) : base(computeTask)
        {
        }

        public uint ParamsBuffer_NumPoints
        {
            get
            {
                // Bytes 0 to 3 of constant buffer 0; each uint property after it sits 4 bytes
                // further on.
                return this.material.CBuffers[0].GetBufferData<uint>(0);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<uint>(value, 0);
            }
        }

        public uint ParamsBuffer_Offset
        {
            get
            {
                // Bytes 4 to 7, directly after NumPoints.
                return this.material.CBuffers[0].GetBufferData<uint>(4);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<uint>(value, 4);
            }
        }

        public uint ParamsBuffer_FromLabel
        {
            get
            {
                // FromLabel and ToLabel take bytes 8 and 12, so together they fill the rest of the
                // first 16-byte block.
                return this.material.CBuffers[0].GetBufferData<uint>(8);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<uint>(value, 8);
            }
        }

        public uint ParamsBuffer_ToLabel
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<uint>(12);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<uint>(value, 12);
            }
        }

        public uint ParamsBuffer_FromGeneration
        {
            get
            {
                // The four generation values take bytes 16 to 31, which is the second 16-byte
                // block of the buffer.
                return this.material.CBuffers[0].GetBufferData<uint>(16);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<uint>(value, 16);
            }
        }

        public uint ParamsBuffer_ToGeneration
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<uint>(20);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<uint>(value, 20);
            }
        }

        public uint ParamsBuffer_LastFromGeneration
        {
            get
            {
                // The Last pair continues the same packing at bytes 24 and 28 and ends the buffer
                // at byte 32.
                return this.material.CBuffers[0].GetBufferData<uint>(24);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<uint>(value, 24);
            }
        }

        public uint ParamsBuffer_LastToGeneration
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<uint>(28);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<uint>(value, 28);
            }
        }

        public Evergine.Common.Graphics.Buffer PointBuffer0
        {
            get
            {
                // Reads back whatever buffer is bound to unordered-access slot 0; the setter
                // replaces that binding.
                return this.material.UABuffers[0].UABuffer;
            }
            set
            {
                // Binding goes through SetUABuffer with the slot index. PointBuffer1 to
                // PointBuffer9 repeat this pattern with the index equal to the digit in their
                // name.
                this.material.SetUABuffer(value, 0);
            }
        }

        public Evergine.Common.Graphics.Buffer PointBuffer1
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

        public Evergine.Common.Graphics.Buffer PointBuffer2
        {
            get
            {
                return this.material.UABuffers[2].UABuffer;
            }
            set
            {
                // Slot 2 of the ten read-write buffers, which run from index 0 to index 9.
                this.material.SetUABuffer(value, 2);
            }
        }

        public Evergine.Common.Graphics.Buffer PointBuffer3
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

        public Evergine.Common.Graphics.Buffer PointBuffer4
        {
            get
            {
                return this.material.UABuffers[4].UABuffer;
            }
            set
            {
                this.material.SetUABuffer(value, 4);
            }
        }

        public Evergine.Common.Graphics.Buffer PointBuffer5
        {
            get
            {
                return this.material.UABuffers[5].UABuffer;
            }
            set
            {
                // Slot 5. Each setter binds its buffer independently of the others, so the order
                // in which the slots are set does not matter.
                this.material.SetUABuffer(value, 5);
            }
        }

        public Evergine.Common.Graphics.Buffer PointBuffer6
        {
            get
            {
                return this.material.UABuffers[6].UABuffer;
            }
            set
            {
                this.material.SetUABuffer(value, 6);
            }
        }

        public Evergine.Common.Graphics.Buffer PointBuffer7
        {
            get
            {
                return this.material.UABuffers[7].UABuffer;
            }
            set
            {
                this.material.SetUABuffer(value, 7);
            }
        }

        public Evergine.Common.Graphics.Buffer PointBuffer8
        {
            get
            {
                return this.material.UABuffers[8].UABuffer;
            }
            set
            {
                this.material.SetUABuffer(value, 8);
            }
        }

        public Evergine.Common.Graphics.Buffer PointBuffer9
        {
            get
            {
                return this.material.UABuffers[9].UABuffer;
            }
            set
            {
                // Slot 9 is the last of the ten unordered-access bindings.
                this.material.SetUABuffer(value, 9);
            }
        }
    }
}
