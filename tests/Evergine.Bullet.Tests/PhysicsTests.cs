using System;
using Evergine.Bullet;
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
        private class TestApplication : Application
        {
        }

        [Fact]
        public void RayTestHitsStaticBoxCollider()
        {
            // The application is only constructed; the instance itself is not used.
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
            // One 16 ms step runs before any ray is cast.
            scene.Update(TimeSpan.FromMilliseconds(16));

            var physics = scene.Managers.PhysicManager3D;
            var ray = new Ray(Vector3.Zero, Vector3.UnitZ);
            var hit = physics.RayCast(ref ray, 100);
            Assert.True(hit.Succeeded);
            // The box is centred at z = 5 with size 2, so it spans z 4..6. The ray from the origin
            // meets its front face at z = 4, checked to three decimals.
            Assert.Equal(4, hit.Point.Z, 3);
            Assert.Same(body, hit.PhysicBody.BodyComponent);

            // Pointing away, or too short to reach the box, the ray misses.
            var away = new Ray(Vector3.Zero, -Vector3.UnitZ);
            Assert.False(physics.RayCast(ref away, 100).Succeeded);
            // A length of 3 ends before the face at z = 4.
            Assert.False(physics.RayCast(ref ray, 3).Succeeded);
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
            // The world resolution differs from 1 so that scaling can't hide a difference between
            // the two calls.
            scene.Managers.AddManager(new BulletPhysicManager3D { PhysicWorldResolution = 10 });
            entityManager.Add(new Entity("a").AddComponent(new Transform3D()).AddComponent(new BoxCollider3D()).AddComponent(central));
            // Body "b" sits at x = 5 and its force is applied at (5, 0, 0), its own centre. That
            // gives no torque, only the same push as the central force on "a".
            entityManager.Add(new Entity("b").AddComponent(new Transform3D { LocalPosition = new Vector3(5, 0, 0) }).AddComponent(new BoxCollider3D()).AddComponent(atCentre));
            scene.Initialize();
            scene.Start();

            central.ApplyForce(Vector3.UnitX);
            atCentre.ApplyForceAtPosition(Vector3.UnitX, new Vector3(5, 0, 0));
            ((IRigidBody3D)central.InternalBody).IntegrateVelocities(1);
            ((IRigidBody3D)atCentre.InternalBody).IntegrateVelocities(1);
            // A non-zero velocity keeps the equality below from passing with both bodies at rest.
            Assert.NotEqual(Vector3.Zero, central.LinearVelocity);
            Assert.Equal(atCentre.LinearVelocity, central.LinearVelocity);
        }
    }
}
