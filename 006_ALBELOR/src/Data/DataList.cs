using System.Collections.Generic;

namespace ALBELOR.Data;

/// <summary>
/// A strongly typed data list.
/// </summary>
/// <typeparam name="T"></typeparam>
public class DataList<T> : DataList, IEnumerable<T>
{
	/// <summary>
	/// Shares the untyped enumerator with DataRefs&lt;T&gt;, cast to the typed interface.
	/// </summary>
	IEnumerator<T> IEnumerable<T>.GetEnumerator() => (IEnumerator<T>)new DataList.Enumerator<T>( this );
}
