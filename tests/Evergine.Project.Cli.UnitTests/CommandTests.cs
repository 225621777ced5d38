/*
 * Runs Program.Main in-process through LocalSource for the sources, versions, info, addons,
 * profiles and updates commands. It checks exit codes, printed JSON and the files the commands
 * write. Each test owns a LocalSource disposed at its end, and later commands in a test observe
 * the state earlier ones left. Because Run swaps the process console writers and the constructor
 * sets HOME, the assembly disables parallel test runs.
 */
using System.IO.Compression;
using Xunit;

namespace Evergine.Project.Cli.UnitTests;

/// <summary>
/// One run of each command group through the program, against a project and a local-folder
/// source laid out in a temp folder (no remote feed is reached).
/// </summary>
public class CommandTests
{
    [Fact]
    public void SourcesAddListRemove()
    {
        using var env = new LocalSource();
        // Exit code 0 marks success; the failure test expects 1.
        Assert.Equal(0, env.Run("sources", "add", "local", env.Source).ExitCode);

        var (code, output) = env.Run("sources", "list");
        Assert.Equal(0, code);
        // The feed is the source folder joined with the "nuget" value from nugetFeed.json.
        Assert.Contains($"\"Name\":\"local\",\"Uri\":\"{env.Source}\",\"NugetFeed\":\"{Path.Combine(env.Source, "nuget")}\"", output);

        env.Run("sources", "remove", "local");
        // Once the only source is removed, the list prints an empty JSON array.
        Assert.Equal("[]", env.Run("sources", "list").Output);
    }

    [Fact]
    public void VersionsCheck()
    {
        using var env = new LocalSource();
        // Prints false until InstallVersion has unpacked the editor package and written its
        // .installed marker.
        Assert.Equal("false", env.Run("versions", "check", "--nuget-version", LocalSource.Version).Output);
        env.InstallVersion();
        Assert.Equal("true", env.Run("versions", "check", "--nuget-version", LocalSource.Version).Output);
    }

    [Fact]
    public void InfoShowsHighestEngineVersionAndContent()
    {
        using var env = new LocalSource();
        // Reports the Version given for Evergine.Core in the weproj, even though the main csproj
        // still references OldVersion. The content path comes from ResourcesPath.
        Assert.Equal($"{{\"version\":\"{LocalSource.Version}\",\"contentPath\":\"Content\"}}", env.Run("info").Output);
    }

    [Fact]
    public void AddOnsAddListRemove()
    {
        using var env = new LocalSource();
        env.Run("sources", "add", "local", env.Source);

        // The search reads the wepkg in the addons folder, with the id and version taken from its
        // file name.
        Assert.Contains("\"Id\":\"MyCompany.Networking.1.0.0\"", env.Run("addons", "search").Output);
        Assert.Equal(0, env.Run("addons", "add", "MyCompany.Networking", "--nuget-version", "1.0.0").ExitCode);
        Assert.Contains("{\"Id\":\"MyCompany.Networking\",\"Version\":\"1.0.0\"", env.Run("addons", "list").Output);
        // Adding writes the runtime NuGet listed in the package's wespec into the main project
        // file.
        Assert.Contains("<PackageReference Include=\"MyCompany.Networking.Runtime\" Version=\"1.0.0\" />", File.ReadAllText(env.MainCsproj));

        env.Run("addons", "remove", "MyCompany.Networking");
        Assert.DoesNotContain("MyCompany.Networking", env.Run("addons", "list").Output);
    }

    [Fact]
    public void UnknownAddOnOrCoreAddOnOrMissingProjectFail()
    {
        using var env = new LocalSource();
        Assert.Equal(1, env.Run("addons", "add", "Unknown.AddOn", "--nuget-version", "1.0.0").ExitCode);
        Assert.Equal(1, env.Run("addons", "remove", "Evergine.Core").ExitCode);
        // A leading "-" stops Run from prepending the project, so this call targets a weproj that
        // does not exist.
        Assert.Equal(1, env.Run("-", Path.Combine(env.Home, "none.weproj"), "info").ExitCode);
    }

    [Fact]
    public void ProfilesAddFromTemplateAndRemove()
    {
        using var env = new LocalSource();
        env.InstallVersion();
        // With -s the output is a JSON array of names in template order.
        Assert.Equal("[\"Windows\",\"Linux\"]", env.Run("profiles", "search", "-s").Output);

        Assert.Equal(0, env.Run("profiles", "add", "Linux", "--name", "Linux").ExitCode);
        Assert.Equal("[\"Windows\",\"Linux\"]", env.Run("profiles", "list", "-s").Output);
        // The new profile project comes from Linux_Default.zip, with its $version$ placeholder
        // replaced by Version.
        Assert.Contains($"Version=\"{LocalSource.Version}\"", File.ReadAllText(Path.Combine(Path.GetDirectoryName(env.Project), "MyGame.Linux", "MyGame.Linux.csproj")));

        env.Run("profiles", "update", "Linux", "-ac", "R8G8B8A8_UNorm");
        Assert.Contains("\"Name\":\"Linux\",\"GroupName\":null,\"Platform\":\"Linux\",\"LauncherType\":\"Default\",\"GraphicsBackend\":\"Vulkan\",\"AdditionalEffectTechniqueCombinations\":null,\"CompileEffects\":false,\"AlphaCompressionFormat\":\"R8G8B8A8_UNorm\"", env.Run("profiles", "list").Output);

        env.Run("profiles", "remove", "Linux");
        Assert.Equal("[\"Windows\"]", env.Run("profiles", "list", "-s").Output);
        // Removal also deletes the profile's generated solution file.
        Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(env.Project), "MyGame.Linux.sln")));
    }

    [Fact]
    public void ProfilesAddOverwritesAnExistingBinaryFileWhole()
    {
        using var env = new LocalSource();
        env.InstallVersion();
        var template = Path.Combine(env.Home, ".evergine", "Evergine.Editor", LocalSource.Version, "Templates", "Linux_Default.zip");
        // Adds an icon.ico entry holding the three bytes "new" to the installed template.
        using (var zip = ZipFile.Open(template, ZipArchiveMode.Update))
        using (var entry = new StreamWriter(zip.CreateEntry("icon.ico").Open()))
        {
            entry.Write("new");
        }

        var icon = Path.Combine(Path.GetDirectoryName(env.Project), "icon.ico");
        // The existing file is longer than the template entry. If its bytes were overwritten in
        // place, the tail would remain, so reading exactly "new" shows the file was replaced
        // whole.
        File.WriteAllText(icon, "older and longer");
        Assert.Equal(0, env.Run("profiles", "add", "Linux", "--name", "Linux").ExitCode);
        Assert.Equal("new", File.ReadAllText(icon));
    }

    [Fact]
    public void UpdatesAlignThenResolve()
    {
        using var env = new LocalSource();
        var suggestions = Path.Combine(env.Home, "align.json");
        // align writes suggestions to the file, resolve applies them, and the main csproj is then
        // expected to move from OldVersion to Version.
        var align = env.Run("updates", "align", "-o", suggestions);
        Assert.True(align.ExitCode == 0, align.Output);
        var resolve = env.Run("updates", "resolve", "--input", suggestions);
        Assert.True(resolve.ExitCode == 0, resolve.Output);
        Assert.Contains($"<PackageReference Include=\"Evergine.Framework\" Version=\"{LocalSource.Version}\" />", File.ReadAllText(env.MainCsproj));
    }
}
