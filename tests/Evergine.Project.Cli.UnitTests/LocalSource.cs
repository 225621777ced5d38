/*
 * Builds a throwaway environment for the CLI in a temp folder. It holds a source folder with feed
 * descriptors, an editor package zip of template zips, an add-on package, a project whose shared
 * csproj is one build behind, and a home folder that HOME points to. All archives are assembled in
 * memory by Zip. Run redirects the console around Program.Main, and Dispose deletes the whole
 * root.
 */
using System.IO.Compression;
using System.Text;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Evergine.Project.Cli.UnitTests;

/// <summary>
/// Lays out in a temp folder a local-folder source (feed files, editor package with templates,
/// add-on packages), a project made from its templates and a user profile folder.
/// </summary>
internal sealed class LocalSource : IDisposable
{
    // Builds 9 and 13: as text 9 would sort above 13.
    public const string Version = "2024.1.0.13";
    /// <summary>
    /// The main csproj starts at this version, so the updates commands have a reference to raise.
    /// </summary>
    public const string OldVersion = "2024.1.0.9";

    /// <summary>
    /// Template solution text with $-delimited placeholders. The constructor fills them by string
    /// replacement for the existing Windows profile, and the profile templates carry them unfilled.
    /// </summary>
    private const string Sln = "Project(\"{9A19103F-16F7-4668-BE54-9A1E7A4F7556}\") = \"$safeprojectname$\", \"$safeprojectname$/$safeprojectname$.csproj\", \"{$random$}\"\nEndProject\n"
        + "Project(\"{9A19103F-16F7-4668-BE54-9A1E7A4F7556}\") = \"$safeprojectname$.$safeprofilename$\", \"$safeprojectname$.$safeprofilename$/$safeprojectname$.$safeprofilename$.csproj\", \"{$random$}\"\nEndProject\n";

    /// <summary>
    /// Two template groups with one profile each; profile search lists Windows then Linux in this
    /// order.
    /// </summary>
    private const string Templates = """
        [ { "Name": "Windows", "IsEnabled": true, "Profiles": [ { "Name": "Windows", "Platform": "Windows", "LauncherType": "Default", "GraphicsBackend": "DirectX11", "AlphaCompressionFormat": "BC3_UNorm", "NonAlphaCompressionFormat": "BC1_UNorm" } ] },
          { "Name": "Linux", "IsEnabled": true, "Profiles": [ { "Name": "Linux", "Platform": "Linux", "LauncherType": "Default", "GraphicsBackend": "Vulkan", "AlphaCompressionFormat": "BC3_UNorm", "NonAlphaCompressionFormat": "BC1_UNorm" } ] } ]
        """;

    /// <summary>
    /// Creates a new, uniquely named folder with this prefix, so instances never share files.
    /// </summary>
    private readonly string root = Directory.CreateTempSubdirectory("cli-tests").FullName;

