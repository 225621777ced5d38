using Evergine.Common.Graphics;
using Evergine.Components.Primitives;
using Evergine.DirectX11;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Xunit;

namespace Evergine.Framework.Tests
{
    /// <summary>
    /// 003 primitives (T16 segmentation boxes, E2 meshes): the scene's primitive cache.
    /// </summary>
    public class ComponentsTests
    {
        private class TestApplication : Application
        {
        }

        [Fact]
        public void EqualPrimitivesShareOneCachedModelUntilTheirParametersDiffer()
        {
            var application = new TestApplication();
            application.Container.RegisterInstance<GraphicsContext>(new DX11GraphicsContext());
            var first = new CubeMesh();
            var second = new CubeMesh();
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
            Assert.Equal(36, mesh.IndexBuffer.IndexCount);
            Assert.Equal(new Evergine.Mathematics.Vector3(0.5f), first.BoundingBox.Value.Max);
            Assert.Same(first.Model, second.Model);
            Assert.NotSame(first.Model, bigger.Model);

            // Back to equal parameters it takes the shared model; the old one is released.
            var biggerBuffer = bigger.Model.MeshContainers[0].Meshes[0].IndexBuffer.Buffer;
            bigger.Size = 1;
            Assert.Same(first.Model, bigger.Model);
            Assert.True(biggerBuffer.Disposed);
        }
    }
}
