/*
 * A generic key-value cache built on a Dictionary. Add and Remove lock the dictionary and bump a
 * version counter before and after each change, so the counter is odd only while a write is in
 * progress. TryGetValue takes no lock: it reads the version, does the lookup, and retries until it
 * sees the same even version both before and after. On a miss, an optional lookup function given
 * to the constructor computes the value, and the value is stored through Add. The nested Test
 * class stress-tests this with 300 threads that read, add and remove keys, while a monitor thread
 * prints and resets the counters once a second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ALBELOR.Sys
{
    public class Cache<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private Dictionary<TKey, TValue> _Dictionary;
        /// <summary>
        /// Odd means a write is in progress. For example, Add moves the counter from 4 to 5 before
        /// changing the dictionary and from 5 to 6 after, so a reader that reads 4 before and after
        /// its lookup knows no write overlapped it.
        /// </summary>
        private volatile int _Version;
        /// <summary>
        /// Diagnostic counters for failed lock-free reads, incremented without interlocking and
        /// zeroed by Test.Info each second.
        /// </summary>
        public int OutOfRangeExceptionCount;
        public int RetryCount;
        private Func<TKey, TValue>? _LookupFunc;

        /// <summary>
        /// The same object that Add, Remove and Values lock on, so an external lock on it excludes
        /// those writers.
        /// </summary>
        public object SyncRoot { get { return _Dictionary; } }

        public Cache(Func<TKey, TValue>? lookupFunc = null)
        {
            _Dictionary = new();
            _LookupFunc = lookupFunc;
        }

        public bool TryGetValue(TKey key, out TValue val)
        {
            bool result;
            bool spinning = true;

            while (true) // spin loop: attempt to read from the cache until successful
            {
                int ver = _Version;
                if ((ver & 1) == 0) // version is even, so the dictionary is not being written to.
                {
                    try
                    {
                        result = _Dictionary.TryGetValue(key, out val);
                    }
                    catch (IndexOutOfRangeException) // bad things happen when reading while writing
                    {
                        OutOfRangeExceptionCount++;
                        continue; // try again
                    }
                    catch (Exception ex) when ((ex is InvalidOperationException || ex is NullReferenceException) && _Version != ver)
                    {
                        continue; // the lookup overlapped a write; try again
                    }

                    // This second check catches a write that began and finished during the lookup
                    // without making it throw. A version that changed sends the loop round again.
                    if (_Version == ver) 
                        break; // no writing happened while reading (ABA), so we're done
                }

                // Dictionary was being written; try again
                RetryCount++;

                // Because spinning is never set back to true, only the first retry spins for 20
                // iterations and every later retry sleeps for 1 ms.
                if (spinning) // increase the granularity of the retries: first, hot spin for a bit, then sleep
                {
                    spinning = false;
                    System.Threading.Thread.SpinWait(20);
                }
                else 
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            // value not found; if we have a lookup function, invoke it and add the result
            if (!result && _LookupFunc != null)
            {
                // The lookup function runs outside any lock, so two threads that miss the same key
                // can both call it. Add keeps the first value stored, yet each caller still
                // returns the value it computed itself.
                val = _LookupFunc(key);
                Add(key, val);
                result = true;
            }

            return result;
        }

        public bool Add(TKey key, TValue val)
        {
            lock (_Dictionary)
            {
                // A duplicate key leaves the existing value and the version untouched and reports
                // false.
                if (_Dictionary.ContainsKey(key)) return false;

                // The first increment has to happen before the dictionary changes, so readers see
                // an odd version for the whole write.
                _Version++;
                _Dictionary.Add(key, val);
                _Version++;

                return true;
            }
        }

        public void Remove(TKey key)
        {
            lock (_Dictionary)
            {
                // The version is bumped even when the key is absent, so readers running at that
                // moment retry anyway.
                _Version++;
                _Dictionary.Remove(key);
                _Version++;
            }
        }

        /// <summary>
        /// The getter yields default when the key is missing and there is no lookup function. The
        /// setter goes through Add, so it never overwrites an existing key.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                TryGetValue(key, out TValue? val);
                return val;
            }
            set { Add(key, value); }
        }

        /// <summary>
        /// The enumerator walks the live dictionary without a lock, so a concurrent Add or Remove
        /// can make it throw InvalidOperationException, which Test counts in EnumExCount.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey,TValue>> GetEnumerator()
        {
            return _Dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public TValue[] Values
        {
            get
            {
                lock (_Dictionary)
                {
                    // The copy is made under the lock, so the array is a consistent snapshot that
                    // later writes don't change.
                    return _Dictionary.Values.ToArray();
                }
            }
        }

        public class Test
        {
            private const int ThreadCount   = 300;
            /// <summary>
            /// Worker ids run from 0 to 39 under OverlapModulo, and hashing them modulo 10 makes
            /// ids such as 3, 13, 23 and 33 collide. Threads whose index differs by 40 share the
            /// same key id.
            /// </summary>
            private const int HashModulo    = 10;      // must be less than ThreadCount
            private const int OverlapModulo = 40;
            /// <summary>
            /// About one iteration in ten removes its key, forcing the next read down the add path.
            /// </summary>
            private const double WriteRatio = 0.1;
            
            /// <summary>
            /// While this is false, the enumeration branch in Access never runs.
            /// </summary>
            private static bool   Iterate = false;
            private static bool   Running = true;
            private static int    RunningThreads;
            private static Cache<Key,string> TheCache = new(null);
            private static long   TotalCount;
            public  static int    EnumExCount;
            private static object Lock = new();

            public static void Run()
            {
                // monitoring thread: periodically prints usage totals and error counts
                Thread monThread = new(Info);
                monThread.Priority = ThreadPriority.AboveNormal;

                monThread.Start();

                // worker threads, hammer the cache concurrently
                for (int i = 0; i < Test.ThreadCount; i++)
                {
                    int ixx = i;
                    Thread thread = new( () => { Access(ixx); });
                    thread.Start();
                }

                Console.WriteLine("press enter to stop");
                System.Console.Read();
                Console.WriteLine("stopping");
                Running = false;
            }

            private static void Info()
            {
                while (Running)
                {
                    Console.WriteLine("threads:"   + RunningThreads.ToString() +
                                    "\tcount:"   + TotalCount.ToString() +
                                    "\trange:"   + TheCache.OutOfRangeExceptionCount.ToString() +
                                    "\tretry:"   + TheCache.RetryCount.ToString() +
                                    "\tenum:"    + EnumExCount.ToString() +
                                    "\t");

                    // Zeroing after each print makes every line a per-second figure rather than a
                    // running total.
                    TotalCount = 0;
                    TheCache.OutOfRangeExceptionCount = 0;
                    TheCache.RetryCount = 0;
                    EnumExCount = 0;

                    Thread.Sleep(1000);
                }
            }
        
            private static void Access(int index)
            {
                Interlocked.Increment(ref RunningThreads);

                // Each thread builds its own Key instance, so sharing happens only through Equals
                // and GetHashCode on the id.
                Key testKey = new Key(index % OverlapModulo); // overlapping HashModulo to test contention
        
                Random rand = new();
                while (Running)
                {
                    string val;
                    if (!TheCache.TryGetValue(testKey, out val!))
                    {
                        TheCache.Add(testKey, testKey.Value);
                    }
                    else
                    {
                        string value = testKey.Value;
                    }
                    
                    if (rand.NextDouble() < WriteRatio) // now select a subset of the population and do a Remove; subsequent reads will 
                                                        // tip over into the add path above
                    {
                        TheCache.Remove(testKey);

                        if (Iterate) // concurrency test: enumerator
                        {
                            try
                            {
                                foreach (KeyValuePair<Key,string> xx in TheCache)
                                {
                                    Key   aa = xx.Key;
                                    string cc = xx.Value;
                                }
                            }
                            catch (InvalidOperationException)
                            {
                                EnumExCount++;
                            }
                        }
                    }
        
                    Test.TotalCount++;
                }

                Interlocked.Decrement(ref RunningThreads);
            }

            private class Key
            {
                private int    _ID;
                private string _Value;

                public Key(int id) 
                { 
                    _ID    = id; 
                }

                public override int GetHashCode()
                {
                    return _ID % HashModulo;
                }

                public override bool Equals(object? obj)
                {
                    // Keys are equal when their ids match, while GetHashCode folds ids modulo
                    // HashModulo, so unequal keys can share a bucket.
                    return obj is not Key rhs ? base.Equals(obj) : rhs._ID == this._ID;
                }

                public string Value
                {
                    get
                    {
                        // The string is built on first use and then reused on later calls.
                        _Value = _Value ?? _ID.ToString();
                        return _Value;
                    }
                }
            }
        }
    }
}
