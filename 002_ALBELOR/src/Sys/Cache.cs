using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace ALBELOR.Sys
{
	/// <summary>
	/// thread safe cached dictionary. use it everywhere you need should access a dictionary launched from mutliple threads
	/// </summary>
	/// <typeparam name="TKey">key type</typeparam>
	/// <typeparam name="TValue">value type</typeparam>
	public class Cache<TKey,TValue>:IEnumerable<KeyValuePair<TKey,TValue>>
	{
		#region public
		/// <summary>
		/// instantiate a new cach
		/// </summary>
		/// <param name="lookupFunc">optional function to call when a value is not found into the cache. if set, method TryGet always returns <c>true</c></param>
		public Cache(Func<TKey,TValue> lookupFunc=null)
		{
			_Dictionary=new Dictionary<TKey, TValue>();
			_LookupFunc=lookupFunc;
		}
		/// <summary>
		/// object used to lock and synchronize the access to the underlying dictinary
		/// </summary>
		public object SyncRoot{get{return _Dictionary;}}
		/// <summary>
		/// how many time TryGetValue failed because of concurrency issues
		/// </summary>
		public int OutOfRangeExceptionCount=0;
		/// <summary>
		/// how many attemps were done in TryGetValue to succeed to read the dictionary
		/// </summary>
		public int RetryCount=0;
		/// <summary>
		/// tries to read the value associated with the specified key
		/// </summary>
		/// <param name="key">the key</param>
		/// <param name="val">the value found, default value if not found</param>
		/// <returns><c>true</c> if successsful</returns>
		public bool TryGetValue(TKey key,out TValue val)
		{
			bool ok;
			var first=true;
			while(true)
			{
				// Even version means no writer is inside Add or Remove; the version is read again
				// after the lookup and the read is kept only if both reads match.
				var v=_Version;
				var even=(v&1)==0;
				if(even)//not currently modifying
				{
					// Dictionary can throw IndexOutOfRangeException while a writer resizes it;
					// that attempt is counted and retried at once.
					try{ok=_Dictionary.TryGetValue(key,out val);}
					catch(IndexOutOfRangeException){ OutOfRangeExceptionCount++; continue;}
					catch(Exception ex) when((ex is InvalidOperationException || ex is NullReferenceException) && _Version!=v){ continue;}
					var v1=_Version;
					// A changed version means a write overlapped the lookup, so the result may be
					// stale or wrong and the loop retries.
					if(v1==v) break;
				} 
				//dictionary is being modified
				RetryCount++;
				// The first retry only spins briefly, since writes are short; later retries sleep
				// 1 ms to yield to the writer.
				if(first)
				{
					first=false;
					Thread.SpinWait(20);
				}
				else
					Thread.Sleep(1);
			}
			// The lookup function runs outside the lock, so two threads missing the same key may
			// both call it; Add keeps only the first value.
			if(!ok && _LookupFunc!=null)
			{
				val=_LookupFunc(key);
				Add(key,val);//this already checks if not present
				ok=true;
			}
			return ok;
		}
		/// <summary>
		/// add the specified key/value pair
		/// </summary>
		/// <param name="key">the key</param>
		/// <param name="val">the value</param>
		/// <returns><c>true</c> if sucessful</returns>
		public bool Add(TKey key,TValue val)
		{
			lock(_Dictionary)
			{
				if(_Dictionary.ContainsKey(key)) return false;
				// Version becomes odd before the change and even after it, so readers that started
				// before or during the write will retry.
				_Version++;
				_Dictionary.Add(key,val);
				_Version++;
				return true;
			}
		}

		/// <summary>
		/// removes the value associated to the specified key
		/// </summary>
		/// <param name="key">the key</param>
		public void Remove(TKey key)
		{
			lock(_Dictionary)
			{
				// Version is bumped even when the key is absent, which forces concurrent readers
				// to retry.
				_Version++;
				_Dictionary.Remove(key);
				_Version++;
			}
		}
		/// <summary>
		/// gets or sets a value using the key indexer
		/// </summary>
		/// <param name="key">the key</param>
		public TValue this[TKey key]
		{
			get
			{
				TryGetValue(key,out var val);
				return val;
			}
			set
			{
				// Setting an existing key does not replace its value, because Add refuses
				// duplicates.
				Add(key,value);
			}
		}

		/// <summary>
		/// Enumeration takes no lock, so a concurrent Add or Remove can make it throw
		/// InvalidOperationException.
		/// </summary>
		public IEnumerator<KeyValuePair<TKey,TValue>> GetEnumerator() => _Dictionary.GetEnumerator();
		
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public TValue[] Values
		{
			get
			{
				lock(_Dictionary)
				{
					return _Dictionary.Values.ToArray();
				}
			}
		}

		public class Test
		{
			const int ThreadCount=300;
			const int HashModulo=10;
			const int OverlapModulo=40;
			const double WriteRatio=0.1;//as for a cache writes should occupy a low percentage of overall accesses
			
			static bool Iterate=false;
			static bool Running=true;
			static object Lock=new object();
			
			static int RunningThreads;
			static long TotalCount;
			public static int EnumExCount;

			static Cache<Key,string> TheCache=new Cache<Key, string>();
			
			class Key
			{
				public Key(int id)=>_ID=id;
				private int _ID;
				/// <summary>
				/// The hash is reduced modulo 10, so many keys share buckets and the collision path
				/// is exercised.
				/// </summary>
				public override int GetHashCode()=>_ID%HashModulo;
				private string _Value;
				public override bool Equals(object obj)
				{
					var other=obj as Key;
					return other!=null?other._ID==_ID:base.Equals(obj);
				}
				public string Value=>_Value??(_Value=_ID.ToString());
			}
			
			public static void Run()
			{
				var t=new Thread(Info){Priority=ThreadPriority.AboveNormal};
				t.Start();
				for(int i=0;i<ThreadCount;i++)
				{
					var _i=i;
					new Thread(()=>Access(_i)).Start();
				}
				Console.WriteLine("press enter to stop");
				Console.Read();
				Console.WriteLine("stopping");
				Running=false;
			}
			
			static void Info()
			{
				while(Running)
				{
					Console.WriteLine("threads:"+RunningThreads+"\tcount:"+TotalCount+"\trange:"+TheCache.OutOfRangeExceptionCount
                                      +"\tretry:"+TheCache.RetryCount+"\tenum:"+EnumExCount+"\t");
					TotalCount=0;
					TheCache.OutOfRangeExceptionCount=0;
					TheCache.RetryCount=0;
					EnumExCount=0;
					Thread.Sleep(1000);
				}
			}
			
			static void Access(int index)
			{
				Interlocked.Increment(ref RunningThreads);
				// Thread index modulo 40 makes about 7 or 8 threads share each key, e.g. threads
				// 3, 43 and 83 use key 3.
				var key=new Key(index%OverlapModulo);
				var rnd=new Random();
				while(Running)
				{
					if(!TheCache.TryGetValue(key,out var val))
					{
						TheCache.Add(key,key.Value);
					}
					else
					{
						var kv=key.Value;
						Debug.Assert(kv==val,"get fail: "+kv+" "+val);
					}
					// About 10% of loop passes remove the key, so the next pass misses and adds it
					// again.
					if(rnd.NextDouble()<WriteRatio)
					{
						TheCache.Remove(key);
						if(Iterate)
						{
							try
							{
								foreach(var kv in TheCache)
								{
									var k=kv.Key;
									var v=kv.Value;
									if(v!=null)
										Debug.Assert(k.ToString()==v,"iteration fail: "+k+" "+v);
								}
							}
							catch(InvalidOperationException)
							{
								EnumExCount++;
							}
						}
					}
					TotalCount++;
				}
				Interlocked.Decrement(ref RunningThreads);
			}
		}
		#endregion
		#region private
		//inner dictionary and version to know if safe
		Dictionary<TKey,TValue> _Dictionary;
		//if even_number -> cache is safe (not being modified)
		volatile int _Version;

		Func<TKey,TValue> _LookupFunc;
		#endregion
	}

	
}