    public LocalSource()
    {
        // The user profile must exist, or the services take the working folder instead.
        Directory.CreateDirectory(this.Home);
        // HOME is process-wide, which is one reason test parallelization is turned off for the
        // assembly.
        Environment.SetEnvironmentVariable("HOME", this.Home);
        Directory.CreateDirectory(Path.Combine(this.Source, "addons"));
        File.WriteAllText(Path.Combine(this.Source, "nugetFeed.json"), """{ "NugetFeed": "nuget", "NugetName": "Local feed" }""");
        File.WriteAllText(Path.Combine(this.Source, "wepkgsFeed.json"), """{ "WepkgsFeed": [ "addons" ] }""");
        // Entry paths use XX-delimited tokens, while the file contents keep $-delimited ones,
        // including $version$ in the csproj.
        var profile = (string platform) => Zip(("XXsafeprojectnameXX.XXsafeprofilenameXX.sln", Utf8(Sln)), ("XXsafeprojectnameXX.XXsafeprofilenameXX/XXsafeprojectnameXX.XXsafeprofilenameXX.csproj", Utf8(Csproj("Evergine.Targets." + platform, "$version$"))));
        File.WriteAllBytes(Path.Combine(this.Source, $"Evergine.Editor.{Version}.zip"), Zip(
            ("Templates/templates.json", Utf8(Templates)),
            ("Templates/Base.zip", Zip(("XXsafeprojectnameXX/XXsafeprojectnameXX.csproj", Utf8(Csproj("Evergine.Framework", "$version$"))))),
            ("Templates/Content.zip", Zip(("delete_me", []))),
            ("Templates/Windows_Default.zip", profile("Windows")),
            ("Templates/Linux_Default.zip", profile("Linux"))));
        // The package file is named id.version. Its wespec YAML names the runtime NuGet that add
        // writes into the main csproj.
        File.WriteAllBytes(Path.Combine(this.Source, "addons", "MyCompany.Networking.1.0.0.wepkg"), Zip(
            ("MyCompany.Networking.wespec", Utf8("Authors: MyCompany\nDescription: Networking\nNugets:\n  - MyCompany.Networking.Runtime 1.0.0\n"))));

        // The project as the launcher leaves it, its shared project one engine build behind.
        var project = Path.GetDirectoryName(this.Project);
        Directory.CreateDirectory(Path.Combine(project, "MyGame"));
        Directory.CreateDirectory(Path.Combine(project, "MyGame.Windows"));
        // The weproj lists only the Windows profile and Evergine.Core at Version, with Content as
        // its resources path.
        File.WriteAllText(this.Project, "!Evergine.Common.ProjectModel,Evergine.Common\nPackages:\n  - Id: Evergine.Core\n    Version: " + Version
            + "\nProfiles:\n  - Name: Windows\n    Platform: Windows\n    LauncherType: Default\n    GraphicsBackend: DirectX11\n    AlphaCompressionFormat: BC3_UNorm\n    NonAlphaCompressionFormat: BC1_UNorm\nResourcesPath: Content\n");
        // Fills the same placeholders the templates use, with a new GUID for $random$.
        File.WriteAllText(Path.Combine(project, "MyGame.Windows.sln"), Sln.Replace("$safeprojectname$", "MyGame").Replace("$safeprofilename$", "Windows").Replace("$random$", Guid.NewGuid().ToString()));
        File.WriteAllText(this.MainCsproj, Csproj("Evergine.Framework", OldVersion));
        File.WriteAllText(Path.Combine(project, "MyGame.Windows", "MyGame.Windows.csproj"), Csproj("Evergine.Targets.Windows", Version));
    }

    public string Source => Path.Combine(this.root, "source");

    public string Home => Path.Combine(this.root, "home");

    public string Project => Path.Combine(this.root, "MyGame", "MyGame.weproj");

    public string MainCsproj => Path.Combine(this.root, "MyGame", "MyGame", "MyGame.csproj");

    /// <summary>
    /// Runs the program with the project as first argument; returns its exit code and output.
    /// </summary>
    public (int ExitCode, string Output) Run(params string[] args)
    {
        var output = new StringWriter();
        var (previous, previousError) = (Console.Out, Console.Error);
        Console.SetOut(output);
        Console.SetError(output);
        try
        {
            // A first argument of "-" is dropped and the rest passed as given; otherwise the
            // project path is prepended. Output is trimmed so exact-string assertions ignore
            // trailing newlines.
            return (Program.Main(args[0] == "-" ? args[1..] : [this.Project, .. args]), output.ToString().Trim());
        }
        finally
        {
            // Restoring in finally keeps the console from staying redirected when Main throws.
            Console.SetOut(previous);
            Console.SetError(previousError);
        }
    }

    /// <summary>
    /// Unpacks the editor package where the launcher installs it.
    /// </summary>
    public void InstallVersion()
    {
        var path = Path.Combine(this.Home, ".evergine", "Evergine.Editor", Version);
        // ExtractToDirectory fails if a target file already exists, so this runs at most once per
        // instance.
        ZipFile.ExtractToDirectory(Path.Combine(this.Source, $"Evergine.Editor.{Version}.zip"), path);
        // The empty .installed file marks the unpacked version as installed, turning versions
        // check from false to true.
        File.WriteAllText(Path.Combine(path, ".installed"), string.Empty);
    }

    public void Dispose() => Directory.Delete(this.root, true);

    private static string Csproj(string package, string version) =>
        $"<Project Sdk=\"Microsoft.NET.Sdk\">\n  <ItemGroup>\n    <PackageReference Include=\"{package}\" Version=\"{version}\" />\n  </ItemGroup>\n</Project>\n";

    private static byte[] Utf8(string text) => Encoding.UTF8.GetBytes(text);

    private static byte[] Zip(params (string Name, byte[] Data)[] entries)
    {
        var stream = new MemoryStream();
        // The archive must be disposed before ToArray so its central directory is written. ToArray
        // still works on the closed MemoryStream.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            foreach (var (name, data) in entries)
            {
                // Each entry stream is disposed before the next entry is created.
                using var entry = zip.CreateEntry(name).Open();
                entry.Write(data);
            }
        }

        return stream.ToArray();
    }
}
