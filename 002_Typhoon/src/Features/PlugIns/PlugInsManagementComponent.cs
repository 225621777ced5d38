using Evergine.Common.Helpers;
using Evergine.Framework;
using Typhoon.PlugIns;
using Evergine.Bindings.Imgui;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
namespace Typhoon.Features.PlugIns;

/// <summary>
/// Loads and manages plug-ins.
/// </summary>
public class PlugInsManagementComponent : Component
{
    private readonly IFileDialogService fileDialogService;
    private readonly IIOService ioService;
    private readonly ILoggerFactory loggerFactory;
    private readonly IProcessService processService;
    private readonly IAlertService alertService;
    private readonly string plugInName;
    private readonly ILogger logger;

    private bool isEmpty;

    /// <summary>
    /// Initializes a new instance of the <see cref="PlugInsManagementComponent"/> class.
    /// </summary>
    /// <param name="fileDialogService">The file dialog service to be passed to plug-ins.</param>
    /// <param name="ioService">The IO service to be passed to plug-ins.</param>
    /// <param name="loggerFactory">The logger.</param>
    /// <param name="processService">The process service to be passed to plug-ins.</param>
    /// <param name="alertService">The alert service to be passed to plug-ins.</param>
    /// <param name="plugInName">Plug-in name for single plug-in loading or null to load all the plug-ins.</param>
    public PlugInsManagementComponent(
        IFileDialogService fileDialogService,
        IIOService ioService,
        ILoggerFactory loggerFactory,
        IProcessService processService,
        IAlertService alertService,
        string? plugInName = null)
    {
        this.fileDialogService = fileDialogService;
        this.ioService = ioService;
        this.loggerFactory = loggerFactory;
        this.processService = processService;
        this.alertService = alertService;
        this.plugInName = plugInName;
        this.logger = this.loggerFactory.CreateLogger("PlugIns");
        this.isEmpty = true;
    }

    /// <summary>
    /// Gets the currently activated plug-in.
    /// </summary>
    public IPlugIn? ActivatedPlugIn { get; set; }

    /// <summary>
    /// Draws menu items for all plug-ins.
    /// </summary>
    internal void DrawMenuItems()
    {
        if (this.isEmpty)
        {
            ImguiNative.igMenuItem_Bool("No plug-ins detected", null, false, false);
            return;
        }

        foreach (var ui in this.Owner.FindComponentsInChildren<PlugInUIBehavior>())
        {
            if (ImguiNative.igMenuItem_Bool(ui.MenuItemName + "...", null, false, true))
            {
                ui.IsEnabled = true;
            }
        }
    }

    /// <inheritdoc/>
    protected override bool OnAttached()
    {
        this.Initialize();
        return base.OnAttached();
    }

    /// <summary>
    /// Each subfolder is treated as one plug-in whose entry assembly must be named after the
    /// folder, e.g. PlugIns\Foo\Foo.dll.
    /// </summary>
    private void Initialize()
    {
        if (!Directory.Exists(EditorConstants.PlugInsFolder))
        {
            this.logger.LogInformation($"{EditorConstants.PlugInsFolder} does not exist");
            return;
        }

        // With a single name the folder is not checked for existence, so a missing plug-in fails
        // later in LoadAssembly.
        var folders = this.plugInName != null
            ? new[] { Path.Join(EditorConstants.PlugInsFolder, this.plugInName) }
            : Directory.GetDirectories(EditorConstants.PlugInsFolder);

        if (!folders.Any())
        {
            this.logger.LogInformation($@"No plug-ins detected under .\{EditorConstants.PlugInsFolder}\");
            return;
        }

        foreach (var pluginFolder in folders)
        {
            // The last path segment is the folder name; this assumes the paths use the platform
            // separator.
            var pluginName = pluginFolder.Split(Path.DirectorySeparatorChar).Last();

            var expectedDllPath = Path.Combine(pluginFolder, pluginName + ".dll");

            // Load failures here are logged and the plug-in is skipped, so the rest still load.
            Assembly assembly;
            try
            {
                assembly = this.LoadAssembly(expectedDllPath);
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, $"{pluginName} could not be loaded");
                continue;
            }

            var plugIn = this.InstantiatePlugIn(assembly);

            if (plugIn is null)
            {
                continue;
            }

            // A entity containing the plug-in's UI behavior as a component
            var entity = new Entity(plugIn.GetTypeName()).AddComponent(new PlugInUIBehavior(plugIn));

            // If the plug-in provided an entity, it will be added as a child of the abovementioned entity
            var plugInEntity = plugIn.CreateEntity();

            if (plugInEntity is not null)
            {
                this.logger.LogInformation($"{pluginName} created an entity");
                entity.AddChild(plugInEntity);
            }

            this.Owner.AddChild(entity);

            this.logger.LogInformation($"{pluginName} successfully initialized");
        }

        // Counts all children of the owner, not only those added here, to decide whether the menu
        // shows entries.
        if (this.Owner.NumChildren > 0)
        {
            this.isEmpty = false;
        }
    }

