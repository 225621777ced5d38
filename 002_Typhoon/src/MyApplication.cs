/*
 * Sets up the application in a fixed order. The constructor registers services, file importers and
 * exporters in the container. Initialize registers the asset source factories. NavigateToMainScene
 * then loads the main scene, hands its managers to IOService and opens any file given on the
 * command line. Each frame, UpdateFrame and DrawFrame run the scene between the presenter's
 * InitFrame and Present. Finish stores the window size, saves app data and releases the scene.
 * currentScene and fileToOpen are the state these methods share.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using E57;
using EPC;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Graphics;
using Evergine.Framework.Services;
using LAS;
using Microsoft.Extensions.Logging;
using PCD;
using PointCloud.Data.Formats;
using Typhoon.Features.IO;
using Typhoon.Features.UI;
using Typhoon.Features.Undo;
using Typhoon.Features.Versioning;

namespace Typhoon
{
    /// <summary>
    /// The viewer application: its services, the main scene and the frame loop its host drives.
    /// </summary>
    public class MyApplication : Application
    {
        /// <summary>
        /// Null until NavigateToMainScene runs, so the frame methods do nothing with a scene before
        /// that.
        /// </summary>
        private Scene? currentScene;
        /// <summary>
        /// Set by ProcessCommandLineArguments and used once by NavigateToMainScene, which then
        /// clears it.
        /// </summary>
        private string? fileToOpen;

        public MyApplication()
        {
            // A single console logger factory, registered both as itself and through a logger
            // named "Typhoon".
            var loggerFactory = LoggerFactory.Create(builder => builder.AddConsole());

            this.Container.Register<Settings>();
            this.Container.Register<GraphicsPresenter>();
            this.Container.Register<AssetsService>();
            // Splat meshes bind this service to read relative splat paths.
            this.Container.RegisterInstance(new Evergine.Common.IO.AssetsDirectory());
            this.Container.RegisterInstance<ILoggerFactory>(loggerFactory);
            this.Container.RegisterInstance<ILogger>(loggerFactory.CreateLogger("Typhoon"));

            // Registers importers for E57, EPC, LAS and PCD, and exporters for E57, EPC and PCD.
            this.Container.Register<IE57Importer, E57Importer>();
            this.Container.Register<IEPCImporter, EPCImporter>();
            this.Container.Register<ILASImporter, LASImporter>();
            this.Container.Register<IPCDImporter, PCDImporter>();
            this.Container.Register<IE57Exporter, E57Exporter>();
            this.Container.Register<IEPCExporter, EPCExporter>();
            this.Container.Register<IPCDExporter, PCDExporter>();

            this.Container.Register<AlertService>();
            this.Container.Register<UndoService>();
            this.Container.Register<VersioningService>();
            this.Container.Register<DownloadService>();
            this.Container.Register<IOService>();
        }

        /// <summary>
        /// A hash that names this machine and user, without the names themselves.
        /// </summary>
        public static string GetMachineHash()
        {
            // The four values are joined with '|', so any change in machine, user, OS version or
            // processor count gives a different hash.
            string identity = $"{Environment.MachineName}|{Environment.UserName}|{Environment.OSVersion}|{Environment.ProcessorCount}";
            using var sha = SHA256.Create();
            // "x2" writes each of the 32 SHA-256 bytes as two lowercase hex digits, giving a
            // 64-character string.
            return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(identity)).Select(b => b.ToString("x2")));
        }

        public string GetTitle() => $"Typhoon {this.Container.Resolve<VersioningService>().GetTyphoonVersion()}";

        /// <summary>
        /// The first argument, when there is one, is a file to open once the main scene is shown.
        /// </summary>
        public void ProcessCommandLineArguments(string[] args)
        {
            // For ["", "scan.e57"] this yields "scan.e57"; it yields null when args is null or
            // every argument is blank.
            this.fileToOpen = args?.FirstOrDefault(a => !string.IsNullOrWhiteSpace(a));
        }

        public override void Initialize()
        {
            base.Initialize();

            var assetsService = this.Container.Resolve<AssetsService>();

            // The scene and prefabs are built in code by the Compiled* factories; the effects and
            // the engine's default resources are placeholders embedded in this assembly.
            foreach (var type in typeof(MyApplication).Assembly.GetTypes()
                .Where(t => typeof(IAssetSourceFactory).IsAssignableFrom(t) && t.GetConstructor(new[] { typeof(AssetsService) }) != null))
            {
                // The type filter makes sure the (AssetsService) constructor exists, and Activator
                // calls it with the service.
                assetsService.RegisterAssetSourceFactory((IAssetSourceFactory)Activator.CreateInstance(type, assetsService));
            }

            foreach (var effect in Effects.PlaceholderEffectSource.FromResources(typeof(MyApplication).Assembly))
            {
                assetsService.RegisterAssetSourceFactory(effect);
            }

            foreach (var resource in Effects.PlaceholderDefaultSource.All())
            {
                assetsService.RegisterAssetSourceFactory(resource);
            }

            // IOService gets the assets service and graphics context here; the scene managers are
            // only given to it in NavigateToMainScene.
            var ioService = this.Container.Resolve<IOService>();
            ioService.Initialize(assetsService);
            ioService.GraphicsContext = this.Container.Resolve<GraphicsContext>();
        }

        public void NavigateToMainScene()
        {
            var assetsService = this.Container.Resolve<AssetsService>();
            // This load depends on the factories registered in Initialize, so Initialize must run
            // first.
            var scene = assetsService.Load<MyScene>(EvergineContent.Scenes.MyScene_wescene);

            var ioService = this.Container.Resolve<IOService>();
            // The managers are handed over before the scene's Initialize and Start.
            ioService.EntityManager = scene.Managers.EntityManager;
            ioService.SceneEntitiesManager = scene.Managers.FindManager<SceneEntitiesManager>();
            ioService.SegmentationSceneManager = scene.Managers.FindManager<Features.Segmentation.SegmentationSceneManager>();
            ioService.PointDataManager = scene.Managers.FindManager<Features.ProgressiveRendering.PointDataManager>();

            // The previous scene, if any, is disposed before the new one takes its place.
            this.currentScene?.Dispose();
            this.currentScene = scene;
            scene.Initialize();
            scene.Start();

            if (this.fileToOpen != null)
            {
                // The file is opened through the menu bar when it exists; otherwise
                // IOService.OpenAsync is started and not awaited.
                var menuBar = scene.Managers.EntityManager.FindFirstComponentOfType<MenuBarBehavior>();
                if (menuBar != null)
                {
                    menuBar.Open(this.fileToOpen);
                }
                else
                {
                    _ = ioService.OpenAsync(this.fileToOpen);
                }

                // Cleared so that a later navigation does not open the same file again.
                this.fileToOpen = null;
            }
        }

        public override void UpdateFrame(TimeSpan gameTime)
        {
            // InitFrame comes before the updates, and Present comes after the scene is drawn in
            // DrawFrame.
            this.Container.Resolve<GraphicsPresenter>().InitFrame();
            base.UpdateFrame(gameTime);
            this.currentScene?.Update(gameTime);
        }

        public override void DrawFrame(TimeSpan gameTime)
        {
            base.DrawFrame(gameTime);
            this.currentScene?.Draw(gameTime);
            this.Container.Resolve<GraphicsPresenter>().Present();
        }

        /// <summary>
        /// Keeps the window size and recent files for the next run, then releases the scene and
        /// the services.
        /// </summary>
        public override void Finish()
        {
            var appData = this.Container.Resolve<AppDataService>();
            if (appData != null)
            {
                // The size is stored only when the "DefaultDisplay" display is found; otherwise
                // the values already held are saved unchanged.
                if (this.Container.Resolve<GraphicsPresenter>().TryGetDisplay("DefaultDisplay", out var display))
                {
                    appData.ScreenWidth = display.Width;
                    appData.ScreenHeight = display.Height;
                }

                appData.Save();
            }

            // The scene is disposed before base.Finish releases the rest.
            this.currentScene?.Dispose();
            this.currentScene = null;
            base.Finish();
        }
    }
}
