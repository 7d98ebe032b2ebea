/*
 * Static front end that forwards refresh, focus, selection and scroll requests to the session held
 * in a thread-static field, so each thread works with its own session. GetThreadSafeAction wraps a
 * callback so that it can run on any thread: it installs the session captured when the wrapper was
 * made and restores the thread's previous session afterwards.
 */
using System;
using System.Runtime.CompilerServices;
using ALBELOR.UI.Manager;
using ALBELOR.Sys;
using ALBELOR.CSS;
using ALBELOR.MQ;
using static ALBELOR.UI.React.FocusFlags;

#nullable enable

namespace ALBELOR.UI.React;

public class UIContext
{
	/// <summary>
	/// Because the field is per thread, it starts as null on any thread that never assigned it. The
	/// forwarders below require it to be set on the calling thread.
	/// </summary>
	[ThreadStatic]
	public static ISession? Session;

	/// <summary>
	/// Redraws all Elements
	/// </summary>
	public static void Refresh()
	{
		// Passing default gives a zero TimeSpan, which asks for an immediate refresh.
		Session.Refresh( default );
	}

	/// <summary>
	/// Redraws all Elements
	/// </summary>
	public static void RefreshIn( TimeSpan refreshIn )
	{
		Session.Refresh( refreshIn );
	}

	public static void SetFocusTo( VNode node, FocusFlags flags = default )
	{
		Session.SetFocusTo( null, node, null, flags );
	}

	public static void SetFocusTo( object key, FocusFlags flags = default )
	{
		Session.SetFocusTo( null, key, null, flags );
	}

	public static void SetSelection( VNodePos focus, VNodePos anchor )
	{
		Session.SetSelection( focus, anchor );
	}

	public static void SetFocusTo( Style style, FocusFlags flags = None )
	{
		Session.SetFocusTo( style, null, null, flags );
	}

	/// <summary>
	/// Scrolling reuses the focus call, with the target in the third slot and no style or key.
	/// </summary>
	public static void ScrollTo( object target, FocusFlags flags = None )
	{
		Session.SetFocusTo( null, null, target, flags );
	}

	public static Action GetThreadSafeAction( Action action )
	{
		var threadSafeActionInstance = GetThreadSafeAction< object >( _ => action() );
		return () => threadSafeActionInstance( null );
	}

	public static Action<T> GetThreadSafeAction< T >( Action<T> action )
	{
		// The weak reference keeps the wrapper from holding the session alive. Once the session
		// has been collected, the returned action quietly does nothing.
		var sessionRef = new WeakReference< ISession >( Session! );
		return t =>
		{
			if ( !sessionRef.TryGetTarget( out var session ) ) return;

			// The previous session is restored in finally, so nested wrapped calls and thrown
			// exceptions still leave the outer session in place.
			var previousSession = Session;
			Session = session;
			try
			{
				action( t );
			}
			finally
			{
				Session = previousSession;
			}
		};
	}
}
