/*
 * Handles profile commands for a project file given on the command line. ProgramArguments reads
 * the path and the switches. ExecuteAsync runs at most one action, checked in this order: list,
 * available, add, remove. Lists are printed as JSON lines with enums written as names. Every
 * exception passes through LogCliException, which reports it and returns true, so the exception is
 * caught and ExecuteAsync completes normally.
 */
namespace Evergine.Editor.Launcher.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Evergine.Project;
    using Evergine.Project.Models;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    internal class LegacyCliService
    {
        private readonly TemplatesService templatesService;
        private readonly ConverterService converterService;
        private readonly ProjectsService projectsService;
        private readonly ILogger<LegacyCliService> logger;

        public LegacyCliService(
            TemplatesService templatesService,
            ConverterService converterService,
            ProjectsService projectsService,
            ILogger<LegacyCliService> logger)
        {
            this.templatesService = templatesService;
            this.converterService = converterService;
            this.projectsService = projectsService;
            this.logger = logger;
        }

        public async Task ExecuteAsync(ProgramArguments programArguments)
        {
            try
            {
                // Taken from the first argument when the arguments were parsed.
                var fullPath = programArguments.Project;

                if (programArguments.ListProfiles)
                {
                    await this.projectsService.GetProjectVersionInstalled(fullPath);

                    var profiles = this.converterService.ListProjectProfiles(fullPath);
                    foreach (var profile in profiles)
                    {
                        // StringEnumConverter writes enum values as their names, not as numbers.
                        Console.WriteLine(JsonConvert.SerializeObject(profile, new StringEnumConverter()));
                    }
                }
                else if (programArguments.AvailableProfiles)
                {
                    var (projectVersion, _) = await this.projectsService.GetProjectVersionInstalled(fullPath);
                    // Only templates that are enabled and present in the project version's
                    // templates folder are printed.
                    var profiles = this.templatesService.GetTemplates(projectVersion.GetTemplatesFolder()).Where(template => template.IsEnabled && this.converterService.ExistsTemplate(template, projectVersion.GetTemplatesFolder()));
                    foreach (var profile in profiles)
                    {
                        Console.WriteLine(JsonConvert.SerializeObject(profile, new StringEnumConverter()));
                    }
                }
                else if (programArguments.AddProfile != null)
                {
                    var (projectVersion, isPreview) = await this.projectsService.GetProjectVersionInstalled(fullPath);
                    // Takes the first template whose Name equals the -add value and that exists in
                    // the templates folder.
                    var profile = this.templatesService.GetTemplates(projectVersion.GetTemplatesFolder()).FirstOrDefault(template => template.Name == programArguments.AddProfile && this.converterService.ExistsTemplate(template, projectVersion.GetTemplatesFolder()));

                    // The project path is split into its folder and its file name without
                    // extension, which ConverterService receives as separate arguments.
                    this.converterService.AddProfilesFromTemplate(Path.GetDirectoryName(fullPath), Path.GetFileNameWithoutExtension(fullPath), projectVersion.Version, profile, programArguments.ProfileName, projectVersion.GetTemplatesFolder());
                }
                else if (programArguments.RemoveProfile)
                {
                    // Removes the profile named by the -name switch.
                    this.converterService.RemoveProfile(Path.GetDirectoryName(fullPath), Path.GetFileNameWithoutExtension(fullPath), programArguments.ProfileName);
                }
            }
            catch (Exception ex) when (this.LogCliException(ex, programArguments))
            {
            }
        }

        /// <summary>
        /// Runs as an exception filter, before the stack unwinds. It writes a short message to
        /// standard error, logs the full exception together with the arguments, and returns true so
        /// the empty catch block takes the exception.
        /// </summary>
        private bool LogCliException(Exception e, ProgramArguments programArguments)
        {
            Console.Error.WriteLine("Error accessing project weproj file. Please check that the file is correct. You can find more information in the Evergine Launcher log file.");
            this.logger.LogError(e, $"Exception accessing project weproj file. Arguments '{string.Join(", ", programArguments?.Arguments)}'");

            return true;
        }

        /// <summary>
        /// Holds the parsed command line; the first argument must be the project file path.
        /// </summary>
        public class ProgramArguments
        {
            /// <param name="args">Arguments to parse.</param>
            public ProgramArguments(string[] args)
            {
                this.Arguments = args;
                // Maps each single-dash switch to a configuration key named after the property it
                // fills, so "-add" sets AddProfile.
                var switchMappings = new Dictionary<string, string>
                {
                    ["-available"] = nameof(AvailableProfiles),
                    ["-list"] = nameof(ListProfiles),
                    ["-add"] = nameof(AddProfile),
                    ["-remove"] = nameof(RemoveProfile),
                    ["-name"] = nameof(ProfileName),
                };

                // Read by position, so at least one argument is required and the project path must
                // come first.
                this.Project = args[0];

                var configuration = new ConfigurationBuilder()
                    .AddCommandLine(args, switchMappings)
                    .Build();

                // Boolean switches become false when absent; GetValue converts the switch text to
                // bool.
                this.AvailableProfiles = configuration.GetValue(nameof(this.AvailableProfiles), false);
                this.ListProfiles = configuration.GetValue(nameof(this.ListProfiles), false);
                // String switches become null when absent.
                this.AddProfile = configuration.GetValue<string>(nameof(this.AddProfile));
                this.RemoveProfile = configuration.GetValue(nameof(this.RemoveProfile), false);
                this.ProfileName = configuration.GetValue<string>(nameof(this.ProfileName));
            }

            public string[] Arguments { get; }

            public string Project { get; }

            public bool AvailableProfiles { get; }

            public bool ListProfiles { get; }

            public string AddProfile { get; }

            public bool RemoveProfile { get; }

            public string ProfileName { get; }
        }
    }
}
