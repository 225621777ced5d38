/*
 * Caches values by key and evicts entries that have not been read or written recently, using an
 * iteration counter instead of time. The GetOrAdd overloads and UpdateOrAdd create a value only
 * when a factory is given, and stamp the entry with the current iteration on every hit. The caller
 * must invoke CheckConsistency once per cycle: it evicts stale entries and then advances the
 * counter. Without those calls nothing ever expires.
 */
using System;
using System.Collections.Generic;
namespace Evergine.Common.Collections;

public class SimpleCache<TKey, KValue>
{
    private readonly Dictionary<TKey, CacheEntry<KValue>> entries;
    /// <summary>
    /// Kept as a field and cleared after each sweep, so CheckConsistency can reuse it.
    /// </summary>
    private readonly List<TKey> elementsToRemove;
    private static readonly long DefaultExpiration = 10;
    private long expiration;
    /// <summary>
    /// Advanced only by CheckConsistency; stored in each entry's LastIteration on access.
    /// </summary>
    private long currentIteration;

    /// <summary>
    /// Gets or sets the expiration.
    /// </summary>
    /// <value>
    /// The expiration.
    /// </value>
    public long Expiration
    {
        get => this.expiration;

        set => this.expiration = value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SimpleCache{TKey, KValue}"/> class.
    /// </summary>
    public SimpleCache()
    {
        this.expiration = DefaultExpiration;
        this.entries = new Dictionary<TKey, CacheEntry<KValue>>();
        this.elementsToRemove = new List<TKey>();
    }

    /// <summary>
    /// Gets or adds the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="createFunction">The create function.</param>
    public KValue GetOrAdd(TKey key, Func<TKey, KValue> createFunction = null)
    {
        if (!this.entries.TryGetValue(key, out var cacheEntry))
        {
            if (createFunction == null)
            {
                return default;
            }

            var value = createFunction(key);
            // A null factory result is returned as default and nothing is cached, so the factory
            // runs again on the next call.
            if (value == null)
            {
                return default;
            }

            cacheEntry = new CacheEntry<KValue> { Value = value };
            this.entries.Add(key, cacheEntry);
        }

        // CacheEntry is a class, so this stamp updates the entry stored in the dictionary without
        // writing it back.
        cacheEntry.LastIteration = this.currentIteration;

        return cacheEntry.Value;
    }

    /// <summary>
    /// Gets or adds the specified key.
    /// </summary>
    /// <typeparam name="TContext">The type of the context.</typeparam>
    /// <param name="key">The key.</param>
    /// <param name="context">The context.</param>
    /// <param name="createFunction">The create function.</param>
    public KValue GetOrAdd<TContext>(TKey key, TContext context, Func<TKey, TContext, KValue> createFunction = null)
    {
        if (!this.entries.TryGetValue(key, out var cacheEntry))
        {
            if (createFunction == null)
            {
                return default;
            }

            var value = createFunction(key, context);
            if (value == null)
            {
                return default;
            }

            cacheEntry = new CacheEntry<KValue> { Value = value };
            this.entries.Add(key, cacheEntry);
        }

        cacheEntry.LastIteration = this.currentIteration;

        return cacheEntry.Value;
    }

    /// <summary>
    /// Updates or adds the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="createFunction">The create function.</param>
    public KValue UpdateOrAdd(TKey key, Func<KValue> createFunction = null)
    {
        if (!this.entries.TryGetValue(key, out var cacheEntry))
        {
            if (createFunction == null)
            {
                return default;
            }

            var value = createFunction();
            if (value == null)
            {
                return default;
            }

            cacheEntry = new CacheEntry<KValue> { Value = value };
            this.entries.Add(key, cacheEntry);
        }
        else if (createFunction != null)
        {
            // If the factory returns null here, the old value stays cached and its stamp is not
            // refreshed.
            var value = createFunction();
            if (value == null)
            {
                return default;
            }

            cacheEntry.Value = value;
        }

        cacheEntry.LastIteration = this.currentIteration;

        return cacheEntry.Value;
    }

    /// <summary>
    /// Checks the cache consistency.
    /// </summary>
    public void CheckConsistency(Action<TKey> itemRemovedFunc = null)
    {
        // With expiration 10 and currentIteration 15, the threshold is 5: an entry last stamped at
        // 4 is evicted and one stamped at 5 is kept.
        long iterationException = this.currentIteration - this.expiration;
        foreach (KeyValuePair<TKey, CacheEntry<KValue>> entry in this.entries)
        {
            if (entry.Value.LastIteration < iterationException)
            {
                // Keys are collected first because a Dictionary cannot be modified while it is
                // being enumerated.
                this.elementsToRemove.Add(entry.Key);
            }
        }

        if (this.elementsToRemove.Count > 0)
        {
            for (int i = 0; i < this.elementsToRemove.Count; i++)
            {
                TKey elementKey = this.elementsToRemove[i];
                // The entry is read before removal so its value can still be disposed afterwards.
                this.entries.TryGetValue(elementKey, out var removedEntry);
                this.entries.Remove(elementKey);

                // When a callback is supplied, the callback is responsible for the removed item
                // and the value is not disposed here.
                if (itemRemovedFunc != null)
                {
                    itemRemovedFunc(elementKey);
                }
                else
                {
                    if (removedEntry.Value is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                }
            }

            this.elementsToRemove.Clear();
        }

        ++this.currentIteration;
    }

    private class CacheEntry<T>
    {
        public long LastIteration;
        public T Value;
    }
}