    /// <summary>
    /// Creates a new instance of a plug-in.
    /// </summary>
    /// <param name="assembly">The plug-in's assembly.</param>
    /// <returns>The plug-in's instance.</returns>
    private IPlugIn? InstantiatePlugIn(Assembly assembly)
    {
        var assemblyName = assembly.GetName().Name;
        this.logger.LogInformation($"Instantiating assembly {assemblyName}...");

        // SingleOrDefault throws if an assembly holds more than one type assignable to IPlugIn;
        // zero types yields null.
        var pluginType = assembly.GetTypes().SingleOrDefault(item => typeof(IPlugIn).IsAssignableFrom(item));

        if (pluginType is null)
        {
            var error = $"Assembly {assemblyName} does not contain a valid plug-in." +
                $" It may be built with an old {nameof(IPlugIn)} version";

            this.logger.LogWarning(error);
            return null;
        }

        // A private container per plug-in exposes only these host services to its constructor.
        var serviceCollection = new ServiceCollection();
        serviceCollection.AddSingleton(this.fileDialogService);
        serviceCollection.AddSingleton(this.ioService);
        var pluginLogger = this.loggerFactory.CreateLogger(assemblyName!);
        serviceCollection.AddSingleton(pluginLogger);
        // The process service is optional; a plug-in requiring it then fails in CreateInstance.
        if (this.processService is not null)
        {
            serviceCollection.AddSingleton(this.processService);
        }
        serviceCollection.AddSingleton(this.alertService);

        // The provider is disposed on return, so the plug-in must not keep resolving services from
        // it.
        using var servicesProvider = serviceCollection.BuildServiceProvider();

        IPlugIn instance;

        try
        {
            instance = (IPlugIn)ActivatorUtilities.CreateInstance(servicesProvider, pluginType);
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, $"Assembly {assemblyName} could not be instantiated");
            return null;
        }

        this.logger.LogInformation($"Assembly {assemblyName} instantiated successfully");

        return instance;
    }

    /// <summary>
    /// Loads an assembly, given its path.
    /// </summary>
    /// <param name="path">Assembly's path.</param>
    /// <returns>The loaded assembly.</returns>
    private Assembly LoadAssembly(string path)
    {
        this.logger.LogInformation($@"Loading assembly at ""{path}""...");

        var fullPath = Path.GetFullPath(path);

        // Each plug-in gets its own load context so its private dependencies do not clash with
        // other plug-ins.
        var loadContext = new PlugInLoadContext(fullPath, this.logger);
        var assemblyName = new AssemblyName(Path.GetFileNameWithoutExtension(fullPath));
        var assembly = loadContext.LoadFromAssemblyName(assemblyName);

        this.logger.LogInformation($"Assembly loaded successfully");

        return assembly;
    }
}
