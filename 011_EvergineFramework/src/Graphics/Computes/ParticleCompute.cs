/*
 * Exposes every input and output of a GPU particle compute effect as a typed property. Constant
 * buffer 0 carries transforms, times and counters, and constant buffer 1 carries the emitter
 * settings. Texture slots 0 to 2 hold lookup textures, slots 3 to 7 hold structured buffers of
 * entity data, and two samplers complete the inputs. Four read-write buffers in UA slots 0 to 3
 * hold two particle buffers, a dead list and counters. Each getter reads its slot straight from
 * the inherited material, and each setter rebinds through the matching Set call at the same index.
 */
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;
using Evergine.Framework.Graphics.Effects;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics.Computes
{
    [MaterialDecorator("eaab0be8-80fc-47c8-8fc1-06bf5920ac7a")]
    public class ParticleCompute : ComputeTaskDecorator
    {
        public ParticleCompute(Effect effect)
            : base(new ComputeTask(effect))
        {
        }

        public ParticleCompute(ComputeTask computeTask)
            : base(computeTask)
        {
        }

        // Matrix: Base.World
        public Matrix4x4 Base_World
        {
            // Buffer 0 starts with two 64-byte matrices, World at 0 and WorldInverse at 64, so the
            // scalars after them begin at offset 128.
            get { return this.material.CBuffers[0].GetBufferData<Matrix4x4>(0); }
            set { this.material.CBuffers[0].SetBufferData(value, 0); }
        }

        // Matrix: Base.WorldInverse
        public Matrix4x4 Base_WorldInverse
        {
            // Setting Base_World leaves this offset unchanged, so the two matrices match only if
            // the caller writes both.
            get { return this.material.CBuffers[0].GetBufferData<Matrix4x4>(64); }
            set { this.material.CBuffers[0].SetBufferData(value, 64); }
        }

        // Single: Base.EllapsedTime
        public float Base_EllapsedTime
        {
            // The four 4-byte values at 128, 132, 136 and 140 fill exactly the 16 bytes between
            // the end of WorldInverse at 128 and the start of SKRootJoint at 144.
            get { return this.material.CBuffers[0].GetBufferData<float>(128); }
            set { this.material.CBuffers[0].SetBufferData(value, 128); }
        }

        // UInt32: Base.FrameCount
        public uint Base_FrameCount
        {
            // FrameCount and NewParticles are unsigned integers among float neighbours, so each
            // property must keep its own generic type to read and write the right bit pattern.
            get { return this.material.CBuffers[0].GetBufferData<uint>(132); }
            set { this.material.CBuffers[0].SetBufferData(value, 132); }
        }

        // UInt32: Base.NewParticles
        public uint Base_NewParticles
        {
            get { return this.material.CBuffers[0].GetBufferData<uint>(136); }
            set { this.material.CBuffers[0].SetBufferData(value, 136); }
        }

        // Single: Base.TotalTime
        public float Base_TotalTime
        {
            get { return this.material.CBuffers[0].GetBufferData<float>(140); }
            set { this.material.CBuffers[0].SetBufferData(value, 140); }
        }

        // Matrix: Base.SKRootJoint
        public Matrix4x4 Base_SKRootJoint
        {
            // The third matrix starts at 144 and takes 64 bytes, so buffer 0 spans at least 208
            // bytes.
            get { return this.material.CBuffers[0].GetBufferData<Matrix4x4>(144); }
            set { this.material.CBuffers[0].SetBufferData(value, 144); }
        }

        // Vector3: ParticleSystemInfo.EmitSize
        public Vector3 ParticleSystemInfo_EmitSize
        {
            // Buffer 1 opens with a 12-byte Vector3 at 0 and a float at 12, which together fill
            // its first 16 bytes.
            get { return this.material.CBuffers[1].GetBufferData<Vector3>(0); }
            set { this.material.CBuffers[1].SetBufferData(value, 0); }
        }

        // Single: ParticleSystemInfo.EmitRandomize
        public float ParticleSystemInfo_EmitRandomize
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(12); }
            set { this.material.CBuffers[1].SetBufferData(value, 12); }
        }

        // Boolean: ParticleSystemInfo.EmitFromSurface
        public bool ParticleSystemInfo_EmitFromSurface
        {
            // The two booleans sit at 16 and 20, with the next field at 24, so each boolean takes
            // a 4-byte slot in the buffer.
            get { return this.material.CBuffers[1].GetBufferData<bool>(16); }
            set { this.material.CBuffers[1].SetBufferData(value, 16); }
        }

        // Boolean: ParticleSystemInfo.EmitFromNormal
        public bool ParticleSystemInfo_EmitFromNormal
        {
            get { return this.material.CBuffers[1].GetBufferData<bool>(20); }
            set { this.material.CBuffers[1].SetBufferData(value, 20); }
        }

        // Single: ParticleSystemInfo.TimeFactor
        public float ParticleSystemInfo_TimeFactor
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(24); }
            set { this.material.CBuffers[1].SetBufferData(value, 24); }
        }

        // Single: ParticleSystemInfo.LifeFactor
        public float ParticleSystemInfo_LifeFactor
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(28); }
            set { this.material.CBuffers[1].SetBufferData(value, 28); }
        }

        // Vector3: ParticleSystemInfo.EmitVelocityOffset
        public Vector3 ParticleSystemInfo_EmitVelocityOffset
        {
            // The Vector3 at 32 ends at 44, where MaxParticles takes the last 4 bytes of that
            // 16-byte row.
            get { return this.material.CBuffers[1].GetBufferData<Vector3>(32); }
            set { this.material.CBuffers[1].SetBufferData(value, 32); }
        }

        // UInt32: ParticleSystemInfo.MaxParticles
        public uint ParticleSystemInfo_MaxParticles
        {
            get { return this.material.CBuffers[1].GetBufferData<uint>(44); }
            set { this.material.CBuffers[1].SetBufferData(value, 44); }
        }

        // Vector4: ParticleSystemInfo.InitColor
        public Vector4 ParticleSystemInfo_InitColor
        {
            // The two Vector4 colours take 16 bytes each, at 48 and 64, so the float block starts
            // at 80.
            get { return this.material.CBuffers[1].GetBufferData<Vector4>(48); }
            set { this.material.CBuffers[1].SetBufferData(value, 48); }
        }

        // Vector4: ParticleSystemInfo.InitColor2
        public Vector4 ParticleSystemInfo_InitColor2
        {
            get { return this.material.CBuffers[1].GetBufferData<Vector4>(64); }
            set { this.material.CBuffers[1].SetBufferData(value, 64); }
        }

        // Single: ParticleSystemInfo.InitSpeed
        public float ParticleSystemInfo_InitSpeed
        {
            // From 80 to 119 the floats come in pairs, each value followed 4 bytes later by its
            // counterpart with the suffix 2: 80/84, 88/92, 96/100, 104/108, 112/116.
            get { return this.material.CBuffers[1].GetBufferData<float>(80); }
            set { this.material.CBuffers[1].SetBufferData(value, 80); }
        }

        // Single: ParticleSystemInfo.InitSpeed2
        public float ParticleSystemInfo_InitSpeed2
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(84); }
            set { this.material.CBuffers[1].SetBufferData(value, 84); }
        }

        // Single: ParticleSystemInfo.InitAngle
        public float ParticleSystemInfo_InitAngle
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(88); }
            set { this.material.CBuffers[1].SetBufferData(value, 88); }
        }

        // Single: ParticleSystemInfo.InitAngle2
        public float ParticleSystemInfo_InitAngle2
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(92); }
            set { this.material.CBuffers[1].SetBufferData(value, 92); }
        }

        // Single: ParticleSystemInfo.AngularSpeed
        public float ParticleSystemInfo_AngularSpeed
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(96); }
            set { this.material.CBuffers[1].SetBufferData(value, 96); }
        }

        // Single: ParticleSystemInfo.AngularSpeed2
        public float ParticleSystemInfo_AngularSpeed2
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(100); }
            set { this.material.CBuffers[1].SetBufferData(value, 100); }
        }

        // Single: ParticleSystemInfo.InitLife
        public float ParticleSystemInfo_InitLife
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(104); }
            set { this.material.CBuffers[1].SetBufferData(value, 104); }
        }

        // Single: ParticleSystemInfo.InitLife2
        public float ParticleSystemInfo_InitLife2
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(108); }
            set { this.material.CBuffers[1].SetBufferData(value, 108); }
        }

        // Single: ParticleSystemInfo.InitSize
        public float ParticleSystemInfo_InitSize
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(112); }
            set { this.material.CBuffers[1].SetBufferData(value, 112); }
        }

        // Single: ParticleSystemInfo.InitSize2
        public float ParticleSystemInfo_InitSize2
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(116); }
            set { this.material.CBuffers[1].SetBufferData(value, 116); }
        }

        // Single: ParticleSystemInfo.Gravity
        public float ParticleSystemInfo_Gravity
        {
            // Gravity at 120 and FloorBounciness at 124 close the row that ends at 128.
            get { return this.material.CBuffers[1].GetBufferData<float>(120); }
            set { this.material.CBuffers[1].SetBufferData(value, 120); }
        }

        // Single: ParticleSystemInfo.FloorBounciness
        public float ParticleSystemInfo_FloorBounciness
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(124); }
            set { this.material.CBuffers[1].SetBufferData(value, 124); }
        }

        // UInt32: ParticleSystemInfo.NumVertices
        public uint ParticleSystemInfo_NumVertices
        {
            // These two counts are unsigned integers at 128 and 132, followed by three floats at
            // 136, 140 and 144.
            get { return this.material.CBuffers[1].GetBufferData<uint>(128); }
            set { this.material.CBuffers[1].SetBufferData(value, 128); }
        }

        // UInt32: ParticleSystemInfo.NumIndices
        public uint ParticleSystemInfo_NumIndices
        {
            get { return this.material.CBuffers[1].GetBufferData<uint>(132); }
            set { this.material.CBuffers[1].SetBufferData(value, 132); }
        }

        // Single: ParticleSystemInfo.Drag
        public float ParticleSystemInfo_Drag
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(136); }
            set { this.material.CBuffers[1].SetBufferData(value, 136); }
        }

        // Single: ParticleSystemInfo.InvNoiseSize
        public float ParticleSystemInfo_InvNoiseSize
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(140); }
            set { this.material.CBuffers[1].SetBufferData(value, 140); }
        }

        // Single: ParticleSystemInfo.NoiseFrequency
        public float ParticleSystemInfo_NoiseFrequency
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(144); }
            set { this.material.CBuffers[1].SetBufferData(value, 144); }
        }

        // Single: ParticleSystemInfo.NoiseStrength
        public float ParticleSystemInfo_NoiseStrength
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(148); }
            set { this.material.CBuffers[1].SetBufferData(value, 148); }
        }

        // UInt32: ParticleSystemInfo.NumSKPositions
        public uint ParticleSystemInfo_NumSKPositions
        {
            // NumSKPositions ends at 156 but NoiseVelocity starts at 160, so no property exposes
            // bytes 156 to 159. A Vector3 placed at 156 would cross the 16-byte boundary at 160.
            get { return this.material.CBuffers[1].GetBufferData<uint>(152); }
            set { this.material.CBuffers[1].SetBufferData(value, 152); }
        }

        // Vector3: ParticleSystemInfo.NoiseVelocity
        public Vector3 ParticleSystemInfo_NoiseVelocity
        {
            // This is the highest offset any property uses in buffer 1; the Vector3 ends at byte
            // 172.
            get { return this.material.CBuffers[1].GetBufferData<Vector3>(160); }
            set { this.material.CBuffers[1].SetBufferData(value, 160); }
        }

        // Texture2D<Vector4>: ColorOverLife
        public Texture ColorOverLife
        {
            // Slots 0 to 2 hold read-only textures bound with SetTexture, and the getter returns
            // the slot's Texture field.
            get { return this.material.TextureSlots[0].Texture; }
            set { this.material.SetTexture(value, 0); }
        }

        // Texture2D<Single>: SizeOverLife
        public Texture SizeOverLife
        {
            get { return this.material.TextureSlots[1].Texture; }
            set { this.material.SetTexture(value, 1); }
        }

        // Texture3D<Single>: NoiseTexture
        public Texture NoiseTexture
        {
            get { return this.material.TextureSlots[2].Texture; }
            set { this.material.SetTexture(value, 2); }
        }

        // StructuredBuffer Buffer: EntityVertices
        public Buffer EntityVertices
        {
            // From slot 3 on, the same slot table holds structured buffers, bound with SetSBuffer
            // and read back through StructuredBuffer. Indices 0 to 7 are each taken once across
            // the two kinds.
            get { return this.material.TextureSlots[3].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 3); }
        }

        // StructuredBuffer Int32[]: EntityIndices
        public Buffer EntityIndices
        {
            get { return this.material.TextureSlots[4].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 4); }
        }

        // StructuredBuffer Matrix[]: EntityTransforms
        public Buffer EntityTransforms
        {
            get { return this.material.TextureSlots[5].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 5); }
        }

        // StructuredBuffer Byte4[]: EntitySKPositions
        public Buffer EntitySKPositions
        {
            get { return this.material.TextureSlots[6].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 6); }
        }

        // StructuredBuffer Byte4[]: EntitySKNormals
        public Buffer EntitySKNormals
        {
            get { return this.material.TextureSlots[7].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 7); }
        }

        // SamplerState: AnimationSampler
        public SamplerState AnimationSampler
        {
            // Samplers have their own index space, so AnimationSampler at 0 and NoiseSampler at 1
            // do not collide with texture slots 0 and 1.
            get { return this.material.SamplerSlots[0].Sampler; }
            set { this.material.SetSampler(value, 0); }
        }

        // SamplerState: NoiseSampler
        public SamplerState NoiseSampler
        {
            get { return this.material.SamplerSlots[1].Sampler; }
            set { this.material.SetSampler(value, 1); }
        }

        // Out Buffer: ParticleBufferA
        public Buffer ParticleBufferA
        {
            // ParticleBufferA and ParticleBufferB occupy UA slots 0 and 1, the dead list and
            // counters follow at 2 and 3, and each setter rebinds only its own index.
            get { return this.material.UABuffers[0].UABuffer; }
            set { this.material.SetUABuffer(value, 0); }
        }

        // Out Buffer: ParticleBufferB
        public Buffer ParticleBufferB
        {
            get { return this.material.UABuffers[1].UABuffer; }
            set { this.material.SetUABuffer(value, 1); }
        }

        // Out Buffer: DeadList
        public Buffer DeadList
        {
            get { return this.material.UABuffers[2].UABuffer; }
            set { this.material.SetUABuffer(value, 2); }
        }

        // Out Buffer: Counters
        public Buffer Counters
        {
            get { return this.material.UABuffers[3].UABuffer; }
            set { this.material.SetUABuffer(value, 3); }
        }
    }
}
