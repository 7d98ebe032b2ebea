using System;
using System.Collections.Generic;

namespace ALBELOR.Sys;

/// <summary>
/// Unbounded LIFO pool; released objects are not reset, and the same object released twice is
/// handed out twice.
/// </summary>
public class Pool<T>(Func<T>? generator = null) {
	Func<T> Generator =
			generator ?? (() => Activator.CreateInstance<T>()!);

	Stack<T> _Pool = new Stack<T>();

	public T Get() {
		lock (_Pool) {
			return (_Pool.Count != 0) ? _Pool.Pop() : Generator();
		}
	}

	public void Release(T obj) {
		lock (_Pool) {
			_Pool.Push(obj);
		}
	}

}
