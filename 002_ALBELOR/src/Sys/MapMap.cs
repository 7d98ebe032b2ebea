/*
 * Two-level lookup that stores a Cache of sub-keys to results for each main key. The two-key
 * indexer creates the inner Cache on first write and reads back null when no inner Cache exists
 * for the main key.
 */
namespace ALBELOR.Sys
{
    public class MapMap<TMain, TSub, TResult> where TResult : class
    {
        private Cache<TMain, Cache<TSub, TResult>> _Map = new Cache<TMain, Cache<TSub, TResult>>();

        public TResult this[TMain key, TSub subkey]
        {
            get
            {
                var subMap = this[key];
                if (subMap == null)
                {
                    return null;
                }
                else
                {
                    subMap.TryGetValue(subkey, out TResult result);
                    return result;
                }
            }
            set
            {
                var subMap = this[key];
                if (subMap == null)
                {
                    subMap = new();
                    // When Add reports false, another entry for key is already stored. That entry
                    // is re-read and written into, so no value lands in a discarded map.
                    if (!_Map.Add(key, subMap))
                    {
                        subMap = this[key];
                    }
                }
                subMap[subkey] = value;
            }
        }
        /// <summary>
        /// Returns the inner Cache for key, or whatever TryGetValue leaves in its out value when
        /// the key is missing.
        /// </summary>
        public Cache<TSub, TResult> this[TMain key]
        {
            get
            {
                _Map.TryGetValue(key, out var subMap);
                return subMap;
            }
        }
    }
}
