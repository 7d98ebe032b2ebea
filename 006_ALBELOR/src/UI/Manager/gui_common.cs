using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Net.Sockets;

using ALBELOR.Sys;
using ALBELOR.MQ;
using ALBELOR.Net;

namespace ALBELOR.UI.Manager {
    /// <summary>
    /// Screen controller node: holds a session, a parent and children, resolves bound values by
    /// name and handles the standard commands; new instances join the parent's child list and
    /// announce themselves with an open command.
    /// </summary>
    public class Controller : IController {

        public ISession Session { get; set; }

        public IController Parent { 
            get { return _Parent; }
            set { _Parent = value; }
        }

        public List<IController> Children {
            get { return _Children; }
        }

        /// <summary>
        /// Adding the same controller twice keeps a single entry, so Close visits each child once.
        /// </summary>
        public void AddChild(IController controller) 
        {
            if (!_Children.Contains(controller))
                _Children.Add(controller);
        }

        public void RemoveChild(IController controller)
        {
            _Children.Remove(controller);
        }


        public static bool ExecuteCommandsOnObjectsDefault = false;
        /// <summary>
        /// Each instance copies the static default when it is constructed; changing the default
        /// later leaves existing controllers unchanged.
        /// </summary>
        public bool ExecuteCommandsOnObjects = ExecuteCommandsOnObjectsDefault;

        private IController _Parent = null;
        private List<IController> _Children = new List<IController>();

        private int _RefreshTimeout;

        public Controller() { }

        public Controller(ISession session) : this(session, null) { }

        /// <summary>
        /// Takes the parent's session, so the parent must not be null here.
        /// </summary>
        public Controller(IController parent) : this(parent.Session, parent) { }

        internal Controller(ISession session, IController parent) 
        { 
            Session = session; 
            Parent = parent;
            // The cast assumes the parent derives from Controller; any other IController
            // implementation throws InvalidCastException.
            if (Parent != null) ((Controller)Parent).AddChild(this);
            // Sent last, once session and parent links are set; the parameterless constructor
            // skips this step.
            SendCommand(Command.Open(this)); 
        }

        internal void SendCommand(Command cmd)
        {
            // Only a SimpleSession receives commands; for any other session type, including null,
            // the command is dropped.
            if (Session is SimpleSession)
                ((SimpleSession)Session).SendCommand(cmd);
        }

        private bool _Closed = false;
        public virtual void Close() 
        {
            // Walks backwards because a closing child normally removes itself from this list, and
            // walking from the end keeps lower indices stable.
            int max = _Children.Count;
            while ((--max) >= 0)
            {
                IController child = null;
                try {
                    child = _Children[max];
                    child.Close();
                }
                catch (Exception e) 
                {
                    Trace.WriteLine("error closing child controller: " + e.ToString());
                }

                // If the child stayed in the list after closing, it is removed here so the loop
                // cannot revisit it; with children [A,B,C], closing C must leave two entries.
                if (_Children.Count > max) 
                {
                    try {
                        child = _Children[max];
                        Trace.WriteLine("controller not removed from childen - missing base call in close overload? " + child.GetType().FullName);
                        _Children.Remove(child);
                    }
                    catch (Exception e) {
                        Trace.WriteLine("error removing controller in second try: " + e.ToString());
                    }
                }
            }

            // Detaches from the parent after the children, so the parent's own reverse walk sees
            // the list shrink.
            if (Parent != null) ((Controller)Parent).RemoveChild(this);

            // A second close only traces and runs the teardown again; it is not blocked.
            if (_Closed) Trace.WriteLine("controller closed twice: " + Tools.GetStackInfo());
            _Closed = true;
        }

        public bool Closed 
        {
            get { return _Closed; }
        }

        public class NoneClass {};
        public object None 
        {
            // Returns a fresh instance on each read, so two reads never compare equal by
            // reference.
            get { return new NoneClass(); }
        }


        /// <summary>
        /// Shared across all controllers and never cleared, so each type:name pair is traced only
        /// once per process.
        /// </summary>
        public static HashSet<string> ResolveErrors = new HashSet<string>();

        public virtual object GetValue(object obj, string source) 
        {
            // A null source or "none" (any case) means no binding.
            if (source == null || String.Compare(source, "none", true) == 0)
                return Latebound.Empty;

            // Lookup order: the bound object, then this controller's members, then a method call
            // on this controller with the object as argument, then the session; the first hit
            // wins.
            object val = Latebound.NotFound;

            if (obj != null) val = Latebound.GetResolvedValue(obj, source);

            if (val == Latebound.NotFound) 
                val = Latebound.GetResolvedValue(this, source);

            if (val == Latebound.NotFound) 
                val = Latebound.Call(this, source, obj);

            if (val == Latebound.NotFound) 
                val = Latebound.GetResolvedValue(Session, source);

            if (val == Latebound.NotFound)
            {
                try {
                    string objType = Tools.ObjType(obj);

                    // For example, obj of type Order with source "Total" gives the key
                    // "Order:Total".
                    string key = objType + ":" + source;
                    if (!ResolveErrors.Contains(key))
                    {
                        ResolveErrors.Add(key);
                        Trace.WriteLine("* cannot resolve " + source + " in [" + objType + "]=" + Tools.ObjString(obj) + " - missing public property?");
                    }
                } finally { }
            }

            return val;
        }

        public virtual Type GetValueType(object obj, string src) 
        {
            if (src == null || String.Compare(src, "none", true) == 0)
                return null;

            Type type = null;

            // Unlike GetValue, this looks only at the object and the controller, never the
            // session; null means unknown.
            if (obj != null) type = Latebound.GetValueType(obj, src);
            if (type == null) type = Latebound.GetValueType(this, src);

            return type;
        }
  
