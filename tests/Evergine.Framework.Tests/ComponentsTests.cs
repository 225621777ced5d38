/*
 * Tests scene components against a DirectX 11 graphics context. It checks that primitive meshes
 * share one cached model while their parameters are equal, and that dynamic batching keeps a
 * vertex budget. It also checks that a 2D camera projection follows the virtual screen's width and
 * that a 3D text mesh cut with an ellipsis is built. TextEffect is compiled from source and
 * registered under the MSDF text effect id for the text test.
 */
using Evergine.Common.Graphics;
using Evergine.Common.Graphics.VertexFormats;
using Evergine.Components.Fonts;
using Evergine.Components.Primitives;
using Evergine.DirectX11;
using Evergine.Framework.Assets.AssetParts.Fonts;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Batchers;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Managers;
using Evergine.Framework.Services;
using Xunit;

namespace Evergine.Framework.Tests
{
    /// <summary>
    /// 003 primitives (segmentation boxes, meshes): the scene's primitive cache.
    /// </summary>
    public class ComponentsTests
    {
        // The resource layout the SDFText decorator writes, with passes that do nothing.
        private const string TextEffect = @"
[Begin_ResourceLayout]
    cbuffer PerDrawCall : register(b0)
    {
        float4x4 World : packoffset(c0);
    };
    cbuffer PerCamera : register(b1)
    {
        float4x4 ViewProj : packoffset(c0);
    };
    cbuffer Parameters : register(b2)
    {
        float4 ForegroundColor : packoffset(c0.x);
        float2 TextureSize : packoffset(c1.x);
        float PxRange : packoffset(c1.z);
        float Thickness : packoffset(c1.w);
    };
    Texture2D GlyphTexture : register(t0);
    SamplerState GlyphSampler : register(s0);
[End_ResourceLayout]

[Begin_Pass:Default]
    [Profile 10_0]
    [Entrypoints VS=VS PS=PS]

    float4 VS(float4 position : POSITION) : SV_POSITION
    {
        return position;
    }

    float4 PS(float4 position : SV_POSITION) : SV_Target
    {
        return position;
    }
[End_Pass]";

        private class TestApplication : Application
        {
        }

        [Fact]
        public void EqualPrimitivesShareOneCachedModelUntilTheirParametersDiffer()
        {
            // Only the graphics context is registered; the primitive models are built when the
            // scene initializes.
            var application = new TestApplication();
            application.Container.RegisterInstance<GraphicsContext>(new DX11GraphicsContext());
            var first = new CubeMesh();
            var second = new CubeMesh();
            // Size 2 differs from the default, so this cube needs its own model.
            var bigger = new CubeMesh { Size = 2 };

            var scene = new Scene();
            var entityManager = new EntityManager();
            scene.Managers.AddManager(entityManager);
            entityManager.Add(new[]
            {
                new Entity("a").AddComponent(new Transform3D()).AddComponent(first),
                new Entity("b").AddComponent(new Transform3D()).AddComponent(second),
                new Entity("c").AddComponent(new Transform3D()).AddComponent(bigger),
            });
            scene.Initialize();

            // A cube is six faces of four vertices and two triangles.
            var mesh = first.Model.MeshContainers[0].Meshes[0];
            Assert.Equal(24, mesh.VertexBuffers[0].VertexCount);
            // Each face has two triangles of three indices: 6 × 2 × 3 = 36.
            Assert.Equal(36, mesh.IndexBuffer.IndexCount);
            // The default size 1 gives a half extent of 0.5 on each axis.
            Assert.Equal(new Evergine.Mathematics.Vector3(0.5f), first.BoundingBox.Value.Max);
            Assert.Same(first.Model, second.Model);
            Assert.NotSame(first.Model, bigger.Model);

            // Back to equal parameters it takes the shared model; the old one is released.
            var biggerBuffer = bigger.Model.MeshContainers[0].Meshes[0].IndexBuffer.Buffer;
            // Setting Size back to 1 makes the component pick up the cached size-1 model.
            bigger.Size = 1;
            Assert.Same(first.Model, bigger.Model);
            Assert.True(biggerBuffer.Disposed);
        }

