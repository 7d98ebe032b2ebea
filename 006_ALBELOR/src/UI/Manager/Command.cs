/*
 * Describes one UI event or request as a Command and queues such commands for processing. A
 * Command carries a lowercased name and an optional parameter split off that name at its first
 * space. It also carries payload fields (Object, Data, mouse, touch and drag details), and typed
 * accessors such as DataInt or Rect read back from the single Data slot. Factory methods build the
 * commands the manager raises itself, and ExecUserFunction runs a delegate stored in Data.
 * CommandQueue keeps priority commands at the front in arrival order and lets a new resize or
 * scroll command blank the latest pending one of the same name.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System;
using ALBELOR.Sys;
using ALBELOR.UI.React;

namespace ALBELOR.UI.Manager
{
	public class Command
	{
		public const string ContentCommandPrefix = "#";

	    /// <summary>
	    /// Returns false for null, so an unset Name can be passed straight in; "#save" is a content
	    /// command, "save" is not.
	    /// </summary>
	    public static bool IsContentCommand(string name)
	    {
            return name != null && name.StartsWith(ContentCommandPrefix);
	    }

        public class Names
		{
			public const string Click = "click";
			public const string Doubleclick = "doubleclick";
			public const string Rightclick = "rightclick";
		    public const string RightDrag = "rightdrag";
            public const string TouchStart = "touchstart";
            public const string TouchMove = "touchmove";
            public const string TouchEnd = "touchend";
		    public const string TextChanged = "textchanged";
            public const string OnData = "ondata";
            public const string ResetInput = "resetinput";
			public const string WindowClosing = "windowclosing";
			public const string Resize = "resize";
			public const string Refresh = "refresh";
			public const string Pull = "pull";
			public const string ResponseFromUrl = "responsefromurl";
			public const string Scroll = "scroll";
			public const string SetDropVal = "setdropval";
		    public const string SetDropValAndClose = "setdropvalandclose";
            public const string CloseDrop = "closedrop";
            public const string Drop = "drop";
            public const string Popup = "popup";
			public const string Focus = "focus";
            public const string Goto = "goto";
		    public const string GotFocus = "gotfocus";
			public const string Expand = "expand";
			public const string FieldNext = "fieldnext";
			public const string FieldPrev = "fieldprev";
			public const string AltCursorUp = "altcursorup";
			public const string AltCursorDown = "altcursordown";
			public const string CursorUp = "cursorup";
			public const string CursorDown = "cursordown";
            public const string CursorLeft = "cursorleft";
            public const string CursorRight = "cursorright";
			public const string PageNext = "pagenext";
			public const string PagePrev = "pageprev";
            public const string PageFirst = "pagefirst";
            public const string PageLast = "pagelast";
            public const string MouseWheel = "mousewheel";
			public const string MouseMove = "mousemove";
            public const string SourceEdit = "@sourceedit";
			public const string SourceBreak = "@sourcebreak";
			public const string PropEdit = "@propedit";
		    public const string ClassEdit = "@classedit";
			public const string ShowTooltip = "showtooltip";
			public const string HideTooltip = "hidetooltip";
			public const string Escape = "escape";
			public const string WheelDown = "wheeldown";
			public const string WheelUp = "wheelup";
			public const string SaveData = "savedata";
			public const string Validate = "validate";
			public const string Delete = "delete";
			public const string Insert = "insert";
			public const string ZoomIn = "zoomin";
			public const string ZoomOut = "zoomout";
			public const string ZoomNormal = "zoomnormal";
			public const string ListBrowser = "@listbrowser";
            public const string ObjectBrowser = "@objectbrowser";
			public const string PrintPreview = "printpreview";
            public const string PrintDocument = "printdocument";
			public const string AddTranslation = "@addtranslation";
            public const string Transfer = "transfer";
            public const string ModelChanged = "modelchanged";
            public const string RunApp = "runapp";
            public const string StopApp = "stopapp";
            public const string Enter = "enter";
            public const string KeyDown = "keydown";
            public const string Drag = "drag";
            public const string DragInfo = "draginfo";
            public const string DragDrop = "dragdrop";
            public const string PrintInfo = "printinfo";
            public const string PrintSettings = "printsettings";
            public const string InputDeviceInfo = "inputdeviceinfo";
            public const string UploadStart = "uploadstart";
            public const string UploadFile = "uploadfile";
            public const string StylesLoaded = "stylesloaded";
		    public const string HIDInput = "hidinput";
            public const string HIDEvent = "hidevent";
		    public const string QuitPoll = "quitpoll";
		    public const string QuitClient = "quitclient";
		    public const string UserFunction = "userfunction";
            public const string DropFiles = "dropfiles";
            public const string GotoHash = "gotohash";
		    public const string GotoState = "gotostate";
            public const string NFCTag = "nfctag";
            public const string NFCTagWrite = "nfctagwrite";
            public const string BTDiscover = "btdiscover";
            public const string BTStopDiscover = "btstopdiscover";
            public const string BTConnect = "btconnect";
            public const string BTDisconnect = "btdisconnect";
            public const string BTData = "btdata";
            public const string BTError = "bterror";
		    public const string RawPrint = "rawprint";
		    public const string OAuth = "oauth";
		    public const string LoadedJS = "loadedjs";
		    public const string Log = "log";
        }

		/// <summary>
		/// NextID starts at 0 and is pre-incremented, so the first Command created by any
		/// constructor gets ID 1, the next 2, and so on.
		/// </summary>
		public int ID = ++NextID;

		/// <summary>
		/// CommandQueue.Enqueue places a priority command after the existing priority block and
		/// ahead of all normal commands, and it skips the resize/scroll replacement step for it.
		/// </summary>
		internal bool Priority;
		internal bool Refresh = true;
		internal bool Resync = true;

		private string _Name = null;
		/// <summary>
		/// Exposed read-only through Parameter; within this class it is written only by the Name
		/// setter.
		/// </summary>
		internal string _Parameter = null;

        public string DebugInfo = null;
		public string IdElement = null;
		/// <summary>
		/// Fields marked NonSerialized are skipped by serializers that honour the attribute, so
		/// runtime values such as Node, Object, Result, Text and DragItems do not travel with a
		/// serialized command.
		/// </summary>
		[NonSerialized]
        internal VNode Node;
        [NonSerialized]
        internal VNode[] NodePath = null;
		[NonSerialized]
	    public int FocusVersion;
		[NonSerialized]
        public object Object = null;
		/// <summary>
		/// Single payload slot shared by DataBool, DataInt, Key, Rect, Point and ResizeInfo;
		/// writing through any of them replaces what the others would read.
		/// </summary>
		public object Data = null;
		public string CustomData = null;
		[NonSerialized]
	    public object Result = null;

		[NonSerialized]
        public string Text = null;

		public Point MousePos = Point.Empty;
		public MouseButtonStates MouseButtonState = MouseButtonStates.None;

        public TouchInformation Touch = null;
        public TouchInformation TouchStart = null;

		[NonSerialized]
        public List<DragItem> DragItems = null;

		[NonSerialized]
        internal int IDRequest;

		public bool RootDone = false;

		public bool UserInitiated = false;

		public bool Accept = true;

		public int UID;

		public int Version;

		[NonSerialized]
        public string Tag = null;

        private static int NextID = 0;

		public Command()
		{
		}

        /// <summary>
        /// Lets a plain string stand where a Command is expected, e.g. passing "Refresh" yields a
        /// new Command whose Name is "refresh".
        /// </summary>
        public static implicit operator Command(string name)
        {
            return new Command(name);
        }

		public Command(string name)
		{
			Name = name;
		}

		public Command(string name, object data) : this(name)
		{
			Data = data;
		}

		public string Name
		{
			get { return _Name; }
			// Lowercases the value and splits at the first space unless that space is at index 0.
			// For example, "Goto Main Page" gives Name "goto" and Parameter "main page", while "
			// x" stays whole as the name. Null clears the name, and a value without a space leaves
			// any earlier Parameter as it was.
			set
			{
				this._Name = value?.ToLower();
				if (_Name != null)
				{
					int sp = _Name.IndexOf(" ");
					if (sp > 0)
					{
						_Parameter = _Name.Substring(sp + 1);
						_Name = _Name.Substring(0, sp);
					}
				}
			}
		}

        public string Parameter
		{
			get { return _Parameter; }
		}

		/// <summary>
		/// Each accessor unboxes Data only when it holds exactly that value type and otherwise
		/// falls back to a default: with Data = 5, DataInt is 5 but DataBool is false and Rect is
		/// Rectangle.Empty.
		/// </summary>
		public bool DataBool
		{
            get { return (this.Data as bool?) ?? false; }
			set { this.Data = value; }
		}
		public int DataInt
		{
            get { return (this.Data as int?) ?? 0; }
			set { this.Data = value; }
		}
        public Keys Key
        {
            get { return (this.Data as Keys?) ?? Keys.None; }
            set { this.Data = value; }
        }
        public Rectangle Rect
		{
            get { return (this.Data as Rectangle?) ?? Rectangle.Empty; }
			set { this.Data = value; }
		}
        public Point Point
		{
            get { return (this.Data as Point?) ?? Point.Empty; }
			set { this.Data = value; }
		}
        
	    /// <summary>
	    /// Payload for resize commands, stored in Data through ResizeInfo so the pixel ratio
	    /// travels with the rectangle.
	    /// </summary>
	    public class ResizeInformation
        {
            public Rectangle Rect;
            public float PixelRatio;

            public ResizeInformation(Rectangle rect, float ratio)
            {
                Rect = rect;
                PixelRatio = ratio;
            }
        }

		public ResizeInformation ResizeInfo
		{
			// Yields null whenever Data holds anything other than a ResizeInformation.
			get { return Data as ResizeInformation; }
			set { Data = value; }
		}

		/// <summary>
		/// Payload that ResponseFromUrl puts into Data, pairing a transaction ID with the response
		/// text.
		/// </summary>
		public class ResponseFromUrlData
		{
			public string TransactionID;
			public string Response;

			public ResponseFromUrlData(string tid, string response)
			{
				TransactionID = tid;
				Response = response;
			}
		}
        
        public class OAuthResponse
        {
            public string Status;
            public string Token;
            public string Name;
            public string EMail;
            public string UserId;

            public OAuthResponse(string status, string token, string name, string email, string userid)
            {
                Status = status;
                Token = token;
                Name = name;
                EMail = email;
                UserId = userid;
            }
        }

		public bool HasObject
		{
			get { return this.Object != null; }
		}

		public static Command ResetInput()
		{
			return new Command("resetinput");
		}

        /// <summary>
        /// Unlike assigning Name directly, null or empty input is ignored here, keeping the current
        /// name and parameter.
        /// </summary>
        internal void SetName(string name)
        {
            if (name == null || name == string.Empty)
            {
                return;
            }
            Name = name;
        }

		internal static Command DoRefresh()
		{
			return new Command("refresh");
		}

		/// <summary>
		/// Any object is accepted as the delegate, but ExecUserFunction only runs an Action or a
		/// Func&lt;bool&gt;.
		/// </summary>
		internal static Command UserFunction(object delegateFunc)
		{
			return new Command("userfunction") { Refresh = true, Data = delegateFunc};
		}

        /// <summary>
        /// Runs an Action and reports true, or runs a Func&lt;bool&gt; and reports its result. Any
        /// other Data, including null, reports false without running anything. Exceptions from the
        /// delegate reach the caller.
        /// </summary>
        internal bool ExecUserFunction()
        {
            bool ok = true;
            var func = Data as System.Action;
            if (func != null)
            {
                func();
            }
            else
            {
                var funcBool = Data as Func<bool>;
                if (funcBool != null)
                {
                    ok = funcBool();
                }
                else
                {
                    ok = false;
                }
            }
            return ok;
        }

		/// <summary>
		/// The controller goes into Object, which DynamicCommandHandler tries first when filling a
		/// handler's first argument.
		/// </summary>
		internal static Command Open(Controller controller)
		{
			return new Command("open") { Object = controller };
		}

		internal static Command ResponseFromUrl(string tid, string response)
		{
			return new Command("responsefromurl") { Data = new ResponseFromUrlData(tid, response) };
		}
	}

    /// <summary>
    /// Keeps pending commands in a list with priority commands in a block at the front and the rest
    /// in arrival order. Entries superseded by a newer resize or scroll are set to null rather than
    /// removed, so Count includes them and Dequeue can hand back null.
    /// </summary>
    internal class CommandQueue
    {
        /// <summary>
        /// When true, every enqueue and dequeue is written to Trace with a "+" or "-" prefix.
        /// </summary>
        public static bool DoLog = false;

        List<Command> _Queue = new List<Command>();

        public int Count 
        { 
            get { return _Queue.Count; }
        }

		public void Clear()
		{
            _Queue.Clear();
		}

        public void Enqueue(Command cmd)
        {
            if (DoLog) Trace.WriteLine("+ "+cmd);
            
			if (cmd.Priority)
			{
				// FindLastIndex gives -1 when no priority command is queued, so the insert lands
				// at index 0. Queue [P1, N1, N2] plus P2 becomes [P1, P2, N1, N2].
				int lastprio = _Queue.FindLastIndex(c => c != null && c.Priority);
				_Queue.Insert(lastprio + 1, cmd);
                return;
			}

		    // Scanning from the end, only the newest entry that CommandsMatch accepts is blanked.
		    // With [resize, click, resize], a new resize nulls the third slot and is then
		    // appended, while the first resize stays.
		    for (int c = _Queue.Count - 1; c >= 0; c--)
			{
				if(CommandsMatch(cmd, _Queue[c]))
				{
					_Queue[c] = null;
                    break;
				}
			}

		    _Queue.Add(cmd);
        }

        /// <summary>
        /// Two commands match only when both are non-null, share a name, and that name is resize or
        /// scroll; every other name returns false, so those commands are never merged.
        /// </summary>
        private bool CommandsMatch(Command a, Command b)
        {
		    if (a == null || b == null) return false;
            if (a.Name != b.Name) return false;
            string name = a.Name.ToLower();
            if (name == Command.Names.Resize || name == Command.Names.Scroll) return true;
            return false;
        }

        public Command Dequeue()
        {
            // Null is returned both for an empty queue and for a front slot blanked by Enqueue;
            // Count separates the two cases.
            if (_Queue.Count <= 0) return null;
            Command cmd = _Queue[0];
            _Queue.RemoveAt(0);
            if(DoLog) Trace.WriteLine("- " + Tools.ObjString(cmd));
            return cmd;
        }
	}
}
