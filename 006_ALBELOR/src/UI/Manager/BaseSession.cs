/*
 * Small data carriers for client input (Bluetooth, drag, touch) and client environment details,
 * plus BaseSession<T>, which dispatches a session's HTTP requests by command name. A "call"
 * request carries a call id and a list of actions. Each action becomes a Command passed to
 * SendCommand, and the reply is the session's transformed messages. A repeated call id gets the
 * cached reply of the first handler instead of being run again. Uploads, downloads and content are
 * looked up by id through GetFileUpload and the abstract GetContent. Optional recording queues
 * serialized actions and replies for a pool thread that appends them to a log file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ALBELOR.Net;
using ALBELOR.Sys;
using ALBELOR.Drawing;
using ALBELOR.UI.React;
using ALBELOR.UI.Web;
using Newtonsoft.Json;

namespace ALBELOR.UI.Manager
{
	public class BluetoothInfo
	{
		public string Name;
		public string Address;
		public string Data;
		/// <summary>
		/// Data plays no part; a discovered device needs both name and address.
		/// </summary>
		public bool Exists => !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Address);
		public override string ToString()
		{
			// E.g. Address "01", Name "Pad", Data null gives "01 [Pad]"; with Data "x" it gives
			// "01 [Pad]: x".
			return $"{Address} [{Name}]{(Data!=null ? ": "+Data : null)}";
		}
	}

	/// <summary>
	/// ParseDragItems fills only ID and Operation; Node and Delta stay at their defaults there.
	/// </summary>
	public class DragItem
	{
		public string ID;
		public VNode Node;
		public Operations Operation;
		public PointF Delta;

		public enum Operations
		{
			Start = 0,
			End = 1,
			Enter = 2,
			Leave = 3,
		}
	}

	/// <summary>
	/// The parameterless constructor leaves Touches null, so Count, the indexers, enumeration and
	/// Add then throw; only ToString guards against it.
	/// </summary>
	public class TouchInformation : IEnumerable<TouchPosition>
	{
		private List<TouchPosition> Touches;
		public Rectangle Window;
		public int MoveCount;
		
		public TouchInformation()
		{
		}
		public TouchInformation(List<TouchPosition> touches)
		{
			Touches = touches;
		}

		public int Count => Touches.Count;
		public TouchPosition this[int index] => Touches[index];
		/// <summary>
		/// An unknown id yields Point.Empty rather than throwing.
		/// </summary>
		public Point this[string id] => Touches.FirstOrDefault(t=>t.Id==id)?.Position ?? Point.Empty;
		public override string ToString()
		{
			if (Touches == null) return string.Empty;
			var sb = new StringBuilder();
			foreach (var t in Touches)
			{
				sb.Append(" " + t.ToString());
			}
			return sb.ToString();
		}

		public IEnumerator<TouchPosition> GetEnumerator()
		{
			return Touches.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal void Add(TouchPosition touchPosition)
		{
			Touches.Add(touchPosition);
		}
	}

	/// <summary>
	/// ParseTouchPositions sets Position and DevicePosition to the same point.
	/// </summary>
	public class TouchPosition
	{
		public string Id;
		public Point Position;
		public Point DevicePosition;

		public int X => Position.X;
		public int Y => Position.Y;
		public override string ToString()
		{
			return Id + "@" + X + "/" + Y;
		}
	}
}

namespace ALBELOR.UI.Manager
{

	public class ClientEnvironment
	{
		public string CommandLine;
		public string CurrentDirectory;
		public int ExitCode;
		/// <summary>
		/// Not stored directly; OSVersion rebuilds it on demand from Platform and OSVersionString.
		/// </summary>
		[NonSerialized]private System.OperatingSystem _OSVersion;
		public string MachineName;
		public string NewLine;
		public string OSVersionString;
		public PlatformID Platform;
		public int ProcessorCount;
		public string SystemDirectory;
		public int TickCount;
		public string UserDomainName;
		public bool UserInteractive;
		public string UserName;
		public Version Version;
		public long WorkingSet;
		public ALBELOR.Drawing.Rail NormalWindowRail;
		public Version ProgramVersion;
		public System.OperatingSystem OSVersion
		{
			// new Version throws if OSVersionString is null or not a version string, so those
			// fields must be set before the first read.
			get { return _OSVersion ?? (_OSVersion = new System.OperatingSystem(Platform, new Version(OSVersionString))); }
			// Keeps Platform and OSVersionString in step with the assigned value so a later
			// rebuild gives the same result.
			set
			{
				_OSVersion = value;
				Platform = value.Platform;
				OSVersionString = value.Version.ToString();
			}
		}
		public string MachineId;
		public bool NativeGDI;
	}
}

namespace ALBELOR.UI.Manager
{
  public abstract class BaseSession<T> : SimpleSession where T:class
{
  /// <summary>
  /// Static, so the delay applies to every upload request of every session.
  /// </summary>
  public static int UploadDelay = 0; // in milliseconds



  /// <summary>
  /// One value per thread, so each request entry point calls WireThreadInstance before session code
  /// relies on Instance or UIContext.Session.
  /// </summary>
  [ThreadStatic]
		public static T Instance;
  protected abstract void HandleGotoHash(Command cmd, int id);
  public Command.ResizeInformation ResizeInformation;

  public string RootURL;
  public string StaticRootURL;
  public string StaticRootPath;
  public string UserAgent;

  private CultureInfo _Culture;
  private Languages _Language;
  public bool Recording;
  public Action StopRecording;
  public static int RecordingWriteDelay = 3000;

  /// <summary>
  /// Shared between RecordMessage callers and the writer thread; both sides lock on the queue
  /// itself.
  /// </summary>
  private readonly Queue<string> RecordQueue = new Queue<string>();
  private readonly object RecordingLock = new object();




		public BaseSession(SessionStartupInfo info) : base(info)
  {
    StartupInfo = info;
    ResizeInformation = info.ResizeInfo;
    WireThreadInstance();
  }


	/// <summary>
	/// Instance is null when the runtime type is not T, and UIContext.Session is null when the
	/// session does not implement ISession.
	/// </summary>
	protected void WireThreadInstance()
  {
    Instance = this as T;
    UIContext.Session = this as ISession;
  }


  /// <summary>
  /// Named commands return their handler's result directly, even when it is null. Only the default
  /// branch reaches the root page: when the command is empty, or HandleCustomRequest returns null,
  /// the session is reset and the root page is served.
  /// </summary>
  public override HttpResponse ExecRequest(HttpRequest request)
  {
    WireThreadInstance();
    string cmd = request.CommandName;
    HttpResponse res;
    switch (cmd)
    {
      case "call": return HandleCall(request);
      case "upload": return HandleUpload(request);
      case "download": return HandleDownload(request);
      case "content": return HandleContent(request);
				case "data": return HandleData(request);
      case "reconnect": return Server.RedirectResponse(request, this);
      default:
        res= !string.IsNullOrEmpty(cmd) ? HandleCustomRequest(request) : null;
        break;
    }
    if (res == null)
    {
      ResetSession();
      UserAgent = request.UserAgent;
      res = new HttpResponse(GetRootPage(), request.AcceptCompression);
    }
    return res;
  }

  protected virtual string GetRootPage() => HTMLAdapter.GetRootPage(UserAgent, null, null);

  public virtual HttpResponse HandleCustomRequest(HttpRequest request)
  {
    return null;

  }

  protected virtual void ResetSession()
  {
  }

	/// <summary>
	/// After a reset, the next call id other than 0 is treated as new.
	/// </summary>
	public override void ResetCallId()
  {
    _LastHandledCallId = 0;
  }

	protected object _LockObject = new object();
  protected int _LastHandledCallId;
  private HttpResponse _LastResponse;
	internal int MinVersionForCommands;
	
	private HttpResponse HandleCall(HttpRequest request)
  {
    var start = DateTime.UtcNow;
    lock (_LockObject)
    {
      try
      {
        HandlingCall = true;
        int callid, lastmsgid;
        // A missing or unparsable part yields 0.
        int.TryParse(request.CommandPart(1), out callid);
        int.TryParse(request.CommandPart(2), out lastmsgid);
        // A retry with the same id reuses the last reply. It can get here while the first handler
        // is blocked in HandleActionsInternal's Monitor.Wait, which releases the lock. In that
        // case it waits for the PulseAll below instead of running the actions twice.
        if (_LastHandledCallId == callid)
        {
          if (_LastResponse == null) Monitor.Wait(_LockObject);
        }
        else
        {
          _LastHandledCallId = callid;
          _LastResponse = null;
          try
          {
            _LastResponse = HandleCallPrimary(request, callid);
          }
          catch
          {
            // Clearing the id lets a client retry of the failed call run again instead of waiting
            // on a reply that never arrives.
            _LastHandledCallId = 0;
            throw;
          }
          finally
          {
            // Runs on success and on failure, so duplicates waiting above always wake.
            Monitor.PulseAll(_LockObject);
          }
        }

        if (Logger != null)
        {
          int duration = (int) (DateTime.UtcNow - start).TotalMilliseconds;
          int size = _LastResponse == null ? 0 : _LastResponse.ContentBytes.Length;
          // E.g. lastmsgid 7, 120 ms and 2048 bytes give "L\t7\tT\t120\tC\t2048".
          string info = $"L\t{lastmsgid}\tT\t{duration}\tC\t{size}";
          Logger.LogEvent(LogEvents.ProtocolSessionEvent, info);
        }
        return _LastResponse;
      }
      finally
      {
        HandlingCall = false;
        // Runs in finally while still holding the lock, so a server session that needs a refresh
        // notifies the client even after a failed call.
        if (this is IServerSession ss && ss.NeedsRefresh)
        {
          var res = ss.NotifyClient();
          Trace.WriteLine("needs refresh after handling call with client notify: "+res);
        }

      }
    }
  }

  private HttpResponse HandleCallPrimary(HttpRequest request, int callid)
  {
    List<HttpAction> actions = request.ContentActions;
    string data = HandleActionsInternal(request, callid, actions);
    return new HttpResponse(data, request.AcceptCompression);
  }

  /// <summary>
  /// use for steering a session from a browser
  /// </summary>
  public string HandleRequestActions(HttpRequest request, IList<HttpAction> actions)
  {
    lock (_LockObject)
    {
      HandlingCall = true;
      try
      {
        // Call id 0 is passed and the cached reply fields are not touched, so this path has no
        // duplicate detection.
        return HandleActionsInternal(request, 0, actions);

      }
      finally
      {
        HandlingCall = false;
      }
    }
  }
  private string HandleActionsInternal(HttpRequest request, int callid, IList<HttpAction> actions)
  {
    WireThreadInstance();

    if (actions != null && actions.Count > 0)
    {

      if (Recording)
      {
        RecordMessage(JsonConvert.SerializeObject(actions));
      }
      foreach (HttpAction a in actions)
      {
        HandleAction(a, request, callid);
      }
      // Monitor.Wait requires the lock, which both callers hold; it releases _LockObject until
      // another thread pulses it.
      if (HasWorkerThread) Monitor.Wait(_LockObject);
    }

    
    // Messages are collected even with no actions, so an empty call still receives pending output.
    var resp = GetTransformedMessages();
    if (Recording)
    {
      RecordMessage(resp);
    }
    return resp;
  }

		void HandleAction(HttpAction action, HttpRequest request, int callid)
  {
    string name = action["name"];
    if (name == null) return;
    // Names are lowercased, so the cases below match regardless of client casing.
    name = name.ToLower();
    // Log actions are traced only and never become a Command.
    if (name == "log")
    {
      // do not handle item !!!
      var msg = action["msg"];
      if (msg != null) Trace.Write(msg);
      return;
    }


    var cmd = new Command(name)
    {
      IdElement = action["id"],
      Text = action["text"],
      UID = action.IntVal("uid",0),
      Version = action.IntVal("v",0),
      UserInitiated = true,
      IDRequest = callid,
      Refresh = false,
      MousePos = new Point(action.IntVal("x"), action.IntVal("y")),
      MouseButtonState = (MouseButtonStates)action.IntVal("but",0),
      Tag = action["tag"],
			CustomData = action["customdata"],
    };


    // touch stays true except for refresh and pull, which therefore do not call Touch on the
    // session; Touch also needs _Running.
    bool touch = true;
    switch (name)
      {
        // click and rightclick fall through to keydown and also get Key from "keycode".
        case "click":
        case "rightclick":
        case "keydown": cmd.Key = (Keys) action.IntVal("keycode",0); break;
        case "focus":
          cmd.FocusVersion = action.IntVal("fv", 0);
          break;
        case "mousewheel":
          cmd.Data = action.IntVal("delta",0);
          break;
        case "drag":
        case "rightdrag":
          cmd.Point = new Point(action.IntVal("dx"), action.IntVal("dy"));
          break;
		    case "resize":
		      ResizeInformation = cmd.ResizeInfo = SessionStartupInfo.GetResizeInformation(action);
		      break;
		    // runapp replaces the startup info and takes resize data and root URL from it.
		    case "runapp":
		      StartupInfo = SessionStartupInfo.FromRunApp(action,request);
		      ResizeInformation = StartupInfo.ResizeInfo;
		      RootURL = StartupInfo.RootURL;
		      break;
		    case "stopapp":
		      Terminate();
		      break;
        case "uploadstart":
          cmd.Data= GetFileUpload(action.IntVal("tid"), true);
          break;
        case "refresh":
          cmd.Refresh = true;
		      touch = false;
		      break;
        case "pull":
          touch = false;
          break;
        case "responsefromurl":
          // Keeps existing ResponseFromUrlData rather than overwriting it.
          if(!(cmd.Data is Command.ResponseFromUrlData))
        cmd.Data = new Command.ResponseFromUrlData(action["tid"],action["response"]);
          break;
        case "loadedjs":
          cmd.Data = action["url"];
          break;
        case "stylesloaded":
          cmd.Data = action["idstyles"];
          break;
		    case "touchstart":
		    case "touchmove":
		    case "touchend":
          cmd.Touch = ParseTouchInfo(action, "t");
          cmd.TouchStart = ParseTouchInfo(action, "s");
          break;
        case "draginfo":
          cmd.DragItems = ParseDragItems(action);
          break;
			// The hash is handled here, and the command is still sent afterwards like any other.
			case "gotohash":
	      HandleGotoHash(cmd,action.IntVal("hash"));
		    break;
		  case "nfctag":
		    cmd.Object = action["tag"];
		    break;
		  case "nfctagwrite":
		    cmd.Object = action["result"];
		    break;
		  case "btdiscover":
		    cmd.Object = new BluetoothInfo{Name=action["devname"],Address=action["address"]};
		    break;
		  case "btdata":
		    cmd.Object = new BluetoothInfo {Address = action["address"], Data = action["content"] };
			  break;
		  case "bterror":
		    cmd.Object = new BluetoothInfo { Address = action["address"], Data = action["error"]};
			  break;
		  // Any other name is left to subclasses through ParseActionParameters.
		  default:
			    ParseActionParameters(cmd,action);
		    break;
			}
    if (_Running)
    {
      Touch(touch);
    }
    // Every named non-log action is sent, including stopapp after Terminate.
    SendCommand(cmd);
  }

	protected virtual void ParseActionParameters(Command cmd, HttpAction action)
	{

	}

	/// <summary>
	/// Returns null when "&lt;prefix&gt;count" is absent. Prefix "t" gives current touches and "s"
	/// start touches, while "mc" and the window keys carry no prefix, so both results share them.
	/// </summary>
	private static TouchInformation ParseTouchInfo(HttpAction action, string prefix)
  {
    if (action[prefix + "count"] == null) return null;
    return new TouchInformation(ParseTouchPositions(action,prefix).ToList())
    {
      MoveCount = action.IntVal("mc"),
      Window = new Rectangle(action.IntVal("left"), action.IntVal("top"), action.IntVal("width"), action.IntVal("height"))
    };

  }

  private static IEnumerable<TouchPosition> ParseTouchPositions(HttpAction action, string prefix)
  {
       // Indices run from 0 until the first missing id, e.g. tid0 and tid1 present with tid2
       // absent give two positions; a gap ends the list.
       for(int i=0;;i++)
		  {
        string id = action[prefix+"id" + i];
        if (id == null) yield break;
        var pos = new Point(action.IntVal(prefix + "x" + i), action.IntVal(prefix + "y" + i));
        yield return new TouchPosition
        {
          Id = id,
          Position = pos,
          DevicePosition = pos
        };
		  }
  }

  /// <summary>
  /// Returns null, not an empty list, when "id0" is absent.
  /// </summary>
  private static List<DragItem> ParseDragItems(HttpAction action)
  {
    List<DragItem> res = null;
    for(int i=0;;i++)
		  {
        string id = action["id"+i];
        if (id == null) break;
        string op = action["op"+i];
        DragItem.Operations operation;
        // Matching ignores case and also accepts numeric strings; any other op aborts the whole
        // action with an exception.
        if (!Enum.TryParse(op, true, out operation))
        {
          throw new Exception("error parsing drag action " + op);
        }
        if (res == null) res = new List<DragItem>();
        res.Add(new DragItem{ID=id,Operation = operation});
		  }
    return res;
  }

  public string ParentURL => StartupInfo.ParentURL;

	/// <summary>
	/// Locks the dictionary so concurrent upload requests create at most one entry per transfer id.
	/// </summary>
	public FileUpload GetFileUpload(int idTransfer,bool create)
  {
    lock (FileUploads)
    {
      FileUpload f;
      FileUploads.TryGetValue(idTransfer, out f);
      if (f == null && create)
      {
        f = new FileUpload();
        FileUploads.Add(idTransfer, f);
      }
      return f;
    }
  }

  public Dictionary<int, FileUpload> FileUploads = new Dictionary<int, FileUpload>();


  /// <summary>
  /// The same request object reaches this method repeatedly while content arrives; request.Object
  /// carries the FileUpload between calls. Only the first call, when Object is null, may create an
  /// entry; later calls cancel if the id is unknown.
  /// </summary>
  private HttpResponse HandleUpload(HttpRequest request)
  {
    // Uploads need an ISession and a header action carrying the transfer id and target control.
    if (!(this is ISession) || request.HeaderAction == null)
    {
      request.Cancel();
      return null;
    }
    if (UploadDelay > 0)   Thread.Sleep(UploadDelay);
    var f = request.Object as FileUpload;
    int idTransfer = request.HeaderAction.IntVal("tid");
    FileUpload fu = GetFileUpload(idTransfer, f == null);
    if (fu == null)
    {
      request.Cancel();
      return null;
    }
    if (f == null)
      {
        request.Object = fu;
        fu.Total = request.Content.Size;
      }
    // Until the body is complete, only the progress count is updated and no reply is sent.
    if (!request.Ready)
    {
      fu.Transferred = request.Content.Length;
      return null;
    }
    fu.Transferred = fu.Total;
    // Parsing and sending the command take the session lock so they do not interleave with
    // HandleCall.
    lock (_LockObject)
		{

		  string idcontrol = request.HeaderAction["id"];
		  fu.Parse(request.Content);
      Command cmd = new Command("uploadfile")
      {
        IdElement = idcontrol,
        Text = fu.FileName,
        Data = fu,
        Refresh = false,
        Resync = false
      };

      if (cmd.Accept)
      {
        cmd.Accept = false;
      }
      SendCommand(cmd);

      return new HttpResponse(string.Empty, HttpCompressionModes.None);
		}
  }

  /// <summary>
  /// Returns null for an unknown id. Video content gets a player page addressed through RootURL;
  /// anything else gets a download page with the relative path and the session language.
  /// </summary>
  private HttpResponse HandleDownload(HttpRequest request)
  {
    int id = request.CommandPartInt();
    IMimeContent mc = GetContent(id);
    if (mc == null) return null;
    // to be sure...
    string saveas = WebUtility.HtmlEncode(mc.SaveAsName);
    var extra = ContentPath(id, saveas);
    string page;
    if (MimeTypeMapper.IsVideo(mc.MimeType))
    {
      page = HTMLAdapter.GetVideoPage((RootURL ?? string.Empty) + extra, saveas, mc.MimeType);
    }
    else page = HTMLAdapter.GetDownloadPage(extra, saveas, Language);
    return new HttpResponse(page, request.AcceptCompression);
  }

		internal static string ContentPath(int id) => "content." + id;
		/// <summary>
		/// The file name is URL-encoded, e.g. id 5 and "a b.txt" give "content.5/a+b.txt".
		/// </summary>
		internal static string ContentPath(int id, string filename) => ContentPath(id)+"/"+WebUtility.UrlEncode(filename);

		/// <summary>
		/// Returns null for an unknown id; otherwise AddMimeContent builds the response from the
		/// request and the content.
		/// </summary>
		private HttpResponse HandleContent(HttpRequest request)
  {
    Trace.WriteLine($"{DateTime.Now} handle content {request.FullRequestLine} ip:{request.RemoteIP}");
    int id = request.CommandPartInt();
    IMimeContent mc = GetContent(id);
    if (mc == null)
    {
      return null;
    }
    var resp = new HttpResponse();
    resp.AddMimeContent(request,mc);
    return resp;
  }

  protected virtual HttpResponse HandleData(HttpRequest request)
  {
    return null;
  }

  public abstract IMimeContent GetContent(int id);
  public abstract string GetTransformedMessages();

  public virtual CultureInfo Culture
  {
    // The first read fixes the culture to the thread's UI culture at that moment.
    get { return _Culture ?? (_Culture = Thread.CurrentThread.CurrentUICulture); }
    set
    {
      // Resetting _Language to None makes the Language getter derive it again from the new
      // culture.
      _Culture = value;
      _Language = Languages.None;
      SetThreadCulture();
      DateComponentOrder = DateTimeParsePatterns.GetOrderForCulture(value);
    }
  }

  public  Languages Language
  {
    get
    {
      if (_Language == Languages.None)
      {
        _Language = Local.GetCultureLanguage(Culture);
      }
      return _Language;
    }
    set
    {
      // None is replaced by Local.CurrentLanguage before the culture is looked up.
      if(value==Languages.None) value = Local.CurrentLanguage;
      Culture = Local.GetLanguageCulture(value);
    }
  }

  public DateTimeParsePatterns.DateComponentOrder DateComponentOrder { get; private set; }

		protected void SetThreadCulture(bool lazy=false)
  {
    Local.SetCurrentThreadCulture(Culture,lazy);
  }

  public void RecordMessage(string msg)
  {
    if (!Recording) return;
    lock(RecordQueue)
    {
      // Each entry is a round-trip UTC timestamp, a tab, then the message.
      RecordQueue.Enqueue($"{DateTime.UtcNow:o}\t{msg}");
      Monitor.Pulse(RecordQueue);
    }
  }

  /// <summary>
  /// Does nothing while already recording. It writes info.json with the entry assembly's
  /// informational version, or its full name, into a new ../rec/&lt;UTC timestamp&gt; folder. A
  /// pool thread then appends queued lines every RecordingWriteDelay ms.
  /// </summary>
  public void StartRecording()
  {
    if (Recording) return;
    Recording = true;
    var recdir = Tools.GetAppRelativePath(Path.Combine("..","rec",$"{DateTime.UtcNow:yyyyMMddHHmmss}"),true);
    var assembly = Assembly.GetEntryAssembly();
    JsonHelper.Save(new
    {
      version=assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? assembly.FullName,
      date=DateTime.UtcNow
    },Path.Combine(recdir,"info.json"));


    string recordingPath = Path.Combine(recdir, "messages.log");
    // Captured by both closures; the writer clears it when it ends, and StopRecording polls it.
    bool threadRunning = true;
    ThreadPool.QueueUserWorkItem(_ => { 
      try
      {
      while (Recording)
      {
        string[] all;
        lock (RecordQueue)
        {
          all = RecordQueue.ToArray();
          RecordQueue.Clear();
        }
        File.AppendAllLines(recordingPath, all);
        Thread.Sleep(RecordingWriteDelay);
      }
      // what came in during the last delay
      lock (RecordQueue)
      {
        File.AppendAllLines(recordingPath, RecordQueue.ToArray());
        RecordQueue.Clear();
      }
      }
      catch (Exception)
      {
      }

      
      Recording = false;
      threadRunning = false;
      return;
    }
    );
    // Clears Recording, then blocks in one-second steps until the writer has flushed and exited.
    StopRecording = () =>
    {
      if (Recording)
      {
        Recording = false;
        while (threadRunning) Thread.Sleep(1000);
      }
    };
  }

  public SessionStartupInfo StartupInfo { get; internal set; }

}
}