        [Fact]
        public void MeshAboveTheBatchVertexBudgetIsNotBatched()
        {
            var graphicsContext = new DX11GraphicsContext();
            graphicsContext.CreateDevice();
            // Builds a non-indexed triangle list whose buffer holds vertexCount vertices; 300
            // vertices give 100 triangles.
            RenderMeshInfo Triangles(int vertexCount)
            {
                var description = new BufferDescription((uint)(vertexCount * VertexPositionTexture.VertexFormat.Stride), BufferFlags.VertexBuffer, ResourceUsage.Default);
                var vertexBuffer = new VertexBuffer(graphicsContext.Factory.CreateBuffer(ref description), VertexPositionTexture.VertexFormat);
                return new RenderMeshInfo(new Mesh(new[] { vertexBuffer }, PrimitiveTopology.TriangleList, vertexCount / 3, 0), null);
            }

            // The default budget is 320 vertices: 300 are batched, 600 (200 triangles) are not.
            var processor = new DynamicBatchMeshProcessor();
            Assert.True(processor.CouldBatch(Triangles(300), Triangles(300)));
            // Only the first mesh is over budget here, and that alone stops batching.
            Assert.False(processor.CouldBatch(Triangles(600), Triangles(300)));
        }

        [Fact]
        public void Camera2DFollowsAVirtualScreenRefresh()
        {
            var application = new TestApplication();
            var graphicsContext = new DX11GraphicsContext();
            graphicsContext.CreateDevice();
            application.Container.RegisterInstance<GraphicsContext>(graphicsContext);
            application.Container.RegisterInstance(new GraphicsPresenter());
            application.Container.RegisterInstance(new AssetsService());
            // A 64 × 64 render target gives the camera a frame buffer; the projection checked
            // below follows the virtual screen, not this size.
            var description = new TextureDescription { Type = TextureType.Texture2D, Format = PixelFormat.R8G8B8A8_UNorm, Width = 64, Height = 64, Depth = 1, ArraySize = 1, MipLevels = 1, Flags = TextureFlags.RenderTarget };
            var frameBuffer = graphicsContext.Factory.CreateFrameBuffer(null, new[] { new FrameBufferAttachment(graphicsContext.Factory.CreateTexture(ref description)) });
            var virtualScreen = new VirtualScreenManager { IsEnabled = true, Stretch = StretchMode.Fill };
            var camera = new Camera2D { FrameBuffer = frameBuffer };
            var scene = new Scene();
            scene.Managers.AddManager(new EntityManager());
            scene.Managers.AddManager(virtualScreen);
            scene.Managers.EntityManager.Add(new Entity("camera").AddComponent(new Transform2D()).AddComponent(camera));
            scene.Initialize();
            // M11 of an orthographic projection is 2 / width, so the expected value means a
            // virtual width of 1280.
            Assert.Equal(2f / 1280, camera.Projection.M11, 6);

            // The camera shows the new virtual width.
            virtualScreen.VirtualWidth = 640;
            // Setting VirtualWidth to 640 doubles M11 without another Initialize.
            Assert.Equal(2f / 640, camera.Projection.M11, 6);
        }

        [Fact]
        public void TextCutWithAnEllipsisPastAFullBlockOfGlyphsIsBuilt()
        {
            var application = new TestApplication();
            var graphicsContext = new DX11GraphicsContext();
            application.Container.RegisterInstance<GraphicsContext>(graphicsContext);
            var assets = new AssetsService();
            application.Container.RegisterInstance(assets);
            // The effect built from TextEffect is registered under the MSDF text effect id, so the
            // text mesh gets an effect with the layout the decorator writes.
            assets.RegisterInstance<Effect>(new EffectFromCode(graphicsContext, TextEffect) { Id = DefaultResourcesIDs.MSDFTextEffectID });
            // Each glyph advances 0.1 em and has empty plane and atlas bounds.
            Glyph Glyph(char c) => new Glyph { Unicode = c, Advance = 0.1f, PlaneBounds = new Planebounds(), AtlasBounds = new Atlasbounds() };
            // A one-by-one atlas with em size and line height 1 that holds only 'a' and '.'.
            var font = new Font
            {
                AtlasData = new MSDFSchema
                {
                    atlas = new Atlas { width = 1, height = 1 },
                    metrics = new Metrics { emSize = 1, lineHeight = 1 },
                    glyphs = new[] { Glyph('a'), Glyph('.') },
                    kerning = new Kerning[0],
                },
            };

            // Lines are 0.75 high, so the box holds two lines of 15 glyphs; the third line does
            // not fit and "..." ends the second: 33 glyphs, one more than the first block of 32.
            var text = new Text3DMesh { Font = font, Size = new Evergine.Mathematics.Vector2(8, 1.5f), Text = "aaaaaaaaaaaaaaa\naaaaaaaaaaaaaaa\naaa" };
            var scene = new Scene();
            var entityManager = new EntityManager();
            scene.Managers.AddManager(entityManager);
            entityManager.Add(new Entity("text").AddComponent(new Transform3D()).AddComponent(text));
            // Initializing the scene builds the text model.
            scene.Initialize();

            // Two triangles per glyph.
            Assert.Equal(66, text.Model.MeshContainers[0].Meshes[0].PrimitiveCount);
        }
    }
}
