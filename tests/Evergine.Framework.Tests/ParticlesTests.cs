/*
 * Runs particle emitters on a real DirectX 11 device and checks what they produce. RunCpuEmitter
 * registers a graphics context, presenter, assets service and a small test effect in an
 * application, and adds an emitter to a scene that also has a camera. It then runs two 0.1 s
 * updates and copies the simulator's vertex buffer into a managed array. The first two tests check
 * those vertices. The last two tests build an emitter directly, without a scene, to probe its size
 * curve and a distance spawner. Every test constructs an application, so the assembly attribute
 * turns off parallel runs.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Evergine.Common.Graphics;
using Evergine.DirectX11;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Managers;
using Evergine.Framework.Particles;
using Evergine.Framework.Particles.Asset;
using Evergine.Framework.Particles.Components;
using Evergine.Framework.Particles.Helpers;
using Evergine.Framework.Particles.Shape;
using Evergine.Framework.Particles.Spawn;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using Xunit;

// Application.Current is one per process: tests that create an application must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evergine.Framework.Tests
{
    /// <summary>
    /// Particles: a CPU emitter of a scene spawns and moves its particles each frame.
    /// </summary>
    public class ParticlesTests
    {
        /// <summary>
        /// Small effect registered in place of the default particle effect. Its layout declares a
        /// matrices cbuffer, a texture, a structured buffer of float4 and a sampler, along with
        /// four directive pairs. The shaders only transform the position and return white, so pixel
        /// output is never part of what these tests check.
        /// </summary>
        private const string ParticleEffectSource = @"
[Begin_ResourceLayout]
[Directives:Diffuse DIFF_OFF DIFF]
[Directives:Space LOCAL_OFF LOCAL]
[Directives:PreserveHighlights HIGHLIGHTS_OFF HIGHLIGHTS]
[Directives:SBuffer SBUFFER_OFF SBUFFER]
cbuffer Matrices : register(b0)
{
    float4x4 ViewProj : packoffset(c0);
    float4x4 WorldInverse : packoffset(c4);
    float3 CameraUp : packoffset(c8);
    float3 CameraRight : packoffset(c9);
};
Texture2D ParticleTexture : register(t0);
StructuredBuffer<float4> ParticleBuffer : register(t1);
SamplerState Sampler : register(s0);
[End_ResourceLayout]

[Begin_Pass:Default]
[Profile 10_0]
[Entrypoints VS=VS PS=PS]
float4 VS(float3 position : POSITION) : SV_Position
{
    return mul(float4(position, 1), ViewProj);
}

float4 PS(float4 position : SV_Position) : SV_Target
{
    return float4(1, 1, 1, 1);
}
[End_Pass]
";

        /// <summary>
        /// Empty subclass, so that a concrete Application can be constructed and its Container can
        /// receive the services each test registers.
        /// </summary>
        private class TestApplication : Application
        {
        }

        /// <summary>
        /// Runs a CPU emitter of the given description in a scene for two frames of 0.1 s and
        /// returns its simulator and the uploaded vertex buffer, four corners per particle.
        /// </summary>
        private static (CPUEmitterSimulator Simulator, ParticleVertex[] Vertices) RunCpuEmitter(ParticleEmitterDescription description)
        {
            var application = new TestApplication();
            var graphicsContext = new DX11GraphicsContext();
            // The device is created before anything else is built from this context, such as the
            // effect, the emitter and its buffers.
            graphicsContext.CreateDevice();
            application.Container.RegisterInstance<GraphicsContext>(graphicsContext);
            application.Container.RegisterInstance(new GraphicsPresenter());
            var assets = new AssetsService();
            application.Container.RegisterInstance(assets);
            // The test effect is registered as an already-built instance under
            // DefaultResourcesIDs.ParticleEffectID, in the same assets service that the emitter
            // receives.
            assets.RegisterInstance<Effect>(new EffectFromCode(graphicsContext, ParticleEffectSource) { Id = DefaultResourcesIDs.ParticleEffectID });

            var system = new ParticleSystem();
            system.AddEmitter(new ParticlesEmitter(description, graphicsContext, assets));
            // ForceCPUParticles selects the CPU simulator, which the IsType cast after the updates
            // relies on.
            var particles = new ParticlesComponent { ForceCPUParticles = true, ParticleSystem = system };

            var scene = new Scene();
            var entityManager = new EntityManager();
            scene.Managers.AddManager(entityManager);
            scene.Managers.AddManager(new AssetSceneManager());
            scene.Managers.AddManager(new RenderManager());
            // A limit of 64 is well above the 8 slots that each test emitter asks for.
            scene.Managers.AddManager(new ParticlesManager { ParticlesLimit = 64 });
            entityManager.Add(new Entity("camera").AddComponent(new Transform3D()).AddComponent(new Camera3D()));
            entityManager.Add(new Entity("emitter").AddComponent(new Transform3D()).AddComponent(particles));
            // Initialize and Start come before any Update. Two 0.1 s updates give particles born
            // during the first frame up to about 0.2 s of motion, which the first test's position
            // range depends on.
            scene.Initialize();
            scene.Start();
            scene.Update(TimeSpan.FromSeconds(0.1));
            scene.Update(TimeSpan.FromSeconds(0.1));

            // IsType both checks and casts the simulator, and Single fails unless the component
            // holds exactly one emitter.
            var simulator = Assert.IsType<CPUEmitterSimulator>(particles.Emitters.Single());
            var vertexBuffer = simulator.Mesh.VertexBuffers[0];
            // The array holds four vertices per particle, so MaxParticles 8 gives 32
            // ParticleVertex values.
            var vertices = new ParticleVertex[description.MaxParticles * 4];
            unsafe
            {
                fixed (ParticleVertex* destination = vertices)
                {
                    // Raw bytes are copied from the vertex buffer's Data pointer into the pinned
                    // array. The byte count is vertices.Length × sizeof(ParticleVertex), so the
                    // buffer must hold at least MaxParticles × 4 vertices.
                    Unsafe.CopyBlock(destination, (void*)vertexBuffer.Data, (uint)(vertices.Length * sizeof(ParticleVertex)));
                }
            }

            return (simulator, vertices);
        }

        [Fact]
        public void CpuEmitterSpawnsUpToItsMaximumAndMovesParticles()
        {
            // A point emitter shoots along +Y; the rate asks for more particles than fit.
            var (simulator, vertices) = RunCpuEmitter(new ParticleEmitterDescription
            {
                MaxParticles = 8,
                InitLife = 10,
                InitSpeed = 2,
                InitSize = 0.5f,
                Spawn = new SpawnRateDescription { Rate = 1000 },
            });

            Assert.True(simulator.IsSimulating);

            // Every slot is alive, born within the first frame and moved for about 0.2 s at 2
            // units per second.
            Assert.All(vertices, v =>
            {
                // The checks run over all four corner vertices of every slot, so each slot must be
                // alive with InitSize 0.5 and a velocity of InitSpeed 2 along +Y.
                Assert.Equal(0.5f, v.Size);
                Assert.Equal(new Vector3(0, 2, 0), v.Velocity);
                // At 2 units per second, the range 0.2 to 0.4 covers between 0.1 s and 0.2 s of
                // travel. This allows for the point within the first frame at which each particle
                // was born.
                Assert.InRange(v.Position.Y, 0.2f, 0.4f);
            });
        }

        [Fact]
        public void CircleEmitterFromCircumferenceEmitsOnTheRim()
        {
            // FromSurface false is From Circumference; still particles stay where they were emitted.
            var (_, vertices) = RunCpuEmitter(new ParticleEmitterDescription
            {
                MaxParticles = 8,
                InitLife = 10,
                InitSpeed = 0,
                Spawn = new SpawnRateDescription { Rate = 1000 },
                Shape = new ShapeCircleDescription { Radius = 2, FromSurface = false },
            });

            // With InitSpeed 0 each particle stays at its spawn point, so all 32 vertices must lie
            // 2 units from the emitter origin, to four decimal places. A spawn anywhere inside the
            // disc would fail this check.
            Assert.All(vertices, v => Assert.Equal(2f, v.Position.Length(), 4));
        }

        [Fact]
        public void SizeOverLifeCurveInterpolatesBetweenItsKeys()
        {
            // No scene is built here. The emitter is constructed straight from the description
            // once the graphics context is registered.
            var application = new TestApplication();
            var graphicsContext = new DX11GraphicsContext();
            graphicsContext.CreateDevice();
            application.Container.RegisterInstance<GraphicsContext>(graphicsContext);
            // The curve keys are 1 at t = 0, 2 at t = 0.25, 4 at t = 0.75 and 0 at the end of
            // life.
            var description = new ParticleEmitterDescription
            {
                SizeAnimated = true,
                SizeOverLife1 = 1,
                SizeOverLife2 = 2,
                SizeOverLife3 = 4,
                SizeOverLife4 = 0,
                SizeOverLife2Position = 0.25f,
                SizeOverLife3Position = 0.75f,
            };

            var emitter = new ParticlesEmitter(description, graphicsContext, new AssetsService());

            // 256 samples over life: index 32 is t = 0.125, 128 is t = 0.5, 224 is t = 0.875.
            Assert.Equal(1f, emitter.SizeCurveArray[0]);
            // t = 0.125 is halfway between 1 and 2, giving 1.5. t = 0.5 is halfway between 2 and
            // 4, giving 3. t = 0.875 is halfway between 4 and 0, giving 2. The expected values
            // therefore demand linear interpolation between neighbouring keys.
            Assert.Equal(1.5f, emitter.SizeCurveArray[32], 4);
            Assert.Equal(3f, emitter.SizeCurveArray[128], 4);
            Assert.Equal(2f, emitter.SizeCurveArray[224], 4);
        }

        [Fact]
        public void DistanceSpawnEmitsItsRateForEachUnitMoved()
        {
            var application = new TestApplication();
            var graphicsContext = new DX11GraphicsContext();
            graphicsContext.CreateDevice();
            application.Container.RegisterInstance<GraphicsContext>(graphicsContext);
            var transform = new Transform3D();
            var emitter = new ParticlesEmitter(new ParticleEmitterDescription(), graphicsContext, new AssetsService());
            // The simulator is built by hand around a component that holds the transform, and
            // moving that transform is what produces the spawn count.
            var simulator = new CPUEmitterSimulator(new ParticlesComponent { Transform = transform }, emitter);
            var spawn = new DistanceSpawn(new SpawnDistanceDescription { DistanceRate = 10 });

            // The first frame only records the position; moving 2 units then spawns 10 per unit.
            Assert.Equal(0u, spawn.SpawnParticles(TimeSpan.FromSeconds(0.1), simulator));
            transform.Position = new Vector3(0, 0, 2);
            // Moving from the origin to (0, 0, 2) covers 2 units, and 2 × DistanceRate 10 gives 20
            // particles.
            Assert.Equal(20u, spawn.SpawnParticles(TimeSpan.FromSeconds(0.1), simulator));
        }
    }
}
