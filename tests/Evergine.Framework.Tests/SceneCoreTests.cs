/*
 * Tests the scene runtime without graphics. It covers behaviors through attach, start, update,
 * disable and removal, and required and optional component and service bindings. It also covers
 * loading a scene and a prefab from asset source factories, parent-child transform composition,
 * container resolution and pool disposal. StartScene is the common setup: it adds the given
 * entities to an entity manager, then calls Initialize and Start. Most tests construct a
 * TestApplication first, and the asset tests register their AssetsService in its Container.
 */
using System;
using System.Linq;
using Evergine.Framework;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources.Entities;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Graphics;
using Evergine.Framework.Helpers.Collections;
using Evergine.Framework.Managers;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using Xunit;

namespace Evergine.Framework.Tests
{
    /// <summary>
    /// Scene core: entities, components, bindings, the frame loop and scene assets.
    /// </summary>
    public class SceneCoreTests
    {
        private class TestApplication : Application
        {
        }

        /// <summary>
        /// Counts Start and Update calls. Its required Transform3D binding decides whether it
        /// attaches at all, which the binding test relies on.
        /// </summary>
        private class CounterBehavior : Behavior
        {
            [BindComponent]
            public Transform3D Transform;

            public int Starts;
            public int Updates;

            protected override void Start() => this.Starts++;

            protected override void Update(TimeSpan gameTime) => this.Updates++;
        }

        /// <summary>
        /// Binds an AssetsService from the application. In the binding test no such service is
        /// registered, so the component is expected not to attach.
        /// </summary>
        private class NeedsService : Component
        {
            [BindService]
            public AssetsService Assets;
        }

        /// <summary>
        /// Because the binding is not required, the component attaches even when its entity has no
        /// Transform3D, and the field then stays null.
        /// </summary>
        private class OptionalTransform : Component
        {
            [BindComponent(isRequired: false)]
            public Transform3D Transform;
        }

        private class Settings
        {
        }

        /// <summary>
        /// The only constructor takes a Settings, so the container can build this type only once a
        /// Settings is registered.
        /// </summary>
        private class SettingsUser
        {
            public SettingsUser(Settings settings)
            {
            }
        }

        /// <summary>
        /// Counts Dispose calls, so the pool test can check that an item handed out twice is
        /// disposed once.
        /// </summary>
        private class CountedDisposable : IDisposable
        {
            public int Disposals;

            public void Dispose() => this.Disposals++;
        }

        /// <summary>
        /// Supplies a scene source built in code: one entity named Camera, tagged MainCamera, with
        /// a Transform3D at (1, 2, 3) and a CounterBehavior. The test loads it with the same Guid
        /// and path that this factory reports.
        /// </summary>
        private class SceneFactory : IAssetSourceFactory
        {
            public Guid? AssetId => new Guid("d9b7de4a-30d1-4f16-8ba1-c4caba4ba85b");

            public string AssetPath => "main.wepsc";

            public AssetSource Create()
            {
                var item = new EntityItemModel { Name = "Camera", Tag = "MainCamera" };
                item.Components.Add(new Transform3D { LocalPosition = new Vector3(1, 2, 3) });
                item.Components.Add(new CounterBehavior());
                var source = new SceneSource { SceneData = new SceneDataPart() };
                source.SceneData.Items.Add(item);
                return source;
            }
        }

        /// <summary>
        /// Supplies a prefab whose root item is a Line entity with a Transform3D and a Label child.
        /// EntityId is fixed once per run, so the test can compare it with an instance's
        /// PrefabElementId.
        /// </summary>
        private class PrefabFactory : IAssetSourceFactory
        {
            public static readonly Guid EntityId = Guid.NewGuid();

            public Guid? AssetId => new Guid("03de6bb3-07f1-4055-8d94-a856eb9e3e8d");

            public string AssetPath => "line.weprefab";

            public AssetSource Create()
            {
                // The header carries the same AssetId that the factory reports.
                var source = new PrefabSource { Header = new AssetHeader(this.AssetId.Value), PrefabData = new PrefabDataPart() };
                // Each call of the generator creates new item models and components. The counter
                // argument is not used.
                source.PrefabData.RootGenerator = counter =>
                {
                    var root = new EntityItemModel { Name = "Line", Id = EntityId };
                    root.Components.Add(new Transform3D());
                    root.Children.Add(new EntityItemModel { Name = "Label" });
                    return root;
                };
                return source;
            }
        }

