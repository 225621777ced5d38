/*
 * Tracks Evergine editor versions: the ones offered by the configured sources, plus folders
 * installed under the user's .evergine/Evergine.Editor directory. The available-version list is
 * built once per Lazy instance and thrown away when sources change or FireInstalledVersionsChanged
 * runs. FindVersionSource queries every source in parallel and takes the first one that reports a
 * matching version. UpdateFeeds uses that source to write feed entries into a project's
 * nuget.config through NuGetConfig.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evergine.Project.Models;
using NuGet.Versioning;

namespace Evergine.Project;

public class EvergineVersionService
{
	private readonly EvergineSourcesService evergineSourcesService;

	/// <summary>
	/// Swapping in a new Lazy is how the cache is reset. Until Value is read again, nothing is
	/// computed.
	/// </summary>
	private Lazy<Task<IEnumerable<EvergineVersion>>> availableVersionsTask;

	private string baseVersionInstallPath;

	public event EventHandler InstalledVersionsChanged;

	public EvergineVersionService()
		: this(new DefaultEvergineSourcesService())
	{
	}

	public EvergineVersionService(EvergineSourcesService evergineSourcesService)
	{
		this.evergineSourcesService = evergineSourcesService;
		this.evergineSourcesService.SourcesChanged += EvergineSourcesService_SourcesChanged;
		ClearAvailableVersionsCache();
		// The Hidden attribute is set only when the .evergine folder is first created.
		baseVersionInstallPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".evergine");
		if (!Directory.Exists(baseVersionInstallPath))
		{
			Directory.CreateDirectory(baseVersionInstallPath).Attributes = FileAttributes.Directory | FileAttributes.Hidden;
		}
		baseVersionInstallPath = Path.Combine(baseVersionInstallPath, "Evergine.Editor");
		Directory.CreateDirectory(baseVersionInstallPath);
	}

	public void ClearAvailableVersionsCache()
	{
		// The default Lazy mode runs the factory once, so concurrent callers share one Task.Run
		// over the thread pool.
		availableVersionsTask = new Lazy<Task<IEnumerable<EvergineVersion>>>(() => Task.Run(() => InnerGetAvailableVersions()));
	}

	private void EvergineSourcesService_SourcesChanged(object sender, EventArgs e)
	{
		ClearAvailableVersionsCache();
	}

	/// <summary>
	/// Starts the process without waiting for it, and swallows any launch failure.
	/// </summary>
	public void ClearNugetHttpCache()
	{
		try
		{
			ProcessStartInfo processStartInfo = new ProcessStartInfo
			{
				FileName = "dotnet",
				UseShellExecute = true,
				Arguments = "nuget locals http-cache --clear",
				CreateNoWindow = true,
				WindowStyle = ProcessWindowStyle.Hidden
			};
			Process.Start(processStartInfo);
		}
		catch (Exception)
		{
		}
	}

	public async Task<EvergineSource> FindVersionSource(string projectVersion)
	{
		IEnumerable<EvergineSource> sources = await evergineSourcesService.GetSourcesAsync().ConfigureAwait(continueOnCapturedContext: false);
		// Matching is by suffix, so projectVersion "3.4.1" matches a feed entry such as "3.4.1".
		// Each task yields its source, or null when nothing matches.
		List<Task<EvergineSource>> resultTasks = sources.Select(async (EvergineSource source) => (from x in (await source.GetAvailableVersionsAsync().ConfigureAwait(continueOnCapturedContext: false))
			where x.EndsWith(projectVersion)
			select x).Any() ? source : null).ToList();
		// Sources are checked in completion order, not list order. A faulted task rethrows at the
		// await below.
		while (resultTasks.Count > 0)
		{
			Task<EvergineSource> finishedTask = await Task.WhenAny(resultTasks).ConfigureAwait(continueOnCapturedContext: false);
			resultTasks.Remove(finishedTask);
			EvergineSource result = await finishedTask;
			if (result != null)
			{
				return result;
			}
		}
		return null;
	}

	public void FireInstalledVersionsChanged()
	{
		ClearNugetHttpCache();
		ClearAvailableVersionsCache();
		this.InstalledVersionsChanged?.Invoke(this, EventArgs.Empty);
	}

	public bool CheckVersionInstalled(string version)
	{
		string rootInstallPath = GetVersionInstallPath(version);
		string versionInstalledFile = GetVersionInstalledFile(version);
		// A version counts as installed only when its folder and its .installed marker file both
		// exist.
		return Directory.Exists(rootInstallPath) && File.Exists(versionInstalledFile);
	}

	public string GetVersionInstallPath(string version)
	{
		return Path.Combine(baseVersionInstallPath, version);
	}

	public string GetVersionInstalledFile(string version)
	{
		return Path.Combine(GetVersionInstallPath(version), ".installed");
	}

	public Task<IEnumerable<EvergineVersion>> GetAvailableVersions()
	{
		return availableVersionsTask.Value;
	}

	public async Task UpdateFeeds(string version, string path)
	{
		EvergineSource source = await FindVersionSource(version);
		string sourceName = ((source?.Name != null) ? source.Name : "Evergine feed");
		string sourceUri = source?.NugetFeed;
		// When no source or feed URI is found, nothing is written, not even the nuget.org entry.
		if (!string.IsNullOrEmpty(sourceUri))
		{
			NuGetConfig.AddFeed(path, "nuget.org", "https://api.nuget.org/v3/index.json");
			NuGetConfig.AddFeed(path, sourceName, sourceUri);
		}
	}

	private async Task<IEnumerable<EvergineVersion>> InnerGetAvailableVersions()
	{
		// Flattens the per-source version lists into one list, tagging each version with its
		// source.
		List<EvergineVersion> availableWaveVersions = (await Task.WhenAll((await evergineSourcesService.GetSourcesAsync().ConfigureAwait(continueOnCapturedContext: false)).Select(async (EvergineSource source) => (await source.GetAvailableVersionsAsync().ConfigureAwait(continueOnCapturedContext: false)).Select((string x) => new EvergineVersion(x, source, this)))).ConfigureAwait(continueOnCapturedContext: false)).SelectMany((IEnumerable<EvergineVersion> x) => x).ToList();
		// Local folders whose names match no feed version are added as local-only versions.
		// Sorting parses each name with NuGetVersion.Parse, so "3.10.0" comes before "3.4.0"; a
		// folder name that is not a version makes the task fault.
		return availableWaveVersions.Concat(from x in Directory.GetDirectories(baseVersionInstallPath).Select((string x) => Path.GetFileName(x))
			where availableWaveVersions.All((EvergineVersion y) => y.Version != x)
			select new EvergineVersion(x, this)).OrderByDescending((EvergineVersion x) => NuGetVersion.Parse(x.Version));
	}

	public bool IsAnyVersionInstalled()
	{
		// Builds a version object for each local folder and stops at the first one whose Installed
		// is true.
		return (from x in Directory.GetDirectories(baseVersionInstallPath).Select((string x) => Path.GetFileName(x))
			select new EvergineVersion(x, this)).Any((EvergineVersion x) => x.Installed);
	}
}
