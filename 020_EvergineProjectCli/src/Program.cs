/*
 * Entry point that builds the dependency container, assembles the command tree and runs it.
 * Services are singletons shared by every command, while each command group registers its own
 * transient commands. The root command takes the project file path as its argument, and subcommand
 * handlers receive it by name. CustomExceptionHandler reports failures.
 */
using Evergine.Project.Cli.AddOns;
using Evergine.Project.Cli.Information;
using Evergine.Project.Cli.Profiles;
using Evergine.Project.Cli.Sources;
using Evergine.Project.Cli.Updates;
using Evergine.Project.Cli.Versions;
using Evergine.Project.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.CommandLine;
using System.CommandLine.Builder;
using System.CommandLine.Parsing;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Evergine.Project.Cli
{
    public class Program
    {
        public static int Main(string[] args)
        {
            ServiceCollection servicesCollection = new ServiceCollection();
            servicesCollection.AddLogging();
            servicesCollection.AddSingleton<ProjectsService>();
            servicesCollection.AddSingleton<ConverterService>();
            servicesCollection.AddSingleton<TemplatesService>();
            servicesCollection.AddSingleton<EvergineVersionService>();
            servicesCollection.AddSingleton<EvergineAddOnsService>();
            // Registered under the base type; the middleware below casts it back to the
            // configuration-based type so it can set the project file.
            servicesCollection.AddSingleton<EvergineSourcesService, ProjectConfigurationEvergineSourcesService>();
            servicesCollection.AddSingleton<CustomExceptionHandler>();

            // Each group must register its commands before BuildServiceProvider, or GetService
            // below returns null for that group.
            AddOnsCommand.RegisterDependencies(servicesCollection);
            InfoCommand.RegisterDependencies(servicesCollection);
            ProfileCommand.RegisterDependencies(servicesCollection);
            SourcesCommand.RegisterDependencies(servicesCollection);
            UpdatesCommands.RegisterDependencies(servicesCollection);
            VersionsCommand.RegisterDependencies(servicesCollection);

            var serviceProvider = servicesCollection.BuildServiceProvider();

            var command = new RootCommand("CLI tool for Evergine projects");
            // Only the root declares this argument; subcommand handlers receive it through their
            // project parameter.
            command.AddArgument(new Argument<string>("project", "Path to the Evergine project file (.weproj)"));
            command.AddCommand(serviceProvider.GetService<AddOnsCommand>());
            command.AddCommand(serviceProvider.GetService<InfoCommand>());
            command.AddCommand(serviceProvider.GetService<ProfileCommand>());
            command.AddCommand(serviceProvider.GetService<SourcesCommand>());
            command.AddCommand(serviceProvider.GetService<UpdatesCommands>());
            command.AddCommand(serviceProvider.GetService<VersionsCommand>());

            var exceptionHandler = serviceProvider.GetService<CustomExceptionHandler>();
            // The project file is set on the sources service before any handler runs, inside the
            // exception handler so a bad project path gets its message. The sources service is a
            // singleton, so handlers such as "sources list" see the project file set here.
            var builder = new CommandLineBuilder(command)
                .UseDefaults()
                .UseExceptionHandler(exceptionHandler.Handle)
                .AddMiddleware(context => UpdateProjectConfigurationLookupService(context.Parser, args, serviceProvider))
                .Build();

            // The returned exit code becomes the process exit code; CustomExceptionHandler sets it
            // to 1 when a handler throws.
            return builder.Invoke(args);
        }

        private static void UpdateProjectConfigurationLookupService(Parser parser, string[] args, ServiceProvider serviceProvider)
        {
            // Parses args again instead of using the context's result and takes the first argument
            // token as the project path; for example 'game.weproj sources add Local C:\feeds'
            // yields 'game.weproj', because it comes before the subcommand's own arguments.
            var result = parser.Parse(args);
            var project = result.Tokens.FirstOrDefault(token => token.Type == System.CommandLine.Parsing.TokenType.Argument);
            var configurationService = serviceProvider.GetService<EvergineSourcesService>() as ProjectConfigurationEvergineSourcesService;
            configurationService.UseProjectFile(project.Value);
        }

        /// <summary>
        /// Blocks until a debugger attaches, printing the process id once a second, and then breaks
        /// into it; returns at once when wait is false.
        /// </summary>
        private static void WaitForDebugger(bool wait)
        {
            if (!wait)
            {
                return;
            }

            while (!Debugger.IsAttached)
            {
                var process = Process.GetCurrentProcess();
                Console.WriteLine($"Waiting debugger for PID {process.Id}");
                Thread.Sleep(1000);
            }

            Debugger.Break();
        }
    }
}
