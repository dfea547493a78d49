// Stands in for the Norrovia platform (Norrovia.Caching): an in-process cache.
using System.Collections.Concurrent;

namespace Norrovia.Caching
{
    /// <summary>
    /// Keeps objects by key for the life of the process.
    /// </summary>
    public class Cache
    {
        private readonly ConcurrentDictionary<string, object> items = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Gets the application's cache.
        /// </summary>
        public static Cache Current { get; } = new Cache();

        /// <summary>
        /// Gets the value kept under <paramref name="key"/>; false when there is none of type <typeparamref name="T"/>.
        /// </summary>
        public bool TryGet<T>(string key, out T value)
        {
            if (items.TryGetValue(key, out var item) && item is T typed)
            {
                value = typed;
                return true;
            }

            value = default(T);
            return false;
        }

        public void Set(string key, object value)
        {
            items[key] = value;
        }

        public void Remove(string key)
        {
            items.TryRemove(key, out _);
        }
    }
}
