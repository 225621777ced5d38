/*
 * Writes package feeds into the nuget.config of a given directory by running the dotnet CLI there.
 * AddFeed first runs the template command; when that exits with 0, the new file's packageSources
 * are emptied. It then adds the named source, with each argument quoted for the command line.
 */
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace Evergine.Project;

public static class NuGetConfig
{
	private const string NugetFileCMD = "dotnet new nugetconfig";

	private const string AddSourceCMD = "dotnet nuget add source --configfile ./nuget.config";

	private const string DotnetPrefix = "dotnet ";

	public static bool AddFeed(string path, string name, string uri)
	{
		AddNugetFile(path);
		string cmd = AddSourceCMD + " -n " + Quote(name) + " " + Quote(uri);
		return Invoke(path, cmd);
	}

	private static bool AddNugetFile(string path)
	{
		if (Invoke(path, NugetFileCMD))
		{
			// Backslashes become forward slashes before the file is loaded.
			string nugetFile = Path.Combine(path, "nuget.config").Replace('\\', '/');
			XmlDocument nugetDoc = new XmlDocument();
			// With no resolver, loading fetches no external DTDs or entities.
			nugetDoc.XmlResolver = null;
			nugetDoc.Load(nugetFile);
			// Only runs after the template command succeeded. When it fails, any existing file is
			// left as it was.
			nugetDoc.SelectSingleNode("/configuration/packageSources").RemoveAll();
			nugetDoc.Save(nugetFile);
			return true;
		}
		return false;
	}

	private static string Quote(string value)
	{
		// Doubles any backslashes that precede a quote, then escapes the quote, so a"b becomes
		// "a\"b".
		string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
		// Trailing backslashes are doubled so they do not escape the closing quote: c:\dir\
		// becomes "c:\dir\\".
		escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
		return "\"" + escaped + "\"";
	}

	private static bool Invoke(string workingDir, string command)
	{
		Process process = new Process();
		// FileName is already dotnet, so the leading "dotnet " is stripped from the command to
		// leave only its arguments.
		string arguments = command.StartsWith(DotnetPrefix) ? command.Substring(DotnetPrefix.Length) : command;
		ProcessStartInfo startInfo = new ProcessStartInfo
		{
			WindowStyle = ProcessWindowStyle.Hidden,
			CreateNoWindow = true,
			UseShellExecute = false,
			FileName = "dotnet",
			WorkingDirectory = workingDir,
			Arguments = arguments
		};
		process.StartInfo = startInfo;
		process.Start();
		// Blocks until the process exits. An exit code of 0 is taken as success.
		process.WaitForExit();
		return process.ExitCode == 0;
	}
}