        /// <summary>
        /// Entities go into the manager before Initialize and Start, so they are present when the
        /// scene starts.
        /// </summary>
        private static Scene StartScene(params Entity[] entities)
        {
            var scene = new Scene();
            var entityManager = new EntityManager();
            scene.Managers.AddManager(entityManager);
            entityManager.Add(entities);
            scene.Initialize();
            scene.Start();
            return scene;
        }

        [Fact]
        public void BehaviorOfAnEntityIsAttachedStartedAndUpdatedEachFrame()
        {
            // Only the application's existence matters here; the instance itself is not used.
            _ = new TestApplication();
            var behavior = new CounterBehavior();
            var entity = new Entity("player").AddComponent(new Transform3D()).AddComponent(behavior);

            var scene = StartScene(entity);
            scene.Update(TimeSpan.FromMilliseconds(16));
            scene.Update(TimeSpan.FromMilliseconds(16));

            Assert.True(behavior.IsActivated);
            // Start runs once and Update runs once per frame, so two updates give Starts 1 and
            // Updates 2.
            Assert.Equal(1, behavior.Starts);
            Assert.Equal(2, behavior.Updates);

            // Disabled, it is deactivated and no longer updated; removed, it is destroyed.
            behavior.IsEnabled = false;
            scene.Update(TimeSpan.FromMilliseconds(16));
            Assert.Equal(2, behavior.Updates);
            entity.RemoveComponent(behavior);
            // Destruction follows straight from RemoveComponent, with no further scene update.
            Assert.True(behavior.IsDestroyed);
        }

        [Fact]
        public void RequiredBindingResolvesOrBlocksAttach()
        {
            _ = new TestApplication();
            var bound = new CounterBehavior();
            var unbound = new CounterBehavior();
            var optional = new OptionalTransform();
            var service = new NeedsService();
            var withTransform = new Entity("a").AddComponent(new Transform3D()).AddComponent(bound);
            // Entity b has no Transform3D. The required binding of unbound therefore fails,
            // optional attaches with a null field, and service fails because no AssetsService is
            // registered in this application.
            var withoutTransform = new Entity("b").AddComponent(unbound).AddComponent(optional).AddComponent(service);

            var scene = StartScene(withTransform, withoutTransform);
            // One update with zero elapsed time is enough for the attached behavior to count a
            // single Update.
            scene.Update(TimeSpan.Zero);

            Assert.True(bound.IsAttached);
            Assert.Same(withTransform.FindComponent<Transform3D>(), bound.Transform);
            Assert.Equal(1, bound.Updates);
            Assert.False(unbound.IsAttached);
            Assert.Equal(0, unbound.Updates);
            Assert.True(optional.IsAttached);
            Assert.Null(optional.Transform);
            Assert.False(service.IsAttached);

            // Removing the bound transform breaks the required link: the behavior is detached.
            withTransform.RemoveComponent<Transform3D>();
            // Detaching happens immediately on RemoveComponent, and the bound field is cleared.
            Assert.False(bound.IsAttached);
            Assert.Null(bound.Transform);
        }

        [Fact]
        public void SceneLoadsFromAnAssetSourceFactory()
        {
            var application = new TestApplication();
            var assets = new AssetsService();
            application.Container.RegisterInstance(assets);
            // Registering the factory lets a Load by its Guid build the scene from
            // SceneFactory.Create.
            assets.RegisterAssetSourceFactory(new SceneFactory());

            var scene = assets.Load<Scene>(new Guid("d9b7de4a-30d1-4f16-8ba1-c4caba4ba85b"));
            scene.Initialize();
            scene.Start();
            scene.Update(TimeSpan.FromMilliseconds(16));

            var camera = scene.Managers.EntityManager.Find("Camera");
            Assert.Equal(new Vector3(1, 2, 3), camera.FindComponent<Transform3D>().Position);
            // After one update the CounterBehavior inside the loaded entity has counted one
            // Update, so loaded components run like ones added in code.
            Assert.Equal(1, camera.FindComponent<CounterBehavior>().Updates);
            Assert.Same(camera, scene.Managers.EntityManager.FindAllByTag("MainCamera").Single());
            // Loading by path returns the very instance that was loaded by Guid.
            Assert.Same(scene, assets.Load<Scene>("main.wepsc"));

            // A missing asset loads as a blank placeholder instead of failing.
            var missing = assets.Load<Scene>(Guid.NewGuid());
            Assert.Empty(missing.Managers);
        }

