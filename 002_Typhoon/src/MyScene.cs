using System.Linq;
using Evergine.Bullet;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.UI;
using Microsoft.Extensions.Logging;
using Typhoon.Features.Camera3d;
using Typhoon.Features.IO;
using Typhoon.Features.ProgressiveRendering;
using Typhoon.Features.UI;
using Typhoon.Features.Updating;
using Typhoon.Features.Versioning;
using Typhoon.PlugIns;

namespace Typhoon
{
    /// <summary>
    /// The main scene. Its entities and managers come from <see cref="CompiledMyScene"/>; this class
    /// adds what code must build: the ImGui and physics managers, the UI entity with the menu, panels
    /// and dialogs, and the progressive render path of the main camera.
    /// </summary>
    public class MyScene : Scene
    {
        protected override void CreateScene()
        {
            this.Managers.AddManager(new BulletPhysicManager3D());
            this.Managers.AddManager(new ImGuiManager());
            this.Managers.EntityManager.Add(this.CreateUIEntity());
        }

        public override void Initialize()
        {
            base.Initialize();

            // The camera draws through the progressive point renderer, whose context the point
            // data manager feeds.
            var renderManager = this.Managers.FindManager<RenderManager>();
            var renderPath = new ProgressiveRenderPath(renderManager);
            renderManager.RenderPipeline.AddRenderPath(renderPath);
            this.Managers.EntityManager.FindFirstComponentOfType<Camera3D>(tag: "MainCamera").RenderPath = renderPath;
            this.Managers.FindManager<PointDataManager>().Initialize(renderPath);
        }

        private Entity CreateUIEntity()
        {
            var container = Application.Current.Container;
            var alertService = container.Resolve<AlertService>();
            var logger = container.Resolve<ILogger>();
            var downloadService = container.Resolve<DownloadService>();

            var alertBehavior = new AlertBehavior();
            var acceptCancelBehavior = new AcceptCancelBehavior();
            alertService.Initialize(alertBehavior, acceptCancelBehavior);

            return new Entity("UI")
                .AddComponent(new UILogicUnit())
                .AddComponent(new LabelsLegendUIComponent())
                .AddComponent(new PanelBehavior())
                .AddComponent(new ToolboxBehavior())
                .AddComponent(new ShortcutsBehavior())
                .AddComponent(new MenuBarBehavior())
                .AddComponent(new OpenUrlBehavior(alertService, logger, downloadService))
                .AddComponent(new UpdateBehavior(logger, container.Resolve<ICloseApplicationService>(), alertService, container.Resolve<VersioningService>(), downloadService))
                .AddComponent(new MemoryUsageBehavior(alertService, logger))
                .AddComponent(new PerspectiveCubeBehavior())
                .AddComponent(alertBehavior)
                .AddComponent(acceptCancelBehavior);
        }
    }
}
