/*
 * Reads List<T>'s private _version counter by reflection and caches the FieldInfo for each closed
 * list type. It checks the cache without a lock first, then checks again under the lock before
 * adding. A runtime whose list has no such field makes the call throw.
 */
using System;
using System.Reflection;

namespace System.Collections.Generic
{
	public static class ListExtension
	{
		static Dictionary<Type, FieldInfo> VersionFieldInfos = new Dictionary<Type, FieldInfo>();

		public static int GetVersion<T>(this List<T> list)
		{
			var type = typeof(List<T>);
			FieldInfo fi;
			if (!VersionFieldInfos.TryGetValue(type, out fi))
			{
				lock (VersionFieldInfos)
				{
					if (!VersionFieldInfos.TryGetValue(type, out fi))
					{
						fi = type.GetField("_version", BindingFlags.NonPublic | BindingFlags.Instance);
						if (fi == null)
						{
							throw new Exception("cannot find private field _version in " + type.FullName);
						}
						VersionFieldInfos.Add(type, fi);
					}
				}
			}

			// The value returned is this particular list instance's counter.
			return (int)fi.GetValue(list);
		}
	}
}
