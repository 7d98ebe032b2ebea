using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class CacheTests
    {
        /// <summary>
        /// The cache computes a missing value once, and again after removal; the two-level map
        /// keeps values per main and sub key; the pool hands back released objects.
        /// </summary>
        [Test]
        public void CacheMapMapAndPoolKeepValues()
        {
            int lookups = 0;
            var cache = new Cache<string, int>(key => { lookups++; return key.Length; });
            Assert.AreEqual(3, cache["abc"]);
            Assert.AreEqual(3, cache["abc"]);
            Assert.AreEqual(1, lookups);
            cache.Remove("abc");
            Assert.AreEqual(3, cache["abc"]);
            Assert.AreEqual(2, lookups);

            var map = new MapMap<string, int, string>();
            map["a", 1] = "x";
            map["a", 2] = "y";
            map["b", 1] = "z";
            Assert.AreEqual(("x", "y", "z"), (map["a", 1], map["a", 2], map["b", 1]));
            Assert.IsNull(map["a", 3]);
            Assert.IsNull(map["c", 1]);

            var pool = new Pool<List<int>>();
            var first = pool.Get();
            pool.Release(first);
            Assert.AreSame(first, pool.Get());
            Assert.AreNotSame(first, pool.Get());
        }
    }
}
