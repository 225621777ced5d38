/*
 * Implements the profile "update" subcommand, which edits the settings of one named profile in the
 * project model and saves the model. Every option is optional, and only the supplied ones
 * overwrite a value; the rest keep what they had. Compression values are parsed into PixelFormat
 * by enum name. The model is saved whether or not a profile matched, so an unknown profile name
 * changes nothing but still rewrites the model.
 */
namespace Evergine.Project.Cli.Profiles;

using System;
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;
using Evergine.Common.Graphics;
using Evergine.Project;
using Evergine.Project.Models;

internal class UpdateCommand : Command
{
    public UpdateCommand()
        :base("update", "Update a profile from the project")
    {
        this.AddOptions();
        // The six type parameters follow HandleAsync's parameters in order, and each one is bound
        // to an option or argument by name.
        this.Handler = CommandHandler.Create<string, string, string, string, string, bool?>(this.HandleAsync);
    }

    private void AddOptions()
    {
        var profileArgument = new Argument<string>("profileName")
        {
            Description = "profile to be updated",
        };

        this.AddArgument(profileArgument);

        var directivesOption = new Option<string>(new[] { "--directives", "-d" }, default)
        {
            Description = "profile directives",
            IsRequired = false,
        };

        this.AddOption(directivesOption);

        var alphaCompressionOption = new Option<string>(new[] { "--alphacompression", "-ac" }, default)
        {
            Description = "profile alpha compression",
            IsRequired = false,
        };

        this.AddOption(alphaCompressionOption);

        var nonAlphaCompressionOption = new Option<string>(new[] { "--nonalphacompression", "-nac" }, default)
        {
            Description = "profile non alpha compression",
            IsRequired = false,
        };

        this.AddOption(nonAlphaCompressionOption);

        // The type is a nullable bool with default null, so the handler can tell an omitted flag
        // apart from an explicit false.
        var compileEffectsOption = new Option<bool?>(new[] { "--compileEffects", "-c" }, default)
        {
            Description = "profile compile effects",
            IsRequired = false,
        };

        this.AddOption(compileEffectsOption);
    }

    internal Task HandleAsync(string project, string profileName, string directives, string alphaCompression, string nonAlphaCompression, bool? compileEffects)
    {
        var projectModel = AssetsHelper.GetProjectModel(project);

        // The name comparison is exact and case-sensitive, and if several profiles share a name
        // only the first is edited.
        var profile = projectModel.Profiles.FirstOrDefault(p => p.Name == profileName);
        if (profile != null)
        {
            // An empty string is treated like an absent option, so this option cannot clear the
            // existing directives.
            if (!string.IsNullOrEmpty(directives))
            {
                profile.AdditionalEffectTechniqueCombinations = directives;
            }

            if (!string.IsNullOrEmpty(alphaCompression))
            {
                // Enum.Parse is case-sensitive and throws on an unknown name. That exception
                // escapes before the save below, so earlier in-memory edits are not written.
                profile.AlphaCompressionFormat = (PixelFormat)Enum.Parse(typeof(PixelFormat), alphaCompression);
            }

            if (!string.IsNullOrEmpty(nonAlphaCompression))
            {
                profile.NonAlphaCompressionFormat = (PixelFormat)Enum.Parse(typeof(PixelFormat), nonAlphaCompression);
            }

            if (compileEffects.HasValue)
            {
                profile.CompileEffects = compileEffects.Value;
            }
        }

        // The save sits outside the profile check and runs even when no profile matched.
        AssetsHelper.SaveProjectModel(projectModel, project);
        return Task.CompletedTask;
    }
}
