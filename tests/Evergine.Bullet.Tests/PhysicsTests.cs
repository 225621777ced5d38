/*
 * Tests the Bullet manager through full scenes. Each test builds entities with Physics3D
 * components and registers an EntityManager and a BulletPhysicManager3D, then initializes and
 * starts the scene; the two ray-cast tests also run one 16 ms update. Those tests cast rays
 * against a static box and against a mesh collider, and the third compares velocities at a world
 * resolution of 10.
 */
using System;
using System.Runtime.InteropServices;
using Evergine.Bullet;
using Evergine.Common.Graphics;
using Evergine.Common.Graphics.VertexFormats;
using Evergine.Components.Graphics3D;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;
using Xunit;

namespace Evergine.Bullet.Tests
{
    /// <summary>
    /// Physics: the Physics3D components of a scene on the Bullet backend.
    /// </summary>
    public class PhysicsTests
    {
        /// <summary>
        /// Each test constructs one of these and discards it before building entities and scenes.
        /// </summary>
        private class TestApplication : Application
        {
        }

        /// <summary>
        /// A buffer whose bytes the meshes are given as CPU data.
        /// </summary>
        private class CpuBuffer : Evergine.Common.Graphics.Buffer
        {
            /// <summary>
            /// No graphics device is passed; the base only receives the description.
            /// </summary>
            public CpuBuffer(BufferDescription description)
                : base(null, ref description)
            {
            }

            /// <summary>
            /// No native resource backs this buffer, so the pointer is zero and Dispose has nothing
            /// to free.
            /// </summary>
            public override IntPtr NativePointer => IntPtr.Zero;

            public override void Dispose()
            {
            }
        }

        [Fact]
        public void RayTestHitsStaticBoxCollider()
        {
            _ = new TestApplication();
            var body = new StaticBody3D();
            var box = new Entity("box")
                .AddComponent(new Transform3D { LocalPosition = new Vector3(0, 0, 5) })
                .AddComponent(new BoxCollider3D { Size = new Vector3(2, 2, 2) })
                .AddComponent(body);

            var scene = new Scene();
            var entityManager = new EntityManager();
            scene.Managers.AddManager(entityManager);
            scene.Managers.AddManager(new BulletPhysicManager3D());
            entityManager.Add(box);
            scene.Initialize();
            scene.Start();
            // One update runs the scene once before the ray is cast.
            scene.Update(TimeSpan.FromMilliseconds(16));

            var physics = scene.Managers.PhysicManager3D;
            var ray = new Ray(Vector3.Zero, Vector3.UnitZ);
            var hit = physics.RayCast(ref ray, 100);
            Assert.True(hit.Succeeded);
            // The 2-unit box centred at z 5 has its near face at z 4, where the ray along +Z first
            // meets it.
            Assert.Equal(4, hit.Point.Z, 3);
            Assert.Same(body, hit.PhysicBody.BodyComponent);

            // Pointing away, or too short to reach the box, the ray misses.
            var away = new Ray(Vector3.Zero, -Vector3.UnitZ);
            Assert.False(physics.RayCast(ref away, 100).Succeeded);
            // With maxDistance 3 the segment ends at z 3, one unit short of the face.
            Assert.False(physics.RayCast(ref ray, 3).Succeeded);
        }

