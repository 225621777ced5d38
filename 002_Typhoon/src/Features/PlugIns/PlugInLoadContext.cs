using System.Reflection;
using System.Runtime.Loader;
using Microsoft.Extensions.Logging;

namespace Typhoon.Features.PlugIns;

/// <summary>
/// Defines a context in wich plug-ins will be loaded, in order to prevent assembly version or depency collisions.
/// Typhoon's dependencies have priority over plug-ins'. 
/// </summary>
internal class PlugInLoadContext : AssemblyLoadContext
{
    private readonly AssemblyDependencyResolver assemblyDependencyResolver;
    private readonly ILogger logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="PlugInLoadContext"/> class.
    /// </summary>
    /// <param name="logger">The plug-in logger.</param>
    /// <param name="plugInFullPath">The plug-in's assembly path.</param>
    public PlugInLoadContext(string plugInFullPath, ILogger logger)
    {
        this.assemblyDependencyResolver = new AssemblyDependencyResolver(plugInFullPath);
        this.logger = logger;
    }

    /// <inheritdoc/>
    protected override Assembly? Load(AssemblyName assemblyName)
    {
        this.logger.LogInformation($"Loading assembly {assemblyName.Name}...");

        // Try to load from default context (Typhoon's dependencies)
        Assembly? assembly = null;

        try
        {
            // Only FileNotFoundException is treated as "not a host dependency"; other load
            // failures propagate to the caller.
            assembly = AssemblyLoadContext.Default.LoadFromAssemblyName(assemblyName);
        }
        catch (FileNotFoundException) 
        {
            // Not loaded by default context, continue
        }

        if (assembly != null)
        {
            this.logger.LogInformation($"{assemblyName.Name} loaded successfully from Typhoon's dependencies");
            return assembly;
        }

        // Try to load from plug-in's context
        var assemblyPath = this.assemblyDependencyResolver.ResolveAssemblyToPath(assemblyName);

        // Null here means the plug-in's deps file does not list the assembly either, and returning
        // null lets the runtime fail the load.
        if (assemblyPath is not null)
        {
            this.logger.LogInformation($"{assemblyName.Name} loaded successfully");
            return this.LoadFromAssemblyPath(assemblyPath);
        }

        this.logger.LogError($"Assembly {assemblyName.Name} could not be found");

        return null;
    }
}
