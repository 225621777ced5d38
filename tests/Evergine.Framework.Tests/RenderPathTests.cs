/*
 * Drives the forward render path on a real DirectX 11 device and inspects the commands it records.
 * CreateScene builds an application with a graphics context, presenter and assets service. It adds
 * a camera at z = 5 that renders into a 64×64 framebuffer, and one red triangle entity per
 * requested position, all using one material whose layer carries the requested sort mode.
 * NextFrame updates the scene, draws the application and then the scene, submits the presenter's
 * DX11 queue and flattens the recorded commands. The tests read command names and arguments to
 * check the pass layout, batching, culling and back-to-front order. Two further tests use no
 * scene: one checks a material's texture slot and the other a disk light's bounding box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Common.Graphics;
using Evergine.Common.Graphics.VertexFormats;
using Evergine.Components.Graphics3D;
using Evergine.DirectX11;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Managers;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using Xunit;

namespace Evergine.Framework.Tests
{
    /// <summary>
    /// Render path: cameras, meshes and materials drawn by the forward path into command buffers.
    /// </summary>
    public class RenderPathTests
    {
        /// <summary>
        /// The single cbuffer value is tagged WorldViewProjection, and the vertex input declares
        /// POSITION and COLOR to match VertexPositionColor. The pixel shader returns constant red,
        /// so only the commands are examined, not the pixels.
        /// </summary>
        private const string ColorEffect = @"
[Begin_ResourceLayout]
    cbuffer PerDrawCall : register(b0)
    {
        float4x4 WorldViewProj : packoffset(c0); [WorldViewProjection]
    };
[End_ResourceLayout]

[Begin_Pass:Default]
    [Profile 10_0]
    [Entrypoints VS=VS PS=PS]

    struct VS_IN
    {
        float3 Position : POSITION;
        float4 Color : COLOR;
    };

    struct PS_IN
    {
        float4 Position : SV_POSITION;
    };

    PS_IN VS(VS_IN input)
    {
        PS_IN output = (PS_IN)0;
        output.Position = mul(float4(input.Position, 1), WorldViewProj);
        return output;
    }

    float4 PS(PS_IN input) : SV_Target
    {
        return float4(1, 0, 0, 1);
    }
[End_Pass]";

        private class TestApplication : Application
        {
        }

        /// <summary>
        /// Builds a one-triangle mesh in the z = 0 plane from three VertexPositionColor vertices.
        /// The buffer size is 3 × the format stride.
        /// </summary>
        private static Mesh CreateTriangle(GraphicsContext graphicsContext)
        {
            var vertices = new[]
            {
                new VertexPositionColor(new Vector3(-1, -1, 0), Color.Red),
                new VertexPositionColor(new Vector3(1, -1, 0), Color.Red),
                new VertexPositionColor(new Vector3(0, 1, 0), Color.Red),
            };
            var description = new BufferDescription((uint)(vertices.Length * VertexPositionColor.VertexFormat.Stride), BufferFlags.VertexBuffer, ResourceUsage.Default);
            var buffer = graphicsContext.Factory.CreateBuffer(vertices, ref description);
            var vertexBuffer = new VertexBuffer(buffer, VertexPositionColor.VertexFormat);
            return new Mesh(new[] { vertexBuffer }, PrimitiveTopology.TriangleList, 1, 0)
            {
                // The bounding box is set explicitly to the triangle's extent, from (-1, -1, 0) to
                // (1, 1, 0).
                BoundingBox = new BoundingBox(new Vector3(-1, -1, 0), new Vector3(1, 1, 0)),
            };
        }

        private static FrameBuffer CreateFrameBuffer(GraphicsContext graphicsContext)
        {
            var color = new TextureDescription
            {
                Type = TextureType.Texture2D,
                Format = PixelFormat.R8G8B8A8_UNorm,
                Width = 64,
                Height = 64,
                Depth = 1,
                ArraySize = 1,
                MipLevels = 1,
                Flags = TextureFlags.RenderTarget | TextureFlags.ShaderResource,
            };
            // The depth description reuses the 64×64 size and layout of the colour one, but with a
            // depth-stencil format and flag.
            var depth = color;
            depth.Format = PixelFormat.D24_UNorm_S8_UInt;
            depth.Flags = TextureFlags.DepthStencil;
            // The depth attachment is passed first and the array of colour attachments second;
            // each attachment wraps a newly created texture.
            return graphicsContext.Factory.CreateFrameBuffer(
                new FrameBufferAttachment(graphicsContext.Factory.CreateTexture(ref depth)),
                new[] { new FrameBufferAttachment(graphicsContext.Factory.CreateTexture(ref color)) });
        }

        /// <summary>
        /// A scene with a camera at z = 5 and triangles at the given positions, all with the same
        /// material on a layer of the given sort mode, started and ready for its first frame.
        /// </summary>
        private static (TestApplication Application, GraphicsPresenter Presenter, Scene Scene, List<Mesh> Meshes) CreateScene(SortMode sortMode, bool allowBatching, params Vector3[] meshPositions)
        {
            var application = new TestApplication();
            var graphicsContext = new DX11GraphicsContext();
            graphicsContext.CreateDevice();
            application.Container.RegisterInstance<GraphicsContext>(graphicsContext);
            var presenter = new GraphicsPresenter();
            application.Container.RegisterInstance(presenter);
            application.Container.RegisterInstance(new AssetsService());

            // The layer uses back-face culling, opaque blending and read-write depth. Only
            // SortMode changes between tests.
            var layer = new RenderLayerDescription
            {
                RenderState = new RenderStateDescription
                {
                    RasterizerState = RasterizerStates.CullBack,
                    BlendState = BlendStates.Opaque,
                    DepthStencilState = DepthStencilStates.ReadWrite,
                },
                SortMode = sortMode,
            };
            // Every triangle receives this one material instance, which is what lets the batching
            // test merge their draws.
            var material = new Material(new EffectFromCode(graphicsContext, ColorEffect)) { LayerDescription = layer };

            var scene = new Scene();
            scene.Managers.AddManager(new EntityManager());
            // The camera sits at z = 5 and draws into its own framebuffer. The tests place visible
            // triangles at z ≤ 0 and treat z = 50 as behind the camera.
            scene.Managers.EntityManager.Add(new Entity("camera")
                .AddComponent(new Transform3D { LocalPosition = new Vector3(0, 0, 5) })
                .AddComponent(new Camera3D { FrameBuffer = CreateFrameBuffer(graphicsContext) }));
            var meshes = new List<Mesh>();
            for (int i = 0; i < meshPositions.Length; i++)
            {
                var mesh = CreateTriangle(graphicsContext);
                // The BackToFront tests turn batching off, so that each triangle gets its own
                // SetVertexBuffers command and draw.
                mesh.AllowBatching = allowBatching;
                meshes.Add(mesh);
                // Entities are named triangle0, triangle1 and so on, in the order of
                // meshPositions. This lets a test Find a specific one, and it makes Meshes[i] the
                // mesh of triangle i.
                scene.Managers.EntityManager.Add(new Entity($"triangle{i}")
                    .AddComponent(new Transform3D { LocalPosition = meshPositions[i] })
                    .AddComponent(new MeshComponent { Model = new Model($"triangle{i}", mesh) })
                    .AddComponent(new MaterialComponent { Material = material })
                    .AddComponent(new MeshRenderer()));
            }

            // Initialize and Start run here, so every NextFrame call can go straight to Update and
            // drawing.
            scene.Initialize();
            scene.Start();
            return (application, presenter, scene, meshes);
        }

        /// <summary>
        /// Draws the next frame of a scene made by CreateScene and returns the commands committed
        /// to the graphics queue.
        /// </summary>
        private static List<DX11Command> NextFrame((TestApplication Application, GraphicsPresenter Presenter, Scene Scene, List<Mesh> Meshes) scene)
        {
            scene.Scene.Update(TimeSpan.FromMilliseconds(16));
            scene.Application.DrawFrame(TimeSpan.FromMilliseconds(16));
            scene.Scene.Draw(TimeSpan.FromMilliseconds(16));

            var queue = (DX11CommandQueue)scene.Presenter.GraphicsCommandQueue;
            // Submit is called before Submitted is read. SelectMany then flattens each submitted
            // command buffer's commands in order into one list.
            queue.Submit();
            return queue.Submitted.SelectMany(c => c.Commands).ToList();
        }

        /// <summary>
        /// Draws one frame of a scene with a camera at z = 5 and triangles at the given positions, all
        /// with the same material, and returns the commands committed to the graphics queue.
        /// </summary>
        private static List<DX11Command> DrawFrame(params Vector3[] meshPositions) =>
            NextFrame(CreateScene(SortMode.None, true, meshPositions));

        [Fact]
        public void CameraAndMeshReachTheCommandBuffer()
        {
            // For the single triangle, everything before BeginRenderPass and from EndDebugMarker
            // onwards is cut away, so the assertion sees only the body of the camera's pass.
            var commands = DrawFrame(Vector3.Zero).Select(c => c.Name).ToList();

            // The forward path opens the camera's pass, binds the mesh's pipeline (the vertices' packed
            // colour feeds the shader's float4 COLOR) and draws it.
            Assert.Equal(
                new[] { "BeginRenderPass", "SetGraphicsPipelineState", "SetResourceSet", "SetVertexBuffers", "Draw", "EndRenderPass" },
                commands.SkipWhile(c => c != "BeginRenderPass").TakeWhile(c => c != "EndDebugMarker"));
        }

        [Fact]
        public void VisibleMeshesSharingAMaterialAreBatchedAndHiddenOnesCulled()
        {
            // Two triangles in view, one behind the camera.
            var draws = DrawFrame(Vector3.Zero, new Vector3(0, 0, -3), new Vector3(0, 0, 50)).Where(c => c.Name == "Draw").ToList();

            // The triangles at z = 0 and z = -3 share a material and allow batching, so they
            // produce one draw. Its first argument, 6, is 2 triangles × 3 vertices. The triangle
            // at z = 50 adds nothing because it is culled.
            var draw = Assert.Single(draws);
            Assert.Equal(6u, draw.Arguments[0]);
        }

        [Fact]
        public void TextureIsSetByNameInASlotAfterAStructuredBuffer()
        {
            // Points takes register t0 and Diffuse takes t1, so the texture's slot follows the
            // structured buffer.
            const string source = @"
[Begin_ResourceLayout]
    StructuredBuffer<float4> Points : register(t0);
    Texture2D Diffuse : register(t1);
    SamplerState Sampler : register(s0);
[End_ResourceLayout]

[Begin_Pass:Default]
    [Profile 10_0]
    [Entrypoints VS=VS PS=PS]

    float4 VS(float3 position : POSITION) : SV_POSITION
    {
        return float4(position, 1) + Points[0];
    }

    float4 PS(float4 position : SV_POSITION) : SV_Target
    {
        return Diffuse.Sample(Sampler, position.xy);
    }
[End_Pass]";
            // No application or scene is created. The material and texture are built directly on a
            // fresh device.
            var graphicsContext = new DX11GraphicsContext();
            graphicsContext.CreateDevice();
            var material = new Material(new EffectFromCode(graphicsContext, source));
            var description = new TextureDescription
            {
                Type = TextureType.Texture2D,
                Format = PixelFormat.R8G8B8A8_UNorm,
                Width = 4,
                Height = 4,
                Depth = 1,
                ArraySize = 1,
                MipLevels = 1,
                Flags = TextureFlags.ShaderResource,
            };
            var texture = graphicsContext.Factory.CreateTexture(ref description);

            material.SetTextureValue(texture, "Diffuse");

            // The test expects TextureSlots to be indexed by register, so Diffuse at t1 is found
            // in slot 1 after SetTextureValue looks it up by name.
            Assert.Same(texture, material.TextureSlots[1].Texture);
        }


        [Fact]
        public void DiskLightBoxCoversTheSpaceInFrontOfIt()
        {
            // The transform is assigned directly, without an entity, so Forward and Backward are
            // those of a default Transform3D.
            var light = new DiskLight { LightRange = 10, Transform = new Transform3D() };

            // With LightRange 10, a point 5 units forward must fall inside the box and a point 5
            // units backward must fall outside. The box therefore extends only on the forward side
            // of the light.
            light.ComputeBoundingBox(out var box);

            Assert.Equal(ContainmentType.Contains, box.Contains(light.Transform.Forward * 5));
            Assert.Equal(ContainmentType.Disjoint, box.Contains(light.Transform.Backward * 5));
        }

        [Fact]
        public void BackToFrontLayersStaySortedBackToFrontOnLaterFrames()
        {
            // The near triangle is added first; both share a material and are not batched.
            var scene = CreateScene(SortMode.BackToFront, false, Vector3.Zero, new Vector3(0, 0, -3));
            // The first frame's commands are discarded. The check is that the order still holds
            // when the same scene draws again.
            NextFrame(scene);

            // On the second frame the far triangle is still drawn first.
            var drawn = NextFrame(scene)
                .Where(c => c.Name == "SetVertexBuffers")
                .Select(c => ((Common.Graphics.Buffer[])c.Arguments[0])[0]);
            // The first argument of each SetVertexBuffers command is the bound buffer array, and
            // its first element identifies which triangle's mesh is being drawn.
            Assert.Equal(new[] { scene.Meshes[1].VertexBuffers[0].Buffer, scene.Meshes[0].VertexBuffers[0].Buffer }, drawn);
        }

        [Fact]
        public void BackToFrontLayersDrawFarToNearAcrossMaterials()
        {
            // The middle triangle gets a second material on the same layer.
            var scene = CreateScene(SortMode.BackToFront, false, Vector3.Zero, new Vector3(0, 0, -1), new Vector3(0, 0, -2));
            // triangle1 gets a new Material with the same effect and layer description. It stays
            // on the same BackToFront layer but no longer shares the material instance.
            var materialComponent = scene.Scene.Managers.EntityManager.Find("triangle1").FindComponent<MaterialComponent>();
            materialComponent.Material = new Material(materialComponent.Material.Effect) { LayerDescription = materialComponent.Material.LayerDescription };

            // Distance alone orders them: far, middle, near.
            var drawn = NextFrame(scene)
                .Where(c => c.Name == "SetVertexBuffers")
                .Select(c => ((Common.Graphics.Buffer[])c.Arguments[0])[0]);
            // The distances from the camera are 5, 6 and 7, so far to near is the reverse of
            // creation order: meshes 2, 1, 0.
            Assert.Equal(scene.Meshes.Select(m => m.VertexBuffers[0].Buffer).Reverse(), drawn);
        }
    }
}
