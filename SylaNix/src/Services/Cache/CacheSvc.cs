/*
 * Wraps a named in-process MemoryCache behind a task-returning interface; each call runs
 * synchronously and returns a completed task. Entries are stored either with a 30-minute sliding
 * expiration or as not removable. Get casts the stored object back to the requested type, and
 * Clear empties the cache regardless of priority.
 */
using NLog;

using System;
using System.Linq;
using System.Runtime.Caching;
using System.Threading.Tasks;

using SylaNix.Extensions;

namespace SylaNix.Services.Cache
{
    public class CacheSvc : ICacheSvc
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Sliding expiration means each access to an entry restarts its 30-minute timer.
        /// </summary>
        private static readonly TimeSpan Expiration = TimeSpan.FromMinutes(30);

        private MemoryCache _cache;

        public CacheSvc()
        {
            _cache = new MemoryCache(Types.Const.CacheName);
        }

        public Task AddOrUpdate<T>(string key, T data)
        {
            // A null reference, or the default of a value type such as 0 or false, counts as empty
            // data and is rejected.
            if (key.IsValid() == false || Equals(data, default(T)))
            {
                throw new ArgumentException("key and data must not be empty");
            }

            _cache.Set(key, data, new CacheItemPolicy { SlidingExpiration = Expiration });
            return Task.CompletedTask;
        }

        // Important that the cache is updated only during init and then is read-only.
        // Otherwise the LRU algorithm could potentially remove the data at some point.
        public Task AddOrUpdateNoExpiration<T>(string key, T data)
        {
            if (key.IsValid() == false || Equals(data, default(T)))
            {
                throw new ArgumentException("key and data must not be empty");
            }

            _cache.Set(key, data, new CacheItemPolicy { Priority = CacheItemPriority.NotRemovable });
            return Task.CompletedTask;
        }

        public Task Clear()
        {
            // Remove 100% from the cache, not-removable entries included
            foreach (string key in _cache.Select(entry => entry.Key).ToList())
            {
                // The keys are copied to a list first, so removing entries does not change the
                // collection being enumerated.
                _cache.Remove(key);
            }
            return Task.CompletedTask;
        }

        public Task<T> Get<T>(string key)
        {
            if (key.IsValid() == false)
            {
                throw new ArgumentException("key must not be empty");
            }

            // A missing key yields null, which gives null for reference types but throws on the
            // cast for non-nullable value types; a stored object of another type throws
            // InvalidCastException.
            return Task.FromResult((T)_cache.Get(key));
        }
    }
}
