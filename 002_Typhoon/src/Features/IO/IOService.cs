/*
 * Loads and saves the items the scene shows: point clouds through per-format importers and
 * exporters, IFC building models, Gaussian splats, segmentations and whole project files.
 * OpenAsync picks a loader from the file extension. Point cloud and segmentation loads run on
 * long-running tasks held in loadingTask and timed by loadTimer, and point cloud entities are
 * added on the frame thread. The managers and graphics context come in through settable properties
 * and the AssetsService through Initialize, and the loaders and exporters use them. Failures are
 * logged and reported to the user through the alert service.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

using Evergine.Bindings.Imgui;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Managers;
using Evergine.Framework.Prefabs;
using Evergine.Framework.Graphics;
using Evergine.Framework.Physics3D;
using Evergine.Framework.Services;
using Evergine.Framework.Threading;
using Evergine.Framework.Runtimes;
using Evergine.GaussianSplatting;
using Evergine.Mathematics;
using Evergine.Runtimes.IFC;

using E57;

using EPC;

using LAS;

using Microsoft.Extensions.Logging;

using PCD;

using PointCloud.Data;
using PointCloud.Data.DataTypes;
using PointCloud.Data.Formats;

using Typhoon.Features.ProgressiveRendering;
using Typhoon.Features.Segmentation;
using Typhoon.PlugIns;
using Evergine.Components.Graphics3D;

namespace Typhoon.Features.IO;

public class IOService : Service, IIOService
{
    private readonly ILogger logger;
    private readonly IImporter e57Importer;
    private readonly IImporter epcImporter;
    private readonly IImporter lasImporter;
    private readonly IImporter pcdImporter;
    private readonly E57.IE57Exporter e57Exporter;
    private readonly EPC.IEPCExporter epcExporter;
    private readonly PCD.IPCDExporter pcdExporter;
    private readonly IAlertService alertService;

    private Task? loadingTask;
    private AssetsService? assetsService;
    private Prefab? pointCloudPrefab;
    /// <summary>
    /// Restarted at the start of each point cloud or segmentation load, and stopped only when that
    /// load's task runs to completion.
    /// </summary>
    private Stopwatch loadTimer = new Stopwatch();

    public IOService(
        ILoggerFactory loggerFactory,
        IE57Importer e57Importer,
        IEPCImporter epcImporter,
        ILASImporter lasImporter,
        IPCDImporter pcdImporter,
        IE57Exporter e57Exporter,
        IEPCExporter epcExporter,
        IPCDExporter pcdExporter,
        IAlertService alertService)
    {
        this.logger = loggerFactory.CreateLogger("IOService");
        this.e57Importer = e57Importer;
        this.epcImporter = epcImporter;
        this.lasImporter = lasImporter;
        this.pcdImporter = pcdImporter;
        this.e57Exporter = e57Exporter;
        this.epcExporter = epcExporter;
        this.pcdExporter = pcdExporter;
        this.alertService = alertService;
    }

    /// <summary>
    /// Example: 2500 elapsed milliseconds reads as 2.5 seconds. While a load runs, the value keeps
    /// growing.
    /// </summary>
    public float LoadTimeInSeconds => this.loadTimer.ElapsedMilliseconds / 1000F;


    /// <inheritdoc />
    public EntityManager EntityManager { private get; set; }

    /// <inheritdoc />
    public SceneEntitiesManager SceneEntitiesManager { private get; set; }

    /// <inheritdoc />
    public SegmentationSceneManager SegmentationSceneManager { private get; set; }

    /// <inheritdoc />
    public GraphicsContext GraphicsContext { private get; set; }

    /// <summary>
    /// Progress values reported by IFCRuntime during LoadBIMAsync, all reset to zero when it
    /// starts. IFCLoadInProgress stays true from that start until the model entity has been added.
    /// </summary>
    public int IFCOpenProgress { get; private set; }
    public int IFCContextProgress { get; private set; }
    public int IFCGeometryProgress { get; private set; }
    public bool IFCLoadInProgress { get; private set; }

    /// <inheritdoc />    
    public Entity Selected
    {
        // Yields null when no SceneEntitiesManager is set, and the setter does nothing in that
        // case.
        get => this.SceneEntitiesManager?.SelectedEntity!;
        set
        {
            if (this.SceneEntitiesManager is not null)
            {
                this.SceneEntitiesManager.SelectedEntity = value;
            }
        }
    }



    internal PointDataManager PointDataManager { private get; set; }

    /// <inheritdoc />
    public void Initialize(AssetsService assetService)
    {
        this.assetsService = assetService;
    }

    public void ExportSelectedPointCloud(string filePath, PointCloudExportFileType fileType)
    {
        // Assumes an entity is selected; the drawable may be null here and ExportPointCloud checks
        // its owner's tag before using it.
        var pointCloud = this.SceneEntitiesManager.SelectedEntity.FindComponent<PointCloudDrawable>();

        this.ExportPointCloud(pointCloud!, filePath, fileType);
    }

    public void SetupGaussianSplatExport()
    {
        var gSplatScene = this.Selected.FindComponent<GSplatMesh>().GSplatScene;

        // Records the export setup on a new graphics queue and blocks until the GPU is idle, so
        // the export resources are prepared when this returns. The buffer and queue are disposed
        // afterwards.
        var queue = this.GraphicsContext.Factory.CreateCommandQueue(CommandQueueType.Graphics);
        var commandBuffer = queue.CommandBuffer();

        commandBuffer.Begin();

        gSplatScene.SetupExportResources(commandBuffer);

        commandBuffer.End();
        commandBuffer.Commit();

        queue.Submit();
        queue.WaitIdle();

        commandBuffer.Dispose();
        queue.Dispose();
    }

    public void ExportSelectedGaussianSplatAsSplat(string filePath)
    {
        var scene = this.Selected.FindComponent<GSplatMesh>().GSplatScene;
        // File.Create replaces any existing file at filePath.
        var stream = File.Create(filePath);
        scene.ExportAsSplat(stream);
        stream.Close();

        this.alertService.Show("Gaussian Splat exported successfully.");
    }

    public void ExportSelectedGaussianSplatAsCompressedPLY(string filePath)
    {
        var scene = this.Selected.FindComponent<GSplatMesh>().GSplatScene;
        var stream = File.Create(filePath);
        scene.ExportAsCompressedPLY(stream);
        stream.Close();

        this.alertService.Show("Gaussian Splat exported successfully.");
    }

    public void ExportPointCloud(PointCloudDrawable pointCloud, string filePath, PointCloudExportFileType fileType)
    {
        // Allows to export only a point cloud: the one given, which is the selection for File >
        // Export and each saved cloud for a project save
        if (pointCloud?.Owner is null || pointCloud.Owner.Tag != FileType.PointCloud.ToString())
        {
            this.alertService.Show("Selected item is not a point cloud.");
            return;
        }

        // Takes the drawable's current point array from PointDataManager.
        CloudPoint[] cloudPoints = this.PointDataManager.GetCloudPoints(pointCloud);

        var header = pointCloud.PointCloudFileInfo.Header;

        unsafe
        {
            // The array is pinned so the exporters can read it through a raw pointer without the
            // GC moving it. An empty array throws IndexOutOfRangeException at &cloudPoints[0]
            // before any exporter is touched.
            fixed (CloudPoint* pPoints = &cloudPoints[0])
            {
                switch (fileType)
                {
                    case PointCloudExportFileType.E57:
                        // The boolean tells the exporter whether the cloud carries labels. Scan
                        // names and per-scan point counts come from the header read at import.
                        this.e57Exporter.Initialize(filePath, cloudPoints.Length, pointCloud.Labels.Length > 0, header.ScanNames, header.ScanPoints);
                        this.e57Exporter.WritePoints(pPoints, cloudPoints.Length);
                        this.e57Exporter.Close();
                        break;

                    case PointCloudExportFileType.PCD:
                        this.pcdExporter.Initialize(filePath, cloudPoints.Length, pointCloud.Labels.Length > 0, header.ScanNames, header.ScanPoints);
                        this.pcdExporter.WritePoints(pPoints, cloudPoints.Length);
                        this.pcdExporter.Close();
                        // PCD labels are written by a separate metadata call after the point file
                        // is closed.
                        Metadata.WriteLabels(pointCloud.Labels, filePath, pointCloud.PointCloudFileInfo.FileName);
                        break;

                    default:
                        // Any other export type throws here, after the format check above has
                        // passed.
                        throw new InvalidOperationException($"{fileType} not supported.");
                }
            }
        }
    }

    public void InitializePointCloudPrefab()
    {
        if (this.pointCloudPrefab is null)
        {
            // Loaded once and cached. This needs Initialize to have set the assets service.
            this.pointCloudPrefab = this.assetsService!.Load<Prefab>(EvergineContent.Prefabs.PointCloudEntity_weprefab);
        }
    }

    /// <inheritdoc />
    public List<Entity> GetLoadedItems() => this.SceneEntitiesManager.GetPointCloudEntities().Concat(this.SceneEntitiesManager.GetGaussianSplatsEntities()).Concat(this.SceneEntitiesManager.GetIFCModelsEntities()).Concat(this.SceneEntitiesManager.GetSegmentationEntities()).ToList();

    public async Task OpenAsync(string filePath)
    {
        // The checks run in this order, so an extension matched by more than one group goes to the
        // first of them.
        if (filePath.IsPointCloud())
        {
            await this.LoadPointCloudAsync(filePath);
        }
        else if (filePath.IsBIM())
        {
            await this.LoadBIMAsync(filePath);
        }
        else if (filePath.IsGaussianSplatting())
        {
            // Splat loading is synchronous and runs on the caller's thread.
            this.LoadGaussianSplat(filePath);
        }
        else if (filePath.IsSegmentation())
        {
            await this.LoadSegmentationAsync(filePath);
        }
        else if (filePath.IsProject())
        {
            using var stream = File.OpenRead(filePath);
            // The project path is recorded before the scene is read. The stream is disposed when
            // this branch ends.
            this.SceneEntitiesManager.CurrentProjectPath = filePath;
            this.SceneEntitiesManager.DeserializeScene(stream);
        }
        else
        {
            var extension = FileExtensions.GetExtensionWithoutPeriodToLower(filePath);
            this.alertService.Show($"File type {extension.ToUpperInvariant()} is not supported");
        }
    }

    private async Task LoadBIMAsync(string filePath)
    {
        this.IFCOpenProgress = 0;
        this.IFCContextProgress = 0;
        this.IFCGeometryProgress = 0;
        this.IFCLoadInProgress = true;

        IFCRuntime factory = IFCRuntime.Instance;
        // Each Progress<int> posts its callback to the synchronization context captured here, if
        // there is one, so the properties follow the runtime's reports.
        factory.OpenProgress = new Progress<int>((progress) => { this.IFCOpenProgress = progress; });
        factory.ContextProgress = new Progress<int>((progress) => { this.IFCContextProgress = progress; });
        factory.GeometryProgress = new Progress<int>((progress) => { this.IFCGeometryProgress = progress; });

        var model = await factory.Read(filePath);

        var modelEntity = model.InstantiateModelHierarchy(this.assetsService!);

        // Only direct children that have a MeshComponent get a static body and a non-convex mesh
        // collider, which gives them physics shapes that follow their meshes.
        foreach (var ent in modelEntity.ChildEntities)
        {
            if (ent.FindComponent<MeshComponent>() != null)
            {
                ent.AddComponent(new StaticBody3D())
                    .AddComponent(new MeshCollider3D() { IsConvex = false });
            }
        }

        var t = modelEntity.FindComponent<Transform3D>();
        // Example: "site.v2.ifc" becomes "site_v2".
        string entityName = Path.GetFileNameWithoutExtension(filePath).Replace('.', '_');

        // If there is a Scale in the Transform and it is different that One
        if (t != null && t.Scale != Vector3.One)
        {
            // A scaled model is wrapped in a container with a default transform. The container
            // carries the name, tag and file info, and the model keeps its own scale underneath.
            var container = new Entity(entityName)
                .AddComponent(new Transform3D());

            container.Tag = "IFCModel";

            container.AddComponent(new SceneItemFileInfo { FilePath = filePath, FileType = FileType.IFCModel });
            container.AddChild(modelEntity);

            this.EntityManager.Add(container);
        }
        else
        {
            modelEntity.Name = entityName;
            modelEntity.Tag = "IFCModel";

            modelEntity.AddComponent(new SceneItemFileInfo { FilePath = filePath, FileType = FileType.IFCModel });
            this.EntityManager.Add(modelEntity);
        }

        this.IFCLoadInProgress = false;
    }

    private async Task LoadPointCloudAsync(string filePath)
    {
        this.loadTimer.Restart();

        // The unwrapped task completes when LoadPointCloud ends, so the timer stop below marks the
        // end of the load.
        var loadTask = new Task<Task>(() => this.LoadPointCloud(filePath), TaskCreationOptions.LongRunning);
        // LongRunning gives LoadPointCloud its own thread until its first await. Unwrap yields the
        // inner load's task, so awaiting it waits for the whole load rather than just its start.
        loadTask.Start();
        this.loadingTask = loadTask.Unwrap();

        try
        {
            // LoadPointCloud logs and returns by itself on importer failures, so this catch sees
            // what escapes it. Examples are an unsupported extension from FigureImporterOut or an
            // error raised while streaming chunks.
            await this.loadingTask!;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "Exception loading point cloud");
            this.alertService.Show("Sorry, the point cloud could not be loaded.. See the logs for more detail");
            return;
        }

        if (this.loadingTask!.Status == TaskStatus.RanToCompletion)
        {
            this.loadTimer.Stop();
        }
    }

    private async Task LoadSegmentationAsync(string filePath)
    {
        this.loadTimer.Restart();

        // Unlike the point cloud path, an exception from Import is not caught here. Awaiting the
        // faulted task rethrows it to the caller of OpenAsync.
        this.loadingTask = new Task(() => this.SegmentationSceneManager!.Import(filePath), TaskCreationOptions.LongRunning);
        this.loadingTask.Start();

        await this.loadingTask!;

        if (this.loadingTask!.Status == TaskStatus.RanToCompletion)
        {
            this.loadTimer.Stop();
        }
    }

    private void LoadGaussianSplat(string filePath)
    {
        //Create the new entity for the 3dgs                
        //Gsplat prefab used as a model in the entity
        var entity = this.assetsService!.Load<Prefab>(EvergineContent.Prefabs.GaussianSplatPrefab_weprefab).Instantiate();

        entity.AddComponent(new SceneItemFileInfo { FilePath = filePath, FileType = FileType.GaussianSplat });
        // Example: "room.v2.ply" gives "room". Unlike the other loaders, everything from the first
        // period on is dropped.
        entity.Name = Path.GetFileNameWithoutExtension(filePath).Split('.')[0];

        // We have to enable temporally the GSplatPointRenderer before the scene entity so the GPU texture is initializated with valid data.
        var pointRender = entity.FindComponent<GSplatPointRenderer>();
        pointRender.IsEnabled = true;

        entity.FindComponent<GSplatMesh>().SplatPath = filePath;

        // We update the existing GSplatMesh of the entity with the new data (handle gfx resources)
        var splatMesh = entity.FindComponent<GSplatMesh>();
        splatMesh.UseSelectionTexture = true;
        splatMesh.SplatPath = filePath;
        this.EntityManager.Add(entity);

        // Temporal fix to set the yellow color.
        splatMesh.GSplatScene.PreviewSelectionColor = new LinearColor(1, 0.7F, 0, 1);

        // Disable again after the scene entity was initializated
        pointRender.IsEnabled = false;
    }

    /// <summary>
    /// Exceptions not handled here surface through the returned task to the caller.
    /// </summary>
    private async Task LoadPointCloud(string filePath)
    {
        this.logger.LogInformation("LoadPointCloudAsync() start");

        // Creates an importer depending on the file type
        IImporter importer = this.FigureImporterOut(filePath);

        try
        {
            // An initialization failure is only logged, with no alert, and the returned task still
            // completes normally.
            importer.Initialize(filePath);
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, $"Exception initializing {importer.GetType()}");
            return;
        }


        PointCloudFileInfo info;
        try
        {
            // SEHException comes from native code and gets a generic message. Other errors show
            // their own message to the user.
            info = await importer.ReadInfoAsync();
        }
        catch (SEHException ex)
        {
            this.logger.LogError(ex, $"Exception reading information through {importer.GetType()}");
            this.alertService.Show("Sorry, the point cloud could not be loaded.. See the logs for more detail");
            return;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, $"Exception reading information through {importer.GetType()}");
            this.alertService.Show("Sorry, the point cloud could not be loaded.: " + ex.Message);
            return;
        }

        var parsingConfiguration = new ParsingConfiguration(10000000);

        IAsyncEnumerable<Chunk> chunks;
        try
        {
            // The try covers only getting the chunk stream. Errors raised while iterating it
            // further down escape this method.
            chunks = importer.ReadChunks(parsingConfiguration);
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, $"Exception reading chunks through {importer.GetType()}");
            this.alertService.Show("Sorry, the point cloud could not be loaded.. See the logs for more detail");
            return;
        }

        // Whether to perform intensity and classification indexing or not
        bool needsIndexer = importer is not IEPCImporter;

        // Keep track of the instance and add it to the managers
        this.InitializePointCloudPrefab();
        // The entity is instantiated on the loading thread, but it is added to the EntityManager
        // only on the frame thread below.
        Entity pointCloudEntity = this.pointCloudPrefab!.Instantiate();

        pointCloudEntity.Name = Path.GetFileNameWithoutExtension(filePath).Replace('.', '_');
        pointCloudEntity.AddComponent(new SceneItemFileInfo { FilePath = filePath, FileType = FileType.PointCloud });
        var pointCloudDrawable = pointCloudEntity.FindComponent<PointCloudDrawable>();
        pointCloudDrawable.PointCloudFileInfo = info;

        // The entity is added before any point is streamed, so it appears while chunks are still
        // being added. The load runs on its own thread: the entity and its buffer range are made
        // on the frame thread, between two frames.
        EvergineForegroundTask.Run(() =>
        {
            this.EntityManager.Add(pointCloudEntity);

            // Allocates the resources for rendering
            this.PointDataManager.AllocateResources(pointCloudDrawable);
        }).Wait();

        // Adds the points to the rendered image
        await foreach (var chunk in chunks)
        {
            // Consume takes the chunk's points out of its buffer set, and AddPoints appends them
            // to the drawable's render buffers. EPC chunks skip the intensity and classification
            // indexing.
            var points = chunk.ValueBufferSet.Consume(chunk.Count);
            this.PointDataManager.AddPoints(ref points, pointCloudDrawable, needsIndexer);
        }

        // If the point cloud is in a pcd file, initialize and provide labels
        if (importer is IPCDImporter)
        {
            // A PCD with no stored labels ends the load here, before GC.Collect.
            string[]? labels = Metadata.ReadLabels(filePath);

            if (labels is null)
            {
                this.logger.LogInformation("LoadPointCloud() end");
                return;
            }

            // 2^16 = 65536. A file with 70000 labels shows the warning but still loads every
            // label.
            int maxLabels = (int)Math.Pow(2, 16);

            // Verify that the maximum amount of labels is not reached already
            if (labels.Length > maxLabels)
            {
                string warning = $"The amount of labels exceeds {maxLabels}, " +
                    $"you may find an undessired behavior while selecting or deleting points.";

                this.alertService.Show(warning, "Warning");
            }

            // Labels are assigned on the frame thread, and the wait keeps this load from finishing
            // before they are set.
            EvergineForegroundTask.Run(() => pointCloudDrawable.Labels = labels).Wait();
        }

        // Forces a collection once the chunk buffers of the load are no longer referenced.
        GC.Collect();

        this.logger.LogInformation("LoadPointCloud() end");
    }


    /// <summary>
    /// Wires importers and extensions. Switch to change maps here if needed.
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    private IImporter FigureImporterOut(string filePath)
    {
        // Example: "scan.LAZ" gives "LAZ", which is parsed ignoring case as LAZ and maps to the
        // LAS importer. A failed parse leaves importType at the enum's default value, which goes
        // through the same switch.
        _ = Enum.TryParse(Path.GetExtension(filePath).Replace(".", string.Empty), true, out PointCloudImportFileType importType);

        IImporter importer = importType switch
        {
            PointCloudImportFileType.E57 => this.e57Importer,
            PointCloudImportFileType.LAS or
            PointCloudImportFileType.LAZ => this.lasImporter,
            PointCloudImportFileType.PCD => this.pcdImporter,
            PointCloudImportFileType.EPC => this.epcImporter,
            _ => throw new InvalidOperationException($"{importType} not supported."),
        };

        return importer;
    }
}
