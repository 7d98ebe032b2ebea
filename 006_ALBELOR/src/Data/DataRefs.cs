using System.Collections;
using System.Collections.Generic;

namespace ALBELOR.Data;

/// <summary>
/// A strongly typed list of references.
/// </summary>
/// <typeparam name="T"></typeparam>
public class DataRefs<T> : DataRefs, IEnumerable<T>
{
	/// <summary>
	/// The cast relies on DataList.Enumerator&lt;T&gt; also implementing IEnumerator&lt;T&gt;; it
	/// walks this list's items as T.
	/// </summary>
	IEnumerator<T> IEnumerable<T>.GetEnumerator() => (IEnumerator<T>)new DataList.Enumerator<T>( this );
}

/// <summary>
/// A modifiable list of references.
/// </summary>
public class DataRefs : DataList, IList
{
	public bool IsReadOnly => false;

	public bool IsFixedSize => false;

	/// <summary>
	/// Goes through AddInternal rather than the raw list, and returns whatever index that method
	/// reports, as IList.Add requires.
	/// </summary>
	public int Add( object obj ) => AddInternal( obj );

	/// <summary>
	/// Removes only the first matching item; a missing item is ignored.
	/// </summary>
	public void Remove( object obj ) => _List.Remove( obj );

	public bool Contains( object obj ) => _List.Contains( obj );

	public void Clear() => _List.Clear();

	public int IndexOf( object value ) => _List.IndexOf( value );

	public void Insert( int index, object value ) => _List.Insert( index, value );

	public void RemoveAt( int index ) => _List.RemoveAt( index );
}

public static class DataRefsExtensions
{
	/// <summary>
	/// Determines if the list is missing or holds no items.
	/// </summary>
	public static bool IsNullOrEmpty( this DataRefs refs ) => refs == null || refs.Count == 0;
}
