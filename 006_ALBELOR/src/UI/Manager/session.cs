/*
 * Runs a per-client UI session on its own worker thread, which drains a queue of commands sent by
 * the browser or by other threads. SendCommand and Enqueue start the worker lazily and wake it.
 * CommandLoop dequeues each command and gives it to the HTML adapter or to the OnCommand handlers
 * for clicks, keys, focus, text, uploads, drags and app start. Handlers only raise refresh flags
 * or queue messages; once the queue is empty, the loop either enqueues a refresh command or runs
 * Synchronize, which records history, syncs the adapter's DOM and appends outgoing messages to
 * _Messages. The HTTP side then drains _Messages with GetTransformedMessages, and serves downloads
 * from the content and object caches. _CommandQueue, _Messages, _ObjectCache, _History and
 * _LockObject are each locked separately because the worker, HTTP and pool threads all share them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Runtime;
using System.Threading;
using System.Windows.Forms;
using ALBELOR.CSS;
using ALBELOR.Drawing;
using ALBELOR.MQ;
using ALBELOR.Net;
using ALBELOR.Sys;
using ALBELOR.UI.React;
using ALBELOR.UI.Web;
using AngleSharp.Css.Mod;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ALBELOR.UI.Manager
{
  /// <summary>
  /// T is only constrained to a class here; the session state and the queues below belong to one
  /// client connection.
  /// </summary>
  public abstract class Session<T> : BaseSession<T>, ISession where T : class
  {
    /// <summary>
    /// Backing field for NeedsRefresh. Execute writes it directly so that no client notification is
    /// sent while the worker is about to render anyway.
    /// </summary>
    private bool _NeedsRefresh;
    /// <summary>
    /// Pending delayed-refresh interval in milliseconds. A value of 0 or less means none is
    /// pending; the refresh timer thread consumes it and resets it to 0.
    /// </summary>
    private int _RefreshInMilliseconds;
    private bool _NeedsResync;

    /// <summary>
    /// Supplies the root VNode. HandleRefreshAndResync assigns it to the adapter's RenderRoot once,
    /// the first time styles are ready.
    /// </summary>
    protected abstract VNode Render();

    void ISession.Refresh( TimeSpan delay )
    {
      Refresh( delay );
    }

    // Refresh puts this session in a state where we need to regenerate the html
    protected void Refresh( TimeSpan delay = default )
    {
      // The default delay is zero, so a plain Refresh() marks the session dirty at once; any
      // positive delay is handed to the timer path through RefreshIn.
      if ( delay == TimeSpan.Zero )
      {
        NeedsRefresh = true;
        return;
      }

      RefreshIn( delay );
    }

    public bool NeedsRefresh
    {
      get => _NeedsRefresh;
      set
      {
        // The client is notified only on a false-to-true transition, so repeated Refresh calls
        // before a render wake the client once.
        bool hadneedsrefresh = _NeedsRefresh;
        _NeedsRefresh = value;
        if ( value && ( value != hadneedsrefresh ) )
        {
          NotifyClient();
        }
      }
    }

    public int RefreshInMilliseconds
    {
      get => _RefreshInMilliseconds;
      set => _RefreshInMilliseconds = value;
    }

    private void RefreshIn( TimeSpan timeSpan )
    {
      // The cast truncates, so a 0.4 ms delay becomes 0 and is dropped.
      int milliseconds = ( int )timeSpan.TotalMilliseconds;
      if ( milliseconds < 1 )
      {
        return;
      }

      // The shortest pending delay wins: with 300 pending, a request for 100 sets 100, while a
      // request for 500 leaves 300.
      if ( RefreshInMilliseconds <= 0 || milliseconds < RefreshInMilliseconds )
      {
        RefreshInMilliseconds = milliseconds;
      }
    }

    public override void Poll( Action pollCallback )
    {
      base.Poll( pollCallback );

      // After the base poll completes, the client is woken again if a refresh, a resync or an
      // immediate message is still outstanding.
      if ( HasSomethingForTheClient )
      {
        NotifyClient();
      }
    }

    public bool HasSomethingForTheClient
    {
      // note: this runs on the http thread
      get
      {
        // Reads the flags without a lock; only the message list needs one, because the worker and
        // other threads append to it concurrently.
        if ( NeedsRefresh || NeedsResync )
        {
          return true;
        }

        lock ( _Messages )
        {
          // Only Immediate messages count here; ordinary messages wait until a refresh or resync
          // makes the client poll.
          if ( _Messages.Any( m => m.Immediate ) )
          {
            return true;
          }
        }

        return false;
      }
    }

    public bool NeedsResync
    {
      get => _NeedsResync;
      set
      {
        // Unlike NeedsRefresh, every true assignment notifies, even when the flag was already set.
        _NeedsResync = value;
        if ( value )
        {
          NotifyClient();
        }
      }
    }

    /// <summary>
    /// Shared by every producer and the worker; the same object is the monitor that Enqueue pulses
    /// and Dequeue waits on.
    /// </summary>
    private readonly CommandQueue _CommandQueue = new CommandQueue();
    /// <summary>
    /// Collects "label:ms" segments for one command until LogCommandTime(null) prints and clears
    /// them.
    /// </summary>
    private string _CommandTimeInfo = String.Empty;

    // if we frequently get more than MaxNonUserCommandTimespan commands to process then it
    // indicates a system wide infinite loop.

    public int MaxNonUserCommandCount = 1000;
    /// <summary>
    /// Length of the counting window in milliseconds for CheckForRunawayNonUserCommands; the count
    /// restarts when a window expires.
    /// </summary>
    private const int MaxNonUserCommandTimespan = 5000;

    /// <summary>
    /// Restarted before Dispatch and stopped after it when Application.LogCommandTime is zero or
    /// more.
    /// </summary>
    private readonly Stopwatch StopWatch = new Stopwatch();
    /// <summary>
    /// Guards RefreshInMilliseconds handoff, RefreshTimerThreadRunning and the timer thread's
    /// Wait/Pulse.
    /// </summary>
    private readonly object RefreshTimerLock = new object();
    private bool RefreshTimerThreadRunning;

    /// <summary>
    /// Maps ids from AddResponseAction to GetFromUrl callbacks; HandleResponseFromUrl removes each
    /// entry when its response arrives.
    /// </summary>
    private Dictionary<int, System.Action<string>> ResponseActions = new Dictionary<int, System.Action<string>>();
    /// <summary>
    /// Keyed by the int ids handed out by AddMimeContent and read back by GetContent.
    /// </summary>
    public Hashtable ContentCache = new Hashtable();

    /// <summary>
    /// The first id handed out is 1 because AddMimeContent post-increments.
    /// </summary>
    private int NextContentCacheId = 1;
    /// <summary>
    /// Lifetime given to object cache entries when Touch receives no explicit expiry.
    /// </summary>
    private static TimeSpan ContentCacheDefaultExpiry = TimeSpan.FromMinutes( 10 );
    private class ObjectCacheEntry
    {
      public string Key;
      public DateTime Expires;
      public object Object;

      public void Touch( TimeSpan expiry = default, DateTime now = default )
      {
        // A default argument means "now" and "ten minutes" respectively; Touch() at time t sets
        // Expires to t plus 10 minutes.
        Expires = ( now == default ? DateTime.UtcNow : now )
          .Add( expiry == default ? ContentCacheDefaultExpiry : expiry );
      }
    }
    /// <summary>
    /// Searched linearly by key or by object, and also used as the monitor that GetCacheObject
    /// waits on for entries added later.
    /// </summary>
    List<ObjectCacheEntry> _ObjectCache = new List<ObjectCacheEntry>();

    /// <summary>
    /// End of the current non-user command counting window, in UTC.
    /// </summary>
    DateTime NextResetMaxNonUserCommandCount;
    /// <summary>
    /// One browser-history entry: the id is the hash sent to the client, and State is the value
    /// CurrentState returned at that time.
    /// </summary>
    private class HistoryState
    {
      public int Id;
      public object State;
    }

    private record CommandPromise( IMessage command, Action<Exception> onError = null, Action onSuccess = null );

    private record TestCommand
    {
    }

    /// <summary>
    /// Passed to JsonConvert in SerializeDataToJS, so DateTime values come out as JavaScript Date
    /// constructor expressions rather than strings.
    /// </summary>
    public static readonly JavaScriptDateTimeConverter JSSerializerOptions = new JavaScriptDateTimeConverter();

    public static int DefaultRefreshDelay = 100;
    public static bool DoLogCommandTime = false;
    public static bool DebugRefresh = false;
    public static bool DebugHandleDrag = false;
    public static bool DebugCommands = false;
    private static string _DefaultOpenReplayID = null;
    /// <summary>
    /// Cached for the whole process: the first session that runs Init resolves the application
    /// name, and later sessions reuse it.
    /// </summary>
    private static string DefaultAppName;
    private static readonly InternationalString UpdateTitle = InternationalString.T( "System notification", "Systemhinweis" );
    private static readonly InternationalString UpdateMessage = InternationalString.T( "The system will be restarted for an update.", "Das System wird für ein Update neu gestartet." );
    /// <summary>
    /// Idle time in milliseconds after which the refresh timer thread exits when no new delay has
    /// been requested.
    /// </summary>
    static int RefreshTimerThreadCooldownTimeout = 5000;
    /// <summary>
    /// Returned by GetREMPixel. A positive value makes GetComputedCSS rescale rem declarations; a
    /// negative one makes LoadRemPixelViaBody send its absolute value to the client instead.
    /// </summary>
    public static float DefaultREMScaleFactor = 16;

    private const string rootcmdprefix = "/";

    public Action<Command.OAuthResponse> OnOAuthResponse;

    /// <summary>
    /// Set by HandleRefreshAndResync and consumed by Synchronize, which calls SyncRemote only while
    /// this is true.
    /// </summary>
    public bool SyncNeeded;

    public Session( SessionStartupInfo info ) : base( info )
    {
      Init( info );
    }

    private static string GetRootPathWithHashSeparator( string url )
    {
      // Keeps the URL up to and including the first separator, or appends the separator when there
      // is none, so the result always ends with it.
      int p = url.IndexOf( ALBELOR.Net.HttpRequest.PathHashSeparator );
      return p >= 0
        ? url.Substring( 0, p + ALBELOR.Net.HttpRequest.PathHashSeparator.Length )
        : url + ALBELOR.Net.HttpRequest.PathHashSeparator;
    }

    void Init( SessionStartupInfo info )
    {
      // Without startup info the session keeps its defaults: no root URL, host or pull message is
      // set.
      if ( info == null )
      {
        Trace.WriteLine( "warning: missing info for session" );
        return;
      }

      // The first resolution reads the AppName setting or argument, then falls back to the entry
      // assembly's name (or the calling assembly's), and stores the result in the static.
      AppName = DefaultAppName
        ?? (
          DefaultAppName = ( Application.ArgumentOrSetting( nameof( AppName ) )
            ?? ( Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly() )?.GetName()?.Name
          )
        );
      SetModeFromStartupInfo( info );
      RootURL = info.RootURL;
      StaticRootURL = GetRootPathWithHashSeparator( RootURL );
      // new Uri requires StaticRootURL to be absolute; a relative root URL makes this constructor
      // throw.
      StaticRootPath = new Uri( StaticRootURL ).LocalPath;
      PollTimeout = Application.PollTimeOut;

      // Pre-encodes a one-message Pull list once; the static GetTransformedMessages clears the
      // temporary list after encoding it.
      PullMessageList = GetTransformedMessages( new MessageList() { Message.Pull() } );
    }

    void SetModeFromStartupInfo( SessionStartupInfo info )
    {
      UserAgent = info.UserAgent;
      Host = info.Host;
      // HostName drops any port so it can be used as a key in GetThemeStyleSheet.
      HostName = StripHostName( Host );
    }

    string Host;
    string HostName;

    static string StripHostName( string host )
    {
      if ( host == null )
        return null;

      // Cuts at the first colon, for example "localhost:5000" becomes "localhost".
      int p = host.IndexOf( ":" );
      return p >= 0 ? host.Substring( 0, p ) : host;
    }

    string _AppNameOnClient;

    /// <summary>
    /// Created by the first Enqueue and compared against in IsInWorkerThread.
    /// </summary>
    Thread _WorkerThread = null;

    private void StartWorkerThread()
    {
      try
      {
        // The thread name carries the session Id and Hash so that traces can be matched to the
        // session.
        _WorkerThread = Tools.StartBackgroundThread( $"sessionworker {Id}.{Hash}", CommandLoop );
      }
      catch ( Exception ex )
      {
        Trace.WriteLine( $"session {Id}.{Hash} start workerthread error: {ex}" );
        // Rethrows to the Enqueue caller; _WorkerThread stays null, so the next Enqueue tries to
        // start the thread again.
        throw;
      }
    }

    DateTime _CommandStartTime;
    int _NonUserCommandCount = 0;

    /// <summary>
    /// Active only in debug builds with DoLogCommandTime; each call appends the label and the
    /// milliseconds elapsed since _CommandStartTime, and a null label flushes the line.
    /// </summary>
    void LogCommandTime( string info )
    {
      if ( Application.IsDebug && DoLogCommandTime )
      {
        if ( info == null )
        {
          Trace.WriteLine( "commandtime " + _CommandTimeInfo );
          _CommandTimeInfo = string.Empty;
          return;
        }

        int ms = ( int )( ( DateTime.UtcNow - _CommandStartTime ).TotalMilliseconds );
        _CommandTimeInfo += $"{info}:{ms}  ";
      }
    }

    void CommandLoop()
    {
      WireThreadInstance();

      SetThreadCulture( false );
      try
      {
        while ( _Running )
        {
          SetThreadCulture( true ); // make sure other threads cannot override us

          // Blocks until a command arrives; it yields null for commands dropped by the version
          // check, and Execute ignores null.
          Command cmd = Dequeue();

          if ( Application.IsDebug )
          {
            _CommandStartTime = DateTime.UtcNow;
          }

          if ( Session<T>.DebugCommands )
          {
            Trace.WriteLine( "dequeue " + ( cmd?.ToString() ?? "<null>" ) );
          }

          try
          {
            // A failing command is logged and the loop continues. A runaway-limit exception thrown
            // inside Dequeue is outside this try, so it ends the loop and disposes the session.
            Execute( cmd );
          }
          catch ( Exception ex )
          {
            LogException( ex, "error in commandloop on execute" );
          }

          // The queue is checked only after each command, so a burst of queued commands is
          // executed before any render or sync.
          if ( IsQueueEmpty() )
          {
            // A pending refresh becomes one more refresh command; executing it runs
            // HandleRefreshAndResync, which sets SyncNeeded, and the next pass with an empty queue
            // takes the sync branch.
            if ( NeedsRefresh )
            {
              Enqueue( Command.DoRefresh() );
            }
            else
            {

              lock ( _LockObject )
              {
                try
                {
                  Synchronize();
                }
                finally
                {
                  // wakes up the main thread after the first command so renderimage will quickly return. the bitmap will used in a refresh
                  Monitor.Pulse( _LockObject );
                }
              }
            }
          }
        }
      }
      catch ( Exception ex )
      {
        LogException( ex, "error in commandloop" );
      }
      finally
      {
        // Reached when _Running turns false or on an unhandled error, so the adapter is always
        // disposed when the worker ends.
        Dispose();
      }
    }

    bool IsQueueEmpty()
    {
      lock ( _CommandQueue )
      {
        // Also reports "empty" once the session stops running, so that a stopping loop queues no
        // further refresh.
        return _CommandQueue.Count <= 0 || !_Running;
      }
    }

    private void Enqueue( Command cmd )
    {
      lock ( _CommandQueue )
      {
        // Starting the worker under the queue lock ensures that concurrent first calls create only
        // one thread.
        if ( _WorkerThread == null )
          StartWorkerThread();

        if ( _CommandQueue.Count <= 0 )
        {
          // Pulsing before the add is enough: the waiting worker can only reacquire the lock after
          // this block releases it, and by then the command is in the queue.
          Monitor.Pulse( _CommandQueue );
        }

        if ( cmd.Version == 0 )
        {
          // An unversioned command is stamped with the current minimum. It passes now, but it is
          // dropped at dequeue if CancelPendingCommands raises the minimum first.
          cmd.Version = MinVersionForCommands;
        }

        _CommandQueue.Enqueue( cmd );
      }
    }

    /// <summary>
    /// Runs under the queue lock from Dequeue. User commands reset the count, while the window is
    /// restarted only by the first non-user command after it expires.
    /// </summary>
    void CheckForRunawayNonUserCommands( Command cmd )
    {
      if ( cmd == null )
      {
        return;
      }

      if ( cmd.UserInitiated )
      {
        // reset count if we are seeing a user command.
        // (user commands come from a user clicking, keypresses and not bots filling in edit boxes.)
        _NonUserCommandCount = 0;
        return;
      }

      DateTime now = DateTime.UtcNow;
      // The command that opens a new window is not counted; with the default limit of 1000, the
      // 1002nd non-user command inside one 5000 ms window, opener included, trips the check.
      if ( now > NextResetMaxNonUserCommandCount )
      {
        NextResetMaxNonUserCommandCount = now.AddMilliseconds( MaxNonUserCommandTimespan );
        _NonUserCommandCount = 0;
        return;
      }

      // check count of non user commands
      if ( ++_NonUserCommandCount > MaxNonUserCommandCount )
      {
        // Drops everything still queued before the exception ends the command loop.
        _CommandQueue.Clear(); // try to break system wide infinite loop
        throw new Exception( "max non user command count exceeded on " + cmd.ToString() );
      }
    }

    Command Dequeue()
    {
      lock ( _CommandQueue )
      {
        if ( _CommandQueue.Count <= 0 )
        {
          // Waits once; a pulse from Enqueue arrives after the command has been added, and Dispose
          // and Terminate also pulse to wake the worker.
          Monitor.Wait( _CommandQueue );
        }

        Command cmd = _CommandQueue.Dequeue();
        if ( cmd != null )
        {
          // The version filter runs before the runaway check, so cancelled commands do not count
          // toward the limit.
          if ( cmd.Version < MinVersionForCommands )
          {
            Trace.WriteLine( $"ignore command {cmd.Name} with version {cmd.Version} < {MinVersionForCommands}" );
            return null;
          }

          CheckForRunawayNonUserCommands( cmd );
        }

        return cmd;
      }
    }

    /// <summary>
    /// Commands that are already in the queue are canceled. (This is used when we know commands are being processed that are superseeded by events.)
    /// </summary>
    public void CancelPendingCommands()
    {
      lock ( _CommandQueue )
      {
        // Every queued command stamped with a version at or below the current DOM version is now
        // dropped when dequeued.
        MinVersionForCommands = Adapter.DOMVersion + 1;
      }
    }

    bool IsInWorkerThread
    {
      get { return Thread.CurrentThread == _WorkerThread; }
    }

    public override void SendCommand( Command cmd )
    {
      // Null commands are ignored instead of reaching the queue.
      if ( cmd == null )
      {
        return;
      }

      Enqueue( cmd );
    }

    HTMLAdapter _Adapter;
    public HTMLAdapter Adapter
    {
      get
      {
        // Created lazily on first access, so every reader, including Dispose, gets an instance.
        return _Adapter ??= CreateHtmlAdapter();
      }
    }

    HTMLAdapter CreateHtmlAdapter()
    {
      var ua = UserAgent;

      // A user agent matching only the first token, and not the second, is treated as the browser
      // whose input autocapitalization is left off.
      bool isSafariUserAgent = ua != null && ua.Contains( @"Safari" ) && !ua.Contains( @"Chrome" );

      // these settings have been moved from session settings into here, since they are browser specific
      var a = new HTMLAdapter( true );
      a.AutoCapitalization = !isSafariUserAgent;
      return a;
    }

    protected override void ResetSession()
    {
      lock ( _LockObject )
      {
        // Held under _LockObject so that no sync interleaves. Clearing _AppNameOnClient makes the
        // next SyncRemote send the appname variable again.
        base.ResetSession();

        _AppNameOnClient = null;
        Adapter.ResetClient();
      }
    }

    void Dispatch( Command cmd )
    {
      // Unnamed commands are skipped. Handler exceptions are logged, and OnCommand's result is not
      // used here; Execute reads cmd.Refresh afterwards instead.
      if ( cmd.Name == null )
        return;

      try
      {
        OnCommand( cmd );
      }
      catch ( Exception ex )
      {
        LogException( ex, "error in dispatch" );
      }
    }

    public VNode[] CurrentFocusPath { get; private set; }

    /// <summary>
    /// Returns true when a case fully handled the command. Handlers that want a render either call
    /// Refresh or set cmd.Refresh, which Execute checks after dispatch.
    /// </summary>
    public virtual bool OnCommand( Command cmd )
    {
      switch ( cmd.Name )
      {
        case "rightclick":
          return HandleRightClick( cmd );

        case "resize":
          return HandleResize( cmd );

        case "runapp":
          return HandleRunApp( cmd );

        case "stylesloaded":
          Trace.WriteLine( $"styles loaded for id {cmd.Data} in {this}" );
          // HandleRefreshAndResync installs the render root only once StylesInitialized or
          // predefined styles allow it, so this flag plus Refresh makes the first real render
          // happen.
          StylesInitialized = true;
          Refresh();
          return true;

        case "userfunction":
          cmd.ExecUserFunction();
          return true;

        case "refresh":
          // Nothing to do here: Execute already applied the command's refresh flag before
          // dispatch.
          return true;

        case "resetinput":
          AddMessage( new Message( "resetinput" ) );
          return true;

        case "responsefromurl":
          HandleResponseFromUrl( cmd.Data as Command.ResponseFromUrlData );
          return true;

        case "loadedjs":
          HandleLoadedJS( cmd.Data as string );
          return true;

        case "keydown":
          {
            VNode[] nodepath = cmd.NodePath;
            // The pattern both binds the last node and requires it to be non-null, so an empty or
            // missing path skips key handling.
            if ( nodepath?.LastOrDefault() is var lastnode && lastnode != null )
            {
              // Return and Space are tried as clicks first; only when that does nothing are OnKey
              // handlers offered the key.
              if ( HandleKey( nodepath, cmd.Key ) )
              {
                return true;
              }

              KeyInfo keyinfo = new KeyInfo() { Key = cmd.Key, Down = true };
              // Walks from the innermost node outward and stops at the first handler that sets
              // Handled; the refresh is requested through the command flag.
              foreach ( VNode n in Enumerable.Reverse( cmd.NodePath ).Where( n => n.OnKey != null ) )
              {
                n.OnKey?.Invoke( keyinfo );
                if ( keyinfo.Handled )
                {
                  cmd.Refresh = true;
                  return true;
                }
              }
            }
          }
          break;

        case "focus":
          CurrentFocusPath = FocusManager.HandleFocus( cmd, CurrentFocusPath, out bool hasFocused );
          // A render is requested only when FocusManager reports that focus actually moved.
          if ( hasFocused )
          {
            Refresh();
          }
          break;

        case "click":
          if ( HandleClick( cmd ) )
          {
            return true;
          }
          break;

        case Command.Names.Doubleclick:
          // Double-click takes the innermost click target that has an OnDoubleClick handler; other
          // targets are not informed.
          if ( GetClickTargets( cmd.NodePath ).FirstOrDefault( t => t.OnDoubleClick != null ) is VNode doubleclicked )
          {
            ExecHandlerFunc( doubleclicked.OnDoubleClick, cmd.Key );
            Refresh();
            return true;
          }
          break;

        case "textchanged":
          if ( HandleTextChanged( cmd ) )
          {
            return true;
          }
          break;

        case "ondata":
          if ( HandleOnData( cmd ) )
          {
            return true;
          }
          break;

        case "uploadfile":
        // Both upload phases share one handler, which picks the manager callback from the command
        // name.
        case "uploadstart":
          if ( HandleUpload( cmd ) )
          {
            return true;
          }
          break;

        case "draginfo":
        case "dragdrop":
          HandleDragCommand( cmd );
          return true;
      }

      return false;
    }

    /// <summary>
    /// Returns false only when the command has no node. Otherwise it refreshes and returns true
    /// even if the callback threw, because the error is only traced.
    /// </summary>
    private bool HandleUpload( Command cmd )
    {
      var node = cmd.Node;
      if ( node == null )
      {
        return false;
      }

      try
      {
        var fileUpload = cmd.Data as ALBELOR.UI.Web.FileUpload;
        if ( node.Object is FileUploadManager manager )
        {
          // "uploadstart" selects OnStart and every other name routed here selects OnFinish; the
          // data is null when it is not a FileUpload.
          var handlerFunc = cmd.Name == "uploadstart" ? manager.OnStart : manager.OnFinish;
          if ( handlerFunc != null )
          {
            handlerFunc.Invoke( fileUpload );
          }
        }
      }
      catch ( Exception ex )
      {
        Trace.WriteLine( "error handling " + cmd.Name + ": " + ex.Message );
      }

      Refresh();
      return true;
    }

    /// <summary>
    /// Hands the command to the node; exceptions are traced, no refresh is requested, and any
    /// command with a node counts as handled.
    /// </summary>
    static bool HandleTextChanged( Command cmd )
    {
      var node = cmd.Node;
      if ( node == null )
      {
        return false;
      }

      try
      {
        node.HandleTextChanged( cmd );
      }
      catch ( Exception ex )
      {
        Trace.WriteLine( "error handling textchanged: " + ex.Message );
      }

      return true;
    }

    /// <summary>
    /// Always reports the command as handled; the refresh is skipped only when the node's input
    /// mode carries NoRefresh.
    /// </summary>
    bool HandleOnData( Command cmd )
    {
      try
      {
        var node = cmd.Node;
        if ( node != null )
        {
          // these messages are solicited from the client

          // handler code reads data from stream and sets ondata. eg see VFileDrop
          node.OnData?.Invoke( cmd.CustomData );

          if ( !node.InputMode.HasFlag( InputMode.NoRefresh ) )
          {
            cmd.Refresh = true;
          }
        }
      }
      catch ( Exception ex )
      {
        Trace.WriteLine( $"error handling ondata: {ex.Message}" );
      }

      return true;
    }

    /// <summary>
    /// Lazily yields click targets from the innermost path node outward; different nodes that
    /// resolve to the same target yield it once, and a null path yields nothing.
    /// </summary>
    static IEnumerable<VNode> GetClickTargets( VNode[] nodePath )
    {
      if ( nodePath == null )
      {
        yield break;
      }

      HashSet<VNode> visited = new HashSet<VNode>();
      foreach ( var cursor in Enumerable.Reverse( nodePath ) )
      {
        var target = cursor.GetSelfOrChildClickTarget();
        if ( target != null && visited.Add( target ) )
        {
          yield return target;
        }
      }
    }

    bool HandleClick( Command cmd )
    {
      try
      {
        // Innermost first: before any handler has run, every target may supply content or run its
        // click; after that, only targets that explicitly listen for clicks still receive one.
        var targets = GetClickTargets( cmd.NodePath );

        bool didclickhandler = false;
        bool didclick = false;
        foreach ( var target in targets )
        {
          if ( !didclickhandler )
          {
            if ( target.OnContent is Func<object> getOnContent )
            {
              // The produced content is cached under the command UID for a later data request; a
              // null result is cached as MimeContent.Empty so the request still finds an entry.
              AddCacheObject( cmd.UID.ToString(), getOnContent() ?? MimeContent.Empty );
              didclick = true;
            }

            // A target with only OnDoubleClick also ends the search, although ClickOnNode passes
            // its null OnClick, which ExecHandlerFunc treats as no action.
            if ( target.OnClick != null || target.OnDoubleClick != null )
            {
              ClickOnNode( target, cmd.Key );
              didclick = true;
              didclickhandler = true;
            }
          }
          else if ( target.ListenOnEvent?.Invoke( WantedEvent.OnClick ) ?? false )
          {
            ClickOnNode( target, cmd.Key );
            didclick = true;
          }

          if ( target.FocusMode == VNode.FocusModes.Self )
          {
            // Focus goes to the first self-focusing target, and the method returns at once, so
            // outer targets are skipped and Refresh is not called here.
            SetFocusTo( target );
            return true;
          }
        }

        if ( didclick )
        {
          Refresh();
        }

        return didclick;
      }
      catch ( Exception ex )
      {
        Trace.WriteLine( $"error handling click: {ex}" );
      }

      // Any exception while handling the click is traced and reported as not handled.
      return false;
    }

    private void ClickOnNode( VNode node, Keys key )
    {
      ExecHandlerFunc( node.OnClick, key );
    }

    /// <summary>
    /// Action forms run and return directly. Func forms yield a CommandAction whose command goes
    /// through Application.Bus, with OnSuccess after Send and OnError on any failure; null is a
    /// no-op and other types throw.
    /// </summary>
    virtual public void ExecHandlerFunc( object handler, Keys key )
    {
      KeyInfo keyinfo = new KeyInfo() { Key = key };

      CommandAction action;
      switch ( handler )
      {
        case Action<KeyInfo> cbkeyinfo:
          cbkeyinfo( keyinfo );
          return;

        case Action cb:
          cb();
          return;

        case Func<KeyInfo, CommandAction> funckeyinfo:
          action = funckeyinfo( keyinfo );
          break;

        case Func<CommandAction> func:
          action = func();
          break;

        case null:
          action = null;
          break;

        default:
          throw new Exception( $"unknown onclick handler type {handler?.GetType()}" );
      }

      if ( action?.Command != null )
      {
        try
        {
          // A missing bus is thrown inside the try, so it is reported to the action's OnError
          // callback instead of propagating.
          var bus = Application.Bus ?? throw new Exception( "missing bus in application.instance to send command" );
          bus.Send( action.Command );
          action.OnSuccess?.Invoke();
        }
        catch ( Exception ex )
        {
          action.OnError?.Invoke( ex );
        }
      }
    }

    /// <summary>
    /// Return prefers the innermost target's OnDoubleClick and falls back to OnClick; Space only
    /// uses OnClick. On failure it returns false, so keydown goes on to the OnKey handlers.
    /// </summary>
    protected virtual bool HandleKey( VNode[] nodePath, Keys key )
    {
      // execute click when space / enter occurs
      if ( key == Keys.Return || key == Keys.Space )
      {
        var target = GetClickTargets( nodePath ).FirstOrDefault();
        if ( target != null )
        {
          object onclick = key == Keys.Return ? target.OnDoubleClick : null;
          if ( onclick == null )
            onclick = target.OnClick;
          if ( onclick != null )
          {
            try
            {
              ExecHandlerFunc( onclick, key );
              Refresh();
              return true;
            }
            catch ( Exception ex )
            {
              Trace.WriteLine( "error executing key click/doubleclick: " + ex.Message );
            }
          }
        }
      }

      return false;
    }

    private void HandleDragCommand( Command cmd )
    {
      // The context is created on first use and then kept across commands, so drag items collected
      // earlier are still present when "dragdrop" arrives.
      if ( CurrentDragContext == null )
      {
        CurrentDragContext = new DragContext();
      }

      if ( cmd.Name == "dragdrop" )
      {
        CurrentDragContext.Drop();
      }
      else
      {
        CurrentDragContext.Drag( cmd.DragItems );
      }

      Refresh();
    }

    public string MachineName { get; set; }

    ClientEnvironment _ClientEnvironment;
    public ClientEnvironment ClientEnvironment
    {
      get => _ClientEnvironment;
      set
      {
        if ( _ClientEnvironment != value )
        {
          _ClientEnvironment = value;
        }
      }
    }

    public DragContext CurrentDragContext = null;

    public static string DefaultOpenReplayID
    {
      // An empty string, not null, is the fallback when the setting is absent, which HandleRunApp
      // treats as "no replay script".
      get => _DefaultOpenReplayID ?? Application.ArgumentOrSetting( "OpenReplayID", string.Empty );
    }
    /// <summary>
    /// Subclasses can override this to supply a per-session id; otherwise the static default is
    /// used.
    /// </summary>
    public virtual string OpenReplayID => DefaultOpenReplayID;
    /// <summary>
    /// Script template for the session-replay client; HandleRunApp substitutes the ${OPENREPLAYID}
    /// placeholder before sending it through RunJS.
    /// </summary>
    private const string OpenReplayCode = @"
  var initOpts = {
    projectKey: ""${OPENREPLAYID}"",
    ingestPoint: ""https://or.replay-ingest.example/ingest"",
    defaultInputMode: 0,
    obscureTextNumbers: false,
    obscureTextEmails: false,
  };
  var startOpts = { userID: """" };
  (function(A,s,a,y,e,r){
    r=window.OpenReplay=[e,r,y,[s-1, e]];
    s=document.createElement('script');s.src=A;s.async=!a;
    document.getElementsByTagName('head')[0].appendChild(s);
    r.start=function(v){r.push([0])};
    r.stop=function(v){r.push([1])};
    r.setUserID=function(id){r.push([2,id])};
    r.setUserAnonymousID=function(id){r.push([3,id])};
    r.setMetadata=function(k,v){r.push([4,k,v])};
    r.event=function(k,p,i){r.push([5,k,p,i])};
    r.issue=function(k,p){r.push([6,k,p])};
    r.isActive=function(){return false};
    r.getSessionToken=function(){};
  })(""//static.openreplay.com/4.1.0/openreplay.js"",1,0,initOpts,startOpts);";

    /// <summary>
    /// Marks a refresh, then builds client state in message order: base CSS, subclass start code,
    /// app container HTML, theme or session CSS, icons, client variables, timeouts and the optional
    /// replay script. It returns false, and the render is driven by cmd.Refresh.
    /// </summary>
    bool HandleRunApp( Command cmd )
    {
      Refresh();
      cmd.Refresh = true;

      // An override culture from the startup info takes precedence over the reported one; with
      // neither, the session culture is left unchanged.
      var culture = StartupInfo.CultureOverride ?? StartupInfo.Culture;
      if ( culture != null )
      {
        Culture = culture;
      }

      string machineId = StartupInfo.MachineID;
      // Without a client-supplied id a new GUID is generated and sent to the client as the
      // "machineid" variable.
      if ( string.IsNullOrEmpty( machineId ) )
      {
        machineId = Guid.NewGuid().ToString();
        SetVarOnClient( "machineid", machineId );
      }

      // A configured machineId replaces both the client's id and a generated one, though a
      // generated id has already been queued for the client.
      string defaultmachineid = Application.ArgumentOrSetting( "machineId" );
      if ( !string.IsNullOrEmpty( defaultmachineid ) )
      {
        machineId = defaultmachineid;
      }

      StartupInfo.MachineID = machineId;


      string machineName = Application.ArgumentOrSetting( "machineName" );
      // The machine name falls back to the machine id when no name is configured.
      _ClientEnvironment = new ClientEnvironment() { MachineId = machineId,  MachineName = string.IsNullOrEmpty( machineName ) ? machineId : machineName };

      AddMessage( Message.SetCSS( GetInitialEmbedCSS(), HTMLAdapter.ALBELORClientNamespace + "Base" ) );

      OnRunApp();

      // OnRunApp runs first, so any messages it queues precede the container HTML in the outgoing
      // list.
      AddMessage( Message.SetHTML( "appcontainer", String.Empty, HTMLAdapter.GetInitialEmbeddedHtml() ) );

      RefreshCSS();

      LoadIcons();

      // The self-assignment runs the setter so the current flag is sent to the newly started
      // client.
      IgnoreMouseWheel = IgnoreMouseWheel;

      if ( Application.IsDebug )
      {
        SetVarOnClient( "debug", "true" );
      }

      AddMessage( Message.CommandTimeout( Application.CommandTimeout ) );
      AddMessage( Message.PollTimeout( PollTimeout ) );
      AddMessage( Message.PingInterval( Application.PingInterval ) );

      string openreplayid = OpenReplayID;
      if ( !string.IsNullOrEmpty( openreplayid ) )
      {
        RunJS( OpenReplayCode.Replace( "${OPENREPLAYID}", openreplayid ) );
      }

      // Returning false does not skip the render, because cmd.Refresh was already set above.
      return false;
    }

    void LoadIcons()
    {
      var iconsHTML = GetIconsHtml();
      // Subclasses can return null from GetIconsHtml to send no icon markup at all.
      if ( iconsHTML != null )
      {
        AddMessage( Message.SetHTML( "id", HTMLAdapter.ALBELORClientNamespace + "icon",  iconsHTML ) );
      }
    }

    protected virtual void OnRunApp()
    {
    }

    public string GetInitialEmbedCSS()
    {
      return HTMLAdapter.GetInitialEmbeddedCSS( StaticRootURL, false );
    }

    /// <summary>
    /// With themes on, reassigning Theme reruns its setter, which sends the rem message and the
    /// theme stylesheet; without themes, the rem message, the session CSS and the custom sheets are
    /// sent instead.
    /// </summary>
    public void RefreshCSS()
    {
      if ( UseThemes )
      {
        Theme = Theme;
      }
      else
      {
        LoadRemPixelViaBody();
        LoadSessionCSS();
      }
      NotifyClient();
    }

    public override void OnHotReload()
    {
      // The CSS is resent first; the refresh is queued as a command so the render happens on the
      // worker thread.
      base.OnHotReload();

      RefreshCSS();
      SendRefreshCommand();
    }

    private void SetVarOnClient( string name, string val )
    {
      AddMessage( Message.SetVar( name, val ) );
    }

    /// <summary>
    /// A resize only recomputes and resends CSS and returns false.
    /// </summary>
    bool HandleResize( Command a )
    {
      RefreshCSS();
      return false;
    }

    bool HandleRightClick( Command cmd )
    {
      // Active only in debug builds; holding Control additionally asks VNode.BreakOn to break into
      // the debugger.
      if ( !Application.IsDebug )
        return false;

      switch ( cmd.Key )
      {
        case Keys.Control:
          VSIDESyncSource( cmd.NodePath, true );
          break;

        default:
          VSIDESyncSource( cmd.NodePath, false );
          break;
      }

      return true;
    }

    string GetCommandTextInfo( Command cmd )
    {
      string info = cmd.Text;
      if ( info == null )
        info = string.Empty;

      // Truncates long text, so a 250-character text becomes 100 characters plus "...", and null
      // becomes empty.
      if ( info.Length > 100 )
        info = info.Substring( 0, 100 ) + "...";
      return info;
    }

    public delegate void LogCommandEvent( Command cmd );
    public event LogCommandEvent LogCommand;

    /// <summary>
    /// Order matters: resync flag, adapter handling, log event, refresh flag, dispatch, refresh
    /// flag again, then render/resync handling.
    /// </summary>
    protected virtual void Execute( Command cmd )
    {
      if ( cmd == null || cmd.Name == null )
      {
        return;
      }

      // Overwritten on every command, so a command without Resync clears a resync requested
      // earlier.
      NeedsResync = cmd.Resync;

      // Commands the adapter consumes end here, skipping logging, dispatch and render handling.
      if ( Adapter?.HandleCommand( cmd ) ?? false )
      {
        return;
      }

      if ( LogCommand != null )
      {
        LogCommand( cmd );
      }

      if ( cmd.Refresh )
      {
        _NeedsRefresh = true;
      }

      LogCommandTime( "before dispatch" );

      bool uselogcommandtime = Application.LogCommandTime >= 0;
      if ( uselogcommandtime )
      {
        // get command execution time
        StopWatch.Restart();
      }

      Dispatch( cmd );
      // Checked again because handlers such as keydown and ondata set cmd.Refresh during dispatch.
      if ( cmd.Refresh )
      {
        _NeedsRefresh = true;
      }

      if ( uselogcommandtime )
      {
        StopWatch.Stop();
      }

      LogCommandTime( "after dispatch" );
      HandleRefreshAndResync();

      LogCommandTime( "execute done" );
      LogCommandTime( null );
    }

    /// <summary>
    /// assures that old commands are canceled and render is called again to re-populate the DOM objects
    /// </summary>
    private void HandleRefreshAndResync()
    {
      // Both flags are cleared through their setters; assigning false sends no notification.
      if ( !NeedsRefresh && !NeedsResync )
      {
        // nothing to do
        return;
      }

      lock ( _LockObject )
      {
        try
        {
          // assert a regeneration
          bool doRefresh = NeedsRefresh;
          NeedsRefresh = false;
          NeedsResync = false;
          try
          {
            // Node ids restart from the beginning before every refresh or resync.
            VNode.ResetID();
            if ( doRefresh )
            {
              // Nothing is rendered here: this sets the render root once and clears the adapter's
              // current node, and SyncNeeded makes the next Synchronize run SyncRemote.
              if ( StylesInitialized || Application.UsePredefinedStyles )
              {
                var adapter = Adapter;
                if ( adapter.RenderRoot == null )
                {
                  adapter.RenderRoot = Render;
                }

                adapter.CurrentNode = null;
              }
            }
          }
          catch
          {
            throw;
          }

          // Set even for a resync-only pass and even when styles are not yet ready.
          SyncNeeded = true;
        }
        catch ( Exception ex )
        {
          LogException( ex, "error in render part of execute" );
        }
      }
    }

    /// <summary>
    /// Called at the end of each SyncRemote. If a delay is pending it either wakes the existing
    /// timer thread or starts one on the thread pool.
    /// </summary>
    private void HandleAutoRefresh()
    {
      lock ( RefreshTimerLock )
      {
        if ( RefreshInMilliseconds <= 0 )
        {
          return;
        }

        if ( RefreshTimerThreadRunning )
        {
          // try wake up thread
          Monitor.Pulse( RefreshTimerLock );
          return;
        }

        Trace.WriteLine( $"{this} starting new refresh timer thread with {RefreshInMilliseconds}ms" );

        RefreshTimerThreadRunning = true;
        ThreadPool.QueueUserWorkItem( _ =>
        {
          Trace.WriteLine( $"{this} refresh timer thread started with {RefreshInMilliseconds}ms" );

          lock ( RefreshTimerLock )
          {
            while ( true )
            {
              // Takes the pending delay and resets it, so each request is used once; with none
              // pending, the thread idles for the cooldown timeout.
              int refreshMillis = RefreshInMilliseconds;
              RefreshInMilliseconds = 0;

              // Monitor.Wait returns false on timeout, so long_wait is true when the full delay
              // elapsed without a pulse.
              bool long_wait = !Monitor.Wait(
                RefreshTimerLock, refreshMillis == 0 ? RefreshTimerThreadCooldownTimeout : refreshMillis );

              if ( long_wait )
              {
                // stop thread after long wait
                if ( refreshMillis == 0 && RefreshInMilliseconds <= 0 )
                {
                  break;
                }

                // off the worker thread: a command wakes it to render
                SendRefreshCommand();
              }
            }

            Trace.WriteLine( $"{this} refresh timer thread shutdown, next val {RefreshInMilliseconds}ms" );
            RefreshTimerThreadRunning = false;
          }
        } );
      }
    }

    /// <summary>
    /// Incremented before use, so the first response id is 1.
    /// </summary>
    private int ResponseActionId = 0;

    public void SendRefreshCommand()
    {
      // Goes through SendCommand so the render runs on the worker thread rather than on the
      // caller's thread.
      SendCommand( new Command( "refresh", true ) );
    }

    public override IMimeContent GetContent( int id )
    {
      // A Hashtable returns null for an unknown key, so an unknown id yields null.
      return ( IMimeContent )ContentCache[ id ];
    }

    object LastState;
    int LastHistoryStateId;

    /// <summary>
    /// Under the lock it purges expired entries, finds the key, and adds obj only when the key is
    /// missing. An existing entry keeps its object and only gets its expiry renewed.
    /// </summary>
    private object GetOrUpdateCachedObject( string key, object obj = null, TimeSpan expiry = default )
    {
      lock ( _ObjectCache )
      {
        DateTime now = DateTime.UtcNow;
        int countbefore = _ObjectCache.Count;
        _ObjectCache.RemoveAll( e => e.Expires < now );
        bool signal = _ObjectCache.Count != countbefore;

        ObjectCacheEntry entry = _ObjectCache.FirstOrDefault( e => e.Key == key );
        if ( entry == null && obj != null )
        {
          entry = new ObjectCacheEntry() { Key = key, Object = obj };
          _ObjectCache.Add( entry );
          signal = true;
        }

        if ( signal )
        {
          // Waiters in GetCacheObject are woken whenever an entry was added or purged, so they
          // recheck for their key.
          Monitor.PulseAll( _ObjectCache );
        }

        if ( entry != null )
        {
          entry.Touch( expiry, now );
          return entry.Object;
        }
      }

      return null;
    }

    public string CacheObjectAndGetContentUrl( object obj, bool forceNewKey = false )
    {
      string cacheobjectkey = null;
      lock ( _ObjectCache )
      {
        if ( !forceNewKey )
        {
          // Matching uses reference equality, so the same instance reuses its key and URL unless
          // forceNewKey is set.
          ObjectCacheEntry entry = _ObjectCache.FirstOrDefault( e => e.Object == obj );
          if ( entry != null )
          {
            entry.Touch();
            cacheobjectkey = entry.Key;
          }
        }

        if ( cacheobjectkey == null )
        {
          cacheobjectkey = Guid.NewGuid().ToString();
          AddCacheObject( cacheobjectkey, obj );
        }
      }

      // The key is returned as a query parameter; HandleData reads it back as "uid".
      return $"{RootURL}data/?uid={cacheobjectkey}";
    }

    private void AddCacheObject( string key, object obj )
    {
      GetOrUpdateCachedObject( key, obj );
    }

    // get and remove from cache
    private object GetCacheObject( string key )
    {
      // Lookups wait up to 30 seconds for the key to appear, which covers a data request that
      // arrives before the command that caches the content.
      DateTime toRemove = DateTime.UtcNow.AddSeconds( 30 );

      object foundobj;

      lock ( _ObjectCache )
      {
        while ( true )
        {
          // A hit renews the entry's expiry and leaves it cached, so a second request for the same
          // uid also finds it.
          foundobj = GetOrUpdateCachedObject( key );
          if ( foundobj != null )
          {
            return foundobj;
          }

          TimeSpan waitTime = toRemove - DateTime.UtcNow;
          if ( waitTime.TotalSeconds < 0 )
          {
            return null;
          }
          // Monitor.Wait releases the lock while waiting, letting other threads add entries and
          // pulse.
          Monitor.Wait( _ObjectCache, waitTime );
        }
      }
    }

    protected override HttpResponse HandleData( HttpRequest request )
    {
      object data = null;
      // The uid comes from the request's header action values; an unknown or timed-out uid returns
      // null.
      string uid = request.HeaderAction[ "uid" ];
      data = GetCacheObject( uid );

      if ( data == null )
      {
        return null;
      }

      HttpResponse response = new HttpResponse();
      if ( data is IMimeContent mimecontent )
      {
        if ( String.IsNullOrEmpty( request.FileName ) )
        {
          // hack: adding content name (because some chrome version have a problem determining the filename when downloading a pdf)
          string contentname = mimecontent.SaveAsName;
          if ( string.IsNullOrEmpty( contentname ) )
            contentname = "content";
          // A request without a file name is redirected once to the same URL with the encoded save
          // name inserted, e.g. "/data/?uid=k" becomes "/data/report.pdf?uid=k"; the second
          // request carries a file name and receives the content.
          string url = request.FullRequestLine.Replace( "/?", "/" + WebUtility.UrlEncode( contentname ) + "?" );
          response.RedirectURL = url;
        }
        else
        {
          response.AddMimeContent( request, mimecontent );
        }
      }
      else if ( data is Uri url )
      {
        response.RedirectURL = url.ToString();
      }
      else if ( data is string urlstr )
      {
        // Uri and string entries both become redirects; any other object type gives an empty
        // response.
        response.RedirectURL = urlstr;
      }

      return response;
    }

    public void SendToClient( string name, object data )
    {
      SendToClient( new Command( name ) { Data = data } );
    }

    /// <summary>
    /// Lists are unpacked recursively; a string becomes a command of that name with no data; types
    /// that match no case are silently ignored.
    /// </summary>
    public void SendToClient( object result )
    {
      if ( result is IList results )
      {
        foreach ( object res in results )
        {
          SendToClient( res );
        }
      }
      else if ( result is Command cmd )
      {
        AddMessage( Message.Command( cmd ) );
      }
      else if ( result is string str )
      {
        SendToClient( str, null );
      }
      else if ( result is IMimeContent mimecontent )
      {
        SendMimeContent( mimecontent );
      }
    }

    /// <summary>
    /// The default path is a download page, e.g. id 7 gives "download.7.htm". Video on mobile
    /// agents and show-in-browser content use ContentPath and navigate to it, and other video
    /// navigates to the download page.
    /// </summary>
    private void SendMimeContent( IMimeContent mimecontent )
    {
      int id = AddMimeContent( mimecontent );

      string path = "download." + ( id ).ToString() + ".htm";

      if ( MimeTypeMapper.IsVideo( mimecontent.MimeType ) )
      {
        if ( HTMLAdapter.IsAndroid( UserAgent ) || HTMLAdapter.IsiPhoneOS( UserAgent ) )
        {
          path = ContentPath( id, mimecontent.SaveAsName );
        }
        GotoUrl( path );
      }
      else if ( mimecontent.ShowInBrowser )
      {
        path = ContentPath( id, mimecontent.SaveAsName );
        GotoUrl( path );
      }
      else
        OpenUrl( path, mimecontent.SaveAsName );
    }


    public int AddMimeContent( IMimeContent mimecontent )
    {
      int id;
      lock ( _LockObject )
      {
        // Ids only grow and are assigned under _LockObject, so concurrent callers never share one.
        id = NextContentCacheId++;
        ContentCache.Add( id, mimecontent );
      }
      return id;
    }

    public void OpenUrl( string url, string saveAsName = null )
    {
      AddMessage( Message.OpenUrl( url, saveAsName ) );
    }

    public void GotoUrl( string url )
    {
      AddMessage( Message.GotoUrl( url ) );
    }

    // Get the content of a URL from the server and return it to the client, regardless of cross site request policies
    public void GetFromUrl( string url, System.Action<string> responseAction )
    {
      AddMessage( Message.GetFromUrl( AddResponseAction( responseAction ), url ) );
    }

    /// <summary>
    /// The callback is stored before the message is queued, so a response can always find it.
    /// </summary>
    private int AddResponseAction( System.Action<string> responseAction )
    {
      int result;
      lock ( ResponseActions )
      {
        result = ++ResponseActionId;
        ResponseActions.Add( result, responseAction );
      }

      return result;
    }

    void HandleResponseFromUrl( Command.ResponseFromUrlData urlResponse )
    {
      System.Action<string> responseAction;

      int actionId;
      lock ( ResponseActions )
      {
        // An unparsable transaction id leaves actionId at 0, which no callback has since ids start
        // at 1, so the mismatch is only traced.
        int.TryParse( urlResponse.TransactionID, out actionId );
        if ( ResponseActions.TryGetValue( actionId, out responseAction ) )
        {
          // Removal makes each callback run at most once.
          ResponseActions.Remove( actionId );
        }
      }

      try
      {
        if ( responseAction == null )
        {
          Trace.WriteLine( "cannot find responseaction for id " + actionId );
          return;
        }

        // Invoked outside the lock so that the callback can issue another GetFromUrl.
        responseAction( urlResponse.Response );
      }
      catch ( Exception ex )
      {
        Trace.WriteLine( "error handling response: " + ex.Message );
      }
    }

    public void LaunchCamera( string id )
    {
      AddMessage( Message.LaunchCamera( id ) );
    }

    public void NFCTagWrite( string text )
    {
      AddMessage( Message.NFCTagWrite( text ) );
    }

    public void BTDiscover()
    {
      AddMessage( Message.BTDiscover() );
    }

    public void BTConnect( BluetoothInfo device )
    {
      AddMessage( Message.BTConnect( device.Address ) );
    }

    public void BTDisconnect( BluetoothInfo device )
    {
      AddMessage( Message.BTDisconnect( device.Address ) );
    }

    public void RegisterJSFunc( JSFunc jsfunc )
    {
      this.Adapter.RegisterJSFunc( jsfunc );
    }

    public void RunJS( string code )
    {
      // Empty code is skipped, which lets SyncRemote pass possibly empty before/after scripts
      // unconditionally.
      if ( !string.IsNullOrEmpty( code ) )
      {
        AddMessage( Message.RunJS( code ) );
      }
    }

    public void CallJS( object key, string methodName, object data = null )
    {
      // Elements are found by key in the adapter's DOM; a key that is not rendered sends nothing.
      string path = Adapter.DOM.GetElementByKey( key )?.Path;
      if ( path != null )
      {
        // The path and method name are inserted into the script as given; the data becomes the
        // single call argument, and null data gives an empty argument list.
        RunJS( $@"(function () {{
    var elem = GetElementByPath( '{path}' );
    elem.{methodName}( {SerializeDataToJS( data )} );
}}) ()" );
      }
    }

    public static string SerializeDataToJS( object data )
    {
      if ( data != null )
      {
        return JsonConvert.SerializeObject( data, JSSerializerOptions );
      }

      return string.Empty;
    }

    /// <summary>
    /// The base returns null, which disables history tracking in SaveCurrentState.
    /// </summary>
    public virtual object CurrentState => null;

    private void SetHash( string hash )
    {
      AddMessage( Message.SetHash( hash ) );
    }

    public void HistoryBack()
    {
      AddMessage( Message.HistoryBack() );
    }

    public void HistoryForward()
    {
      AddMessage( Message.HistoryForward() );
    }

    List<HistoryState> _History = new List<HistoryState>();
    public int MaxHistoryLength = 1024;

    /// <summary>
    /// Linear search; ids trimmed from the front of the history return null.
    /// </summary>
    HistoryState HistoryStateById( int id )
    {
      lock ( _History )
      {
        return _History.FirstOrDefault( h => h.Id == id );
      }
    }

    public void ClearHistory()
    {
      lock ( _History )
      {
        _History.Clear();
      }
    }

    /// <summary>
    /// Runs each time the queue drains, and adds an entry only when the state is non-null and
    /// differs from LastState by Equals.
    /// </summary>
    private void SaveCurrentState()
    {
      lock ( _History )
      {
        object state = CurrentState;
        if ( state != null && !CurrentState.Equals( LastState ) )
        {
          HistoryState laststate;
          laststate = new HistoryState()
          {
            Id = ++LastHistoryStateId,
            State = state
          };

          _History.Add( laststate );

          // cut off history if too long (clear out the first ones):
          int removecount = _History.Count - MaxHistoryLength;
          if ( removecount > 0 )
          {
            _History.RemoveRange( 0, removecount );
          }

          // The browser hash becomes the entry id, which HandleGotoHash maps back to the stored
          // state.
          SetHash( laststate.Id.ToString() );
          LastState = CurrentState;
        }
      }
    }

    public void RemoveState( object state )
    {
      lock ( _History )
      {
        // Removes every entry whose state is this same instance (reference comparison).
        _History.RemoveAll( h => h.State == state );
      }
    }

    protected override void HandleGotoHash( Command cmd, int hashval )
    {
      // Hash 0 leaves the command untouched; any other value rewrites it to "gotostate" carrying
      // the stored state, or null when the id is unknown.
      if ( hashval != 0 )
      {
        HistoryState histstate = HistoryStateById( hashval );

        var state = histstate == null ? null : histstate.State;
        // Setting LastState keeps the next SaveCurrentState from recording the restored state as a
        // new entry.
        LastState = state;
        cmd.Object = state;

        cmd.Name = "gotostate";
      }
    }

    private void Synchronize()
    {
      // History is recorded on every drained queue, even when there is nothing to sync.
      SaveCurrentState();

      if ( !SyncNeeded )
      {
        return;
      }

      lock ( _LockObject )
      {
        try
        {
          // The flag is cleared before SyncRemote, so a failed sync is logged and not retried
          // until the next refresh or resync.
          SyncNeeded = false;
          SyncRemote();
        }
        catch ( Exception ex )
        {
          LogException( ex, "error in synchronize" );
        }
      }
    }

    public void LogException( Exception ex, string msg )
    {
      // also log any inner exceptions
      if ( ex != null )
      {
        // Appends the exception and its immediate inner exception; deeper inner exceptions appear
        // only through the exceptions' own text.
        msg = msg + Environment.NewLine + ex;
        if ( ex.InnerException != null )
        {
          msg = msg + Environment.NewLine + "inner exception: " + ex.InnerException;
        }
      }

      if ( Logger != null )
      {
        // The session logger gets the message before the log-name and session prefixes are added;
        // the application log gets both prefixes.
        Logger.LogError( msg );

        if ( Logger.LogName != null )
          msg = "log:" + Logger.LogName + " " + msg;
      }

      msg = "session:" + Id + " " + msg;
      Application.LogError( msg );
    }

    private void SyncRemote()
    {
      HTMLAdapter adapter = Adapter;
      adapter.BuildCode();
      // The adapter builds its code before the JS is collected; the "before" script then runs
      // ahead of the DOM messages, and the "after" script runs after them.
      adapter.CollectJSCode( out string cmdjsbefore, out string cmdjsafter );

      RunJS( cmdjsbefore ); // island/container may have been removed from DOM in between
      // Passes whether any focus messages are queued, since FocusRemote adds those after the sync
      // messages.
      AddMessages( adapter.SyncRemote( FocusMessages.Count == 0 ) );

      // The app name is sent only when it differs from what the client last received; ResetSession
      // clears the record so that it is sent again.
      if ( _AppNameOnClient != AppName )
      {
        _AppNameOnClient = AppName;
        SetVarOnClient( "appname", _AppNameOnClient ?? string.Empty );
      }

      RunJS( cmdjsafter );

      FocusRemote();

      // Starts or wakes the delayed-refresh timer only after this sync's messages are queued.
      HandleAutoRefresh();
    }

    public void AddMessage( Message msg )
    {
      if ( msg == null )
        return;

      lock ( _Messages )
      {
        _Messages.Add( msg );
      }

      // Only immediate messages wake the client right away; others go out with the next poll.
      if ( msg.Immediate )
      {
        NotifyClient();
      }
    }

    public void AddOrReplaceMessage( Message msg, Predicate<Message> matches = null )
    {
      // By default a message replaces pending messages with the same name.
      matches ??= ( Message m ) => m.Name == msg.Name;
      lock ( _Messages )
      {
        int hadIdx = _Messages.FindIndex( matches );
        if ( hadIdx < 0 )
        {
          _Messages.Add( msg );
        }
        else
        {
          // All matches are removed and the new message takes the first match's position: [A, X1,
          // B, X2] becomes [A, Xnew, B].
          _Messages.RemoveAll( matches );
          _Messages.Insert( hadIdx, msg );
        }
      }
    }

    private void AddMessages( MessageList list )
    {
      lock ( _Messages )
      {
        // Appends without notifying the client, even for immediate messages.
        _Messages.AddRange( list );
      }
    }

    /// <summary>
    /// Stores factories rather than messages, so element paths are resolved against the DOM after
    /// SyncRemote has updated it.
    /// </summary>
    List<Func<Message>> FocusMessages = new List<Func<Message>>();
    void ISession.SetSelection( VNodePos focus, VNodePos anchor )
    {
      FocusMessages.Add( () =>
      {
        var dom = Adapter.DOM;

        return Message.SetSelection(
          dom.ElementByNode( focus.Node ).Path,
          focus.Pos,
          dom.ElementByNode( anchor.Node ).Path,
          anchor.Pos
        );
      } );
    }

    void ISession.SetFocusTo( Style style, object target, object section, FocusFlags flags )
    {
      FocusMessages.Add( () =>
      {
        var dom = Adapter.DOM;
        // Keys not present in the DOM give null paths in the message.
        return Message.SetFocusTo( style,
          dom.GetElementByKey( target )?.Path,
          dom.GetElementByKey( section )?.Path,
          flags );
      } );
    }

    private void SetFocusTo( VNode target )
    {
      FocusMessages.Add( () =>
      {
        var dom = Adapter.DOM;
        // the node of the rendered tree is the end of the successor chain
        while ( target.Successor != null )
          target = target.Successor;
        return Message.SetFocusTo( null,
          dom.ElementByNode( target ).Path,
          null, FocusFlags.NoScroll );
      } );
    }

    void FocusRemote()
    {
      if ( FocusMessages.Count > 0 )
      {
        // we need to delay the focus after the code runs, because it may alter the focus in onblur/onfocus 
        try
        {
          foreach ( Func<Message> f in FocusMessages )
          {
            if ( f != null )
              AddMessage( f() );
          }
        }
        finally
        {
          // Cleared even if a factory throws, so a failing focus request is not retried on every
          // sync.
          FocusMessages.Clear();
        }
        return;
      }
    }

    private void CmdInfo( Command cmd )
    {
      Trace.WriteLine( cmd.Name + " " + cmd.GetHashCode() );
    }

    string _Theme = "default";
    public bool UseThemes = true;

    /// <summary>
    /// Starts true, so the first refresh can render without waiting for "stylesloaded".
    /// </summary>
    bool StylesInitialized = true;

    public string AppName { get; set; }

    public string Theme
    {
      get => _Theme;
      set
      {
        // With themes off, assignments are ignored and _Theme keeps its value.
        if ( !UseThemes )
        {
          return;
        }

        LoadRemPixelViaBody();

        _Theme = value;
        // Falls back to the default theme's sheet when the name is empty or no file path is found
        // for it.
        string style = GetThemeStyleSheet( _Theme ) ?? GetThemeStyleSheet( Session<T>.DefaultTheme ); // system default css filename
        if ( style != null )
        {
          // The theme sheet message replaces any pending one with the same name and id, so only
          // the newest theme URL is sent.
          LoadStyleSheetFromUrl( "Theme", HTMLAdapter.GetThemeURL( StaticRootURL, style, GetREMPixel() ) );
        }
      }
    }

    private void LoadRemPixelViaBody()
    {
      float remPixel = GetREMPixel();
      // Only negative values go to the client, for example -14 sends SetREM(14); the default of 16
      // sends nothing and rescales CSS instead.
      if ( remPixel < 0 )
      {
        AddOrReplaceMessage( Message.SetREM( -remPixel ) );
      }
    }

    private void LoadStyleSheetFromUrl( string styleSheetName, string url )
    {
      AddOrReplaceMessageWithSameNameAndId( Message.LoadStyleSheet( HTMLAdapter.ALBELORClientNamespace + styleSheetName, url ) );
    }

    /// <summary>
    /// Outgoing client messages; also the lock object for every reader and writer of the list.
    /// </summary>
    private MessageList _Messages = new MessageList();

    private const string DefaultTheme = "default";

    /// <summary>
    /// Subclasses return a negative value to have the client apply the rem size instead of the
    /// server rewriting rem in CSS.
    /// </summary>
    protected virtual float GetREMPixel()
    {
      return DefaultREMScaleFactor;
    }

    protected virtual Rule[] GetCSSRules()
    {
      return null;
    }

    protected virtual string GetIconsHtml()
    {
      // Wraps every icon's SVG symbol in one hidden svg element; with no icons this is an empty
      // hidden svg.
      return "<svg xmlns=\"http://www.w3.org/2000/svg\" style=\"display:none;\">" +
        string.Concat( GetIcons().Select( icon => icon.GetSVGSymbol() ) ) +
        "</svg>";
    }

    protected virtual IEnumerable<SVGIcon> GetIcons()
    {
      return Array.Empty<SVGIcon>();
    }

    bool _IgnoreMouseWheel = false;
    public bool IgnoreMouseWheel
    {
      get { return _IgnoreMouseWheel; }
      set
      {
        _IgnoreMouseWheel = value;
        // Sends the flag on every assignment, even when unchanged, as the text of bool.ToString.
        SetVarOnClient( @"ignoremousewheel", _IgnoreMouseWheel.ToString() );
      }
    }

    public static string GetTransformedMessages( MessageList messages )
    {
      // Encodes and then clears the given list, so callers must hold that list's lock.
      string msgs = HTMLAdapter.Encode( messages );
      messages.Clear();
      return msgs;
    }

    public string PullMessageList { get; private set; }

    /// <summary>
    /// used for tests
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    public static string CheckSum( byte[] bytes )
    {
      // A long sum of byte values plus the length, e.g. {1, 2, 3} gives "3 6".
      long jCheckSum = 0;
      foreach ( byte b in bytes )
        jCheckSum += b;

      int nLength = bytes.Length;


      return nLength.ToString() + " " + jCheckSum.ToString();
    }

    public override string GetTransformedMessages()
    {
      lock ( _Messages )
      {
        // Encoding and clearing happen under one lock, so messages added meanwhile wait for the
        // next poll.
        return Session<T>.GetTransformedMessages( _Messages );
      }
    }

    public override bool HasWorkerThread => true; // this sessions use a worker thread (flux)

    public void QueueCommand( Action action )
    {
      // sending a user command
      SendCommand( Command.UserFunction( action ) );
    }

    public void QueueCommand( Func<bool> func )
    {
      // sending a user command
      SendCommand( Command.UserFunction( func ) );
    }

    public void QueuePoolWorker( Action action )
    {
      QueuePoolWorker( action, null );
    }

    public void QueuePoolWorker( Action action, Action finalaction )
    {
      // Unlike QueueCommand, the action runs on a pool thread, concurrently with the worker;
      // exceptions are logged and finalaction runs in either case.
      ThreadPool.QueueUserWorkItem( _ =>
      {
        try
        {
          action();
        }
        catch ( Exception ex )
        {
          LogException( ex, $"PoolWorker exception" );
        }
        finally
        {
          finalaction?.Invoke();
        }
      } );
    }

    public override void Terminate()
    {
      // A terminate message is queued for the client only when the worker was started and the
      // session is still running.
      if ( Running && ( _WorkerThread != null ) )
      {
        AddMessage( Message.Terminate() );

        Trace.WriteLine( "shutting down session #" + Id );
      }

      base.Terminate();

      // Wakes a worker blocked in Dequeue so it can observe the stopped state.
      PulseCommandQueue();
    }

    public override void Dispose()
    {
      lock ( _LockObject )
      {
        // _Running is cleared under _LockObject, and PulseAll releases any thread waiting on that
        // lock.
        _Running = false;
        Monitor.PulseAll( _LockObject );
      }

      // Dispose is also called from CommandLoop's finally block, so these steps run again when the
      // worker exits.
      PulseCommandQueue();

      if ( Adapter != null )
      {
        Adapter.Dispose();
      }
    }

    private void PulseCommandQueue()
    {
      lock ( _CommandQueue )
      {
        Monitor.PulseAll( _CommandQueue );
      }
    }

    public void TerminateAndUpdate()
    {
    }

    public Rail NormalWindowRail
    {
      get
      {
        // Without a client environment the rail is Rail.None.
        return ClientEnvironment?.NormalWindowRail ?? Rail.None;
      }
    }
    int _PollTimeout;
    public int PollTimeout 
    {
      get 
      {
        return _PollTimeout;
      }
      set
      {
        // A message is sent only on change; HandleRunApp still sends the timeout explicitly for a
        // newly started client.
        if (_PollTimeout != value)
        {
          _PollTimeout = value;
          AddMessage( Message.PollTimeout( _PollTimeout ) ); 
        }
      }
    }

    public bool FluxMode => true;

    private string GetThemeStyleSheet( string theme )
    {
      if ( string.IsNullOrEmpty( theme ) )
      {
        return null;
      }

      // The theme name maps to "<theme>.css", e.g. "dark" becomes "dark.css"; with predefined
      // styles the host-specific path comes from Application.GetCSSFilePath.
      string uri = theme + ".css";
      if ( !Application.UsePredefinedStyles )
      {
        // use built-on css emedded in html
        return uri;
      }
      else
      {
        // use uri from cache
        return Application.GetCSSFilePath( HostName, uri );
      }
    }

    class JSModuleLoadRequest
    {
      public string Url;
      public Action Loaded;
    }
    /// <summary>
    /// URLs the client has confirmed as loaded; requests for them call back immediately.
    /// </summary>
    HashSet<string> LoadedJSUrls = new HashSet<string>();
    /// <summary>
    /// Pending callbacks per URL; several requests may share one URL while only one load message is
    /// sent.
    /// </summary>
    List<JSModuleLoadRequest> JSModuleLoadList = new List<JSModuleLoadRequest>();

    public void RequireJSModule( string url, Action loaded )
    {
      bool alreadyLoaded = false;

      lock ( JSModuleLoadList )
      {
        alreadyLoaded = LoadedJSUrls.Contains( url );
        if ( !alreadyLoaded )
        {
          // load js only once
          if ( !JSModuleLoadList.Any( m => m.Url == url ) )
          {
            AddMessage( Message.LoadJS( url ) );
          }

          JSModuleLoadList.Add( new JSModuleLoadRequest() { Url = url, Loaded = loaded } );
        }
      }

      if ( alreadyLoaded )
      {
        // Called outside the lock on the caller's thread, so the callback may require further
        // modules.
        loaded();
      }
    }

    private void HandleLoadedJS( string url )
    {
      JSModuleLoadRequest[] doload = null;
      lock ( JSModuleLoadList )
      {
        doload = JSModuleLoadList.Where( m => m.Url == url ).ToArray();
        // Removes every pending request for this URL, and the URL is marked loaded for future
        // requests.
        JSModuleLoadList.RemoveAll( m => doload.Any( r => r.Url == m.Url ) );
        LoadedJSUrls.Add( url );
      }

      if ( doload != null )
      {
        // Callbacks run outside the lock, on the worker thread that handled "loadedjs".
        foreach ( var r in doload )
        {
          r.Loaded?.Invoke();
        }
      }
    }



    public void VSIDESyncSource( VNode[] nodePath, bool breakIntoDebugger = false )
    {
      // A null path is ignored; otherwise VNode.BreakOn gets the path and a render is requested.
      if ( nodePath == null ) return;
      VNode.BreakOn( nodePath, breakIntoDebugger );
      Refresh();
    }

    /// <summary>
    /// Id-to-CSS map; LoadSessionCSS resends every entry when themes are off.
    /// </summary>
    Dictionary<string, string> CustomStyleSheets = new Dictionary<string, string>();

    private void LoadSessionCSS()
    {
      // Each sheet replaces a pending message with the same name and id, so repeated CSS refreshes
      // do not pile up.
      AddOrReplaceMessageWithSameNameAndId( Message.SetCSS( this.GetComputedCSS(), HTMLAdapter.ALBELORClientNamespace + "Session" ) );
      foreach ( var kv in CustomStyleSheets )
      {
        AddOrReplaceMessageWithSameNameAndId( Message.SetCSS( kv.Value, kv.Key ) );
      }
    }

    public void RegisterCustomStyleSheet( string id, string css )
    {
      // Identical CSS sends nothing. Null CSS removes a known id but still sends a SetCSS with
      // null for that id; null for an unknown id does nothing.
      if ( CustomStyleSheets.TryGetValue( id, out string hadCSS ) )
      {
        if ( hadCSS == css )
          return;

        if ( css == null )
        {
          CustomStyleSheets.Remove( id );
        }
        else
        {
          CustomStyleSheets[ id ] = css;
        }
      }
      else
      {
        if ( css == null )
          return;
        CustomStyleSheets.Add( id, css );
      }

      AddOrReplaceMessageWithSameNameAndId( Message.SetCSS( css, id ) );
    }

    private void AddOrReplaceMessageWithSameNameAndId( Message msg )
    {
      // Matches both name and id, so sheets with different ids coexist in the queue.
      AddOrReplaceMessage( msg, ( Message m ) => m.Name == msg.Name && m.Id == msg.Id );
    }

    internal string GetComputedCSS()
    {
      var rules = GetCSSRules();
      var remScaleFactor = GetREMPixel();
      Func<string, string> declTransform = null;

      // Rem declarations are rewritten only for a positive scale factor; otherwise the rules are
      // generated unchanged.
      if ( remScaleFactor > 0 )
      {
        var modifier = new CSSModifier( remScaleFactor );
        declTransform = modifier.ModifyDeclaration;
      }

      return Generator.GetCSS( rules, declTransform );
    }
  }
}