        [Fact]
        public void PrefabFromAFactoryInstantiatesFreshEntities()
        {
            var application = new TestApplication();
            var assets = new AssetsService();
            application.Container.RegisterInstance(assets);
            assets.RegisterAssetSourceFactory(new PrefabFactory());

            var prefab = assets.Load<Prefabs.Prefab>(new Guid("03de6bb3-07f1-4055-8d94-a856eb9e3e8d"));
            var first = prefab.Instantiate();
            var second = prefab.Instantiate();

            Assert.Same(prefab, first.PrefabSource);
            Assert.Equal(PrefabFactory.EntityId, first.PrefabElementId);
            // Each Instantiate produces a new entity with its own Id and its own components.
            // PrefabElementId keeps the root item's fixed id.
            Assert.NotEqual(first.Id, second.Id);
            Assert.NotNull(first.FindChild("Label"));
            Assert.NotSame(first.FindComponent<Transform3D>(), second.FindComponent<Transform3D>());
        }

        [Fact]
        public void ChildWorldTransformFollowsItsParent()
        {
            _ = new TestApplication();
            var parentTransform = new Transform3D { LocalPosition = new Vector3(10, 0, 0) };
            var childTransform = new Transform3D { LocalPosition = new Vector3(0, 1, 0) };
            var parent = new Entity("parent").AddComponent(parentTransform);
            parent.AddChild(new Entity("child").AddComponent(childTransform));

            var scene = StartScene(parent);
            // The child's world position is the parent's (10, 0, 0) plus its local (0, 1, 0).
            Assert.Equal(new Vector3(10, 1, 0), childTransform.Position);

            parentTransform.LocalScale = new Vector3(2, 2, 2);
            parentTransform.LocalPosition = new Vector3(0, 0, 5);
            // The parent now has scale 2 and position (0, 0, 5). The child's local (0, 1, 0) is
            // scaled to (0, 2, 0) and offset to (0, 2, 5), and its world scale becomes 2.
            Assert.Equal(new Vector3(0, 2, 5), childTransform.Position);
            Assert.Equal(new Vector3(2, 2, 2), childTransform.Scale);

            // Setting the world position stores the matching local one.
            childTransform.Position = new Vector3(4, 4, 5);
            // This is the inverse mapping: (4, 4, 5) minus the parent's (0, 0, 5) is (4, 4, 0),
            // and dividing by scale 2 gives (2, 2, 0).
            Assert.Equal(new Vector3(2, 2, 0), childTransform.LocalPosition);
            // Find accepts a dotted path from a root entity, here parent.child.
            Assert.Same(scene.Managers.EntityManager.Find("parent.child"), childTransform.Owner);
        }

        [Fact]
        public void ServiceResolvesOnceItsMissingDependencyIsRegistered()
        {
            var container = new Container();
            // Registering the type alone does not fail. The missing constructor dependency only
            // surfaces when Resolve is called.
            container.Register<SettingsUser>();

            // Without its dependency there is no suitable constructor; registered later, it resolves.
            Assert.Throws<InvalidOperationException>(() => container.Resolve<SettingsUser>());
            container.RegisterInstance(new Settings());
            Assert.NotNull(container.Resolve<SettingsUser>());
        }

        [Fact]
        public void PoolDisposesAReusedItemOnce()
        {
            var pool = new SimplePool<CountedDisposable>(() => new CountedDisposable());
            var item = pool.RetrieveItem();
            pool.ReleaseItem(item);
            // After ReleaseItem, the next RetrieveItem hands back the same instance instead of a
            // new one from the factory.
            Assert.Same(item, pool.RetrieveItem());

            pool.Dispose();
            // A count of 1 means the item that was retrieved twice is disposed only once, when the
            // pool is disposed.
            Assert.Equal(1, item.Disposals);
        }
    }
}