        public virtual object SetValue(object obj, string src, object val) 
        {
            if (src == null || String.Compare(src, "none", true) == 0)
                return Latebound.Empty;

            // Writes go to the object first and fall back to the controller; the session is never
            // written. Returns NotFound when neither accepts the value.
            object item = Latebound.NotFound;

            if (obj != null) 
                item = Latebound.SetResolvedValue(obj, src, val);

            if (item == Latebound.NotFound)
                item = Latebound.SetResolvedValue(this, src, val);

            return item;
        }

        public virtual bool OnCommand(Command cmd) 
        {
            if (cmd == null) {
                // A null command is a caller error, not an unhandled command.
                throw new Exception("no command given");
            }

            // Dynamic handlers run before the built-in names and can take over any of them.
            if (DynamicCommandHandler.Execute(this, cmd, false)) return true;

            switch (cmd.Name)
            {
                case "savedata":
                    Refresh();
                    return true;

                case "validate":
                    Validate();
                    Refresh();
                    return true;

                case "open": 
                    return true;

                case "close": Close(); return true;

                case "printpreview": Print(true); return true;
                case "printdocument": Print(false); return true;

                case "runvnc": VNCRunner.RunVNC(); return true;

                // cmd.Data must hold a Keys value, or the unboxing cast throws.
                case "keydown": HandleKeyDown((System.Windows.Forms.Keys)cmd.Data); return true;
            }

            // False tells the caller the command was not handled here.
            return false;
        }

        private void HandleKeyDown(System.Windows.Forms.Keys key) 
        { 
        }

        public virtual void Validate() { }

        private void Print(bool showpreview) {}
        public object PageViewSource 
        {
          get { return null; }
        }

        public int RefreshTimeout
        {
            get { return _RefreshTimeout; }
            set { _RefreshTimeout = value; }
        }

        public void QueueCommand(Func<bool> func) 
        {
          if (Session != null) Session.QueueCommand(func);
        }

        public void QueueCommand(Action action) 
        {
          if (Session != null) Session.QueueCommand(action);
        }

        public void SendToClient(object obj) 
        {
            if (Session is ALBELOR.UI.Manager.Session)
                ((ALBELOR.UI.Manager.Session)Session).SendToClient(obj);
        }
        public void SendToClient(string name, object data)
        {
            if (Session is ALBELOR.UI.Manager.Session)
                ((ALBELOR.UI.Manager.Session)Session).SendToClient(name, data);
        }

        public void QueuePoolWorker(Action action) 
        {
            QueuePoolWorker(action, 0);
        }

        public void QueuePoolWorker(Action action, int refreshtimeout) 
        {
            // Unlike QueueCommand, pool work without a session fails loudly instead of being
            // dropped.
            if (Session == null) 
                throw new NullReferenceException("missing session");

            // A non-zero timeout stays set while the worker runs and is reset to 0 by the
            // completion callback; 0 leaves the current value alone.
            if (refreshtimeout != 0)
                RefreshTimeout = refreshtimeout;

            Session.QueuePoolWorker(
                action, () => { if (refreshtimeout != 0) RefreshTimeout = 0; }
            );
        }

        public void Refresh() 
        {
            if (Session != null) { Session.Refresh(default(TimeSpan)); }
        }

        public bool NeedsRefresh
        {
            // These properties pass straight through to the session and throw when Session is
            // null.
            get => Session.NeedsRefresh;
            set => Session.NeedsRefresh = value;
        }
        
        public bool NeedsResync
        { 
            get => Session.NeedsResync;
            set => Session.NeedsResync = value;
        }

        public virtual Languages ContentLanguage
        { 
            get => Session.Language;
        }
    }  


#if MIRROR // never created; needs session members of an older version (README)
    /// <summary>
    /// Second viewer session that collects copies of the messages the followed session produces and
    /// hands them out on poll.
    /// </summary>
    internal class Mirror: BaseSession<Mirror> {
        private MessageList _Messages;
        private Session _Session;

        public static int MirrorMaxWaitTime = 10000;

        protected override void HandleGotoHash(Command cmd, int id)
        {

        }
        
        public Mirror(ISession session) : base(null) 
        {
            // Throws InvalidCastException unless the session is a Session.
            _Session = (Session)session;
            _Messages = new MessageList();
            // Starts with one refresh message, so the first poll returns at once instead of
            // waiting.
            _Messages.Add(Message.AutoRefresh());
            _Session.AddMirror(this);
        }

        public void AddMessages(MessageList messages) 
        {
            if (messages == null || messages.Count == 0) return;
            lock(_Messages) 
            {
                foreach (var m in messages) _Messages.Add(m);
                // Wakes a poller blocked in GetTransformedMessages.
                Monitor.Pulse(_Messages);
            }
        }        

        public override string GetTransformedMessages()
        {
            lock(_Messages) {
                // Waits at most MirrorMaxWaitTime milliseconds (10000 = 10 s), then transforms
                // whatever is queued, which may be nothing.
                if (_Messages.Count == 0) Monitor.Wait(_Messages, MirrorMaxWaitTime);
                return Session.GetTransformedMessages(_Messages);
            }
        }

        public override void Terminate()
        {
            base.Terminate();
            // Unregisters so the followed session stops feeding messages into this mirror.
            if (_Session != null)
                _Session.RemoveMirror(this);
        }

        public override CacheImage GetImage(int id) => _Session.GetImage(id);
        public override IMimeContent GetContent(int id) => _Session.GetContent(id);

        public override void ResetCallId() {}

    }
#endif
	
    [Obsolete("Use generic application variant instead for type safe instance access")]
    public abstract class Session : Session<Session> {
      public Session(SessionStartupInfo info) : base(info) {}
    }
 
}
