/*
 * Keeps the list of package source URIs and builds initialized source objects from it, caching one
 * shared task until the list changes. Derived classes supply the default URIs, the saved URIs and
 * the persistence. On the first load, any missing defaults are merged into the saved list.
 * AddSource and RemoveSource persist the new list, drop the cached task and raise SourcesChanged
 * so listeners can reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evergine.Project.Models;

namespace Evergine.Project;

public abstract class EvergineSourcesService
{
	/// <summary>
	/// A null value means the next GetSourcesAsync call starts a fresh load.
	/// </summary>
	private Task<IEnumerable<EvergineSource>> getSourcesTask;

	public event EventHandler SourcesChanged;

	public abstract List<string> GetDefaultSources();

	public abstract List<string> GetSourcesUri();

	public abstract void SaveSourcesUri(List<string> sources);

	public virtual Task<IEnumerable<EvergineSource>> GetSourcesAsync()
	{
		if (getSourcesTask == null)
		{
			getSourcesTask = InnerGetSourcesAsync();
		}
		return getSourcesTask;
	}

	private async Task<IEnumerable<EvergineSource>> InnerGetSourcesAsync()
	{
		try
		{
			List<string> settingsSources = GetDefaultSources();
			List<string> currentSourcesUri = GetSourcesUri();
			// This is evaluated lazily, so its Any and AddRange calls both read currentSourcesUri
			// as it is at that moment.
			IEnumerable<string> missingSources = settingsSources.Where((string x) => !currentSourcesUri.Contains(x));
			if (missingSources.Any())
			{
				currentSourcesUri.AddRange(missingSources);
				SaveSourcesUri(currentSourcesUri);
			}
			// Entries for which TryCreateFromUri returns null are dropped. The third argument
			// marks whether the URI came from the defaults.
			EvergineSource[] currentSources = (from x in currentSourcesUri.Select((string x) => EvergineSource.TryCreateFromUri(x, GetExplicitSourceNameByUri(x), settingsSources.Contains(x)))
				where x != null
				select x).ToArray();
			// Every source initializes concurrently, and the method resumes only when all of them
			// have finished.
			await Task.WhenAll(currentSources.Select((EvergineSource x) => x.InitializeAsync())).ConfigureAwait(continueOnCapturedContext: false);
			return currentSources;
		}
		catch (Exception) when (CleanCurrentTask())
		{
			return null;
		}
	}

	protected virtual string GetExplicitSourceNameByUri(string uri)
	{
		return null;
	}

	public async Task<EvergineSource> AddSource(string uri)
	{
		// The source is initialized before anything is saved, so if InitializeAsync throws, the
		// stored list stays unchanged.
		EvergineSource source = EvergineSource.CreateFromUri(uri);
		await source.InitializeAsync();
		List<string> sources = GetSourcesUri();
		sources.Add(uri);
		SaveSourcesUri(sources);
		CleanCurrentTask();
		this.SourcesChanged?.Invoke(this, EventArgs.Empty);
		return source;
	}

	public void RemoveSource(EvergineSource source)
	{
		List<string> sources = GetSourcesUri();
		// Removes every stored entry equal to the URI, including duplicates.
		sources.RemoveAll((string x) => x == source.Uri);
		SaveSourcesUri(sources);
		CleanCurrentTask();
		this.SourcesChanged?.Invoke(this, EventArgs.Empty);
	}

	private bool CleanCurrentTask()
	{
		getSourcesTask = null;
		return false;
	}
}