        [Fact]
        public void MeshColliderSkipsANonIndexedMeshAndKeepsTheIndexedOne()
        {
            _ = new TestApplication();
            var vertices = new[]
            {
                new VertexPositionColor(new Vector3(-1, -1, 5), Color.White),
                new VertexPositionColor(new Vector3(1, -1, 5), Color.White),
                new VertexPositionColor(new Vector3(0, 1, 5), Color.White),
            };
            var indices = new ushort[] { 0, 1, 2 };
            // Pinned so the addresses handed to the buffers stay valid until the finally block
            // frees them.
            var vertexData = GCHandle.Alloc(vertices, GCHandleType.Pinned);
            var indexData = GCHandle.Alloc(indices, GCHandleType.Pinned);
            try
            {
                // 48 bytes are three vertices of 16 bytes each (a 12-byte position and a 4-byte
                // color); the 6 index bytes are three ushort indices.
                var vertexBuffer = new VertexBuffer(new CpuBuffer(new BufferDescription(48, BufferFlags.VertexBuffer, ResourceUsage.Default)), VertexPositionColor.VertexFormat, data: vertexData.AddrOfPinnedObject());
                var indexBuffer = new IndexBuffer(new CpuBuffer(new BufferDescription(6, BufferFlags.IndexBuffer, ResourceUsage.Default)), data: indexData.AddrOfPinnedObject());
                var bounds = new BoundingBox(new Vector3(-1, -1, 5), new Vector3(1, 1, 5));

                // The indexed triangle first, then the same triangle as a non-indexed mesh.
                var model = new Model("triangles", new Mesh(new[] { vertexBuffer }, indexBuffer, PrimitiveTopology.TriangleList, 1) { BoundingBox = bounds });
                // Both meshes share one vertex buffer; the second has no index buffer.
                model.MeshContainers[0].Meshes.Add(new Mesh(new[] { vertexBuffer }, PrimitiveTopology.TriangleList, 1, 0) { BoundingBox = bounds });
                var body = new StaticBody3D();
                var scene = new Scene();
                var entityManager = new EntityManager();
                scene.Managers.AddManager(entityManager);
                scene.Managers.AddManager(new BulletPhysicManager3D());
                entityManager.Add(new Entity("triangles")
                    .AddComponent(new Transform3D())
                    .AddComponent(new MeshComponent { Model = model })
                    .AddComponent(new MeshCollider3D())
                    .AddComponent(body));
                scene.Initialize();
                scene.Start();
                scene.Update(TimeSpan.FromMilliseconds(16));

                var ray = new Ray(Vector3.Zero, Vector3.UnitZ);
                var hit = scene.Managers.PhysicManager3D.RayCast(ref ray, 100);
                Assert.True(hit.Succeeded);
                // The triangle lies in the plane z 5 and contains x 0, y 0, so the ray from the
                // origin hits it there and reports this body.
                Assert.Equal(5, hit.Point.Z, 3);
                Assert.Same(body, hit.PhysicBody.BodyComponent);
            }
            finally
            {
                vertexData.Free();
                indexData.Free();
            }
        }

        [Fact]
        public void CentralForceActsLikeTheSameForceAtTheCentreAtAnyWorldResolution()
        {
            _ = new TestApplication();
            var central = new RigidBody3D();
            var atCentre = new RigidBody3D();
            var scene = new Scene();
            var entityManager = new EntityManager();
            scene.Managers.AddManager(entityManager);
            // Resolution 10 makes any difference in how the two force calls convert units show up
            // as different velocities.
            scene.Managers.AddManager(new BulletPhysicManager3D { PhysicWorldResolution = 10 });
            entityManager.Add(new Entity("a").AddComponent(new Transform3D()).AddComponent(new BoxCollider3D()).AddComponent(central));
            entityManager.Add(new Entity("b").AddComponent(new Transform3D { LocalPosition = new Vector3(5, 0, 0) }).AddComponent(new BoxCollider3D()).AddComponent(atCentre));
            scene.Initialize();
            scene.Start();

            central.ApplyForce(Vector3.UnitX);
            // The position (5, 0, 0) is the second body's own centre, so the force adds no torque
            // and both bodies get the same push.
            atCentre.ApplyForceAtPosition(Vector3.UnitX, new Vector3(5, 0, 0));
            ((IRigidBody3D)central.InternalBody).IntegrateVelocities(1);
            ((IRigidBody3D)atCentre.InternalBody).IntegrateVelocities(1);
            // After one second of integration, the velocity must be nonzero and the same for both
            // bodies, since both have the same default box collider and one unit force.
            Assert.NotEqual(Vector3.Zero, central.LinearVelocity);
            Assert.Equal(atCentre.LinearVelocity, central.LinearVelocity);
        }
    }
}
