/*
 * Hosts a client session's main window and routes activation and raw-input messages from WndProc.
 * Raw keyboard events are grouped per device name into RawKeyboardInputQueue instances, each of
 * which buffers keys until input pauses and then sends one "hidinput" command. Every other raw
 * device event is sent at once as a "hidevent" command. NotifyDeviceChangeDeferred collapses
 * bursts of calls into a single SendDeviceInfosToServer. A nesting busy counter drives the wait
 * cursor through a one-shot timer, so a busy period that ends within 400 ms does not switch the
 * cursor on.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;

using ALBELOR.Sys;
using ALBELOR.Sys.RawInput;
using wInput = ALBELOR.Sys.RawInputHandler;

using ALBELOR.UI.Client;
using ALBELOR.UI.Manager;

namespace ALBELOR.UI.Client.Win
{

	public partial class AppWindow : Window, IClientControlContainer, IClientControl
    {


		void IClientControl.Hide() => Hide();
		void IClientControl.Show() => base.Show();

		bool IClientControl.Focus() => Focus();

		void IClientControl.Invalidate(Rectangle rect) => Invalidate(rect);

		Rectangle IClientControl.Bounds { set => Bounds = value; }


		//easy access to current mouse position on window (in screen coordinates)
		public static Point ScreenLocation;

		Image BackgroundImg;

		private IntPtr GetWindowHandle() {
			
			return (IntPtr)this.InvokeSynchronousOnUIThread(new Func<IntPtr>(() => Handle));
		}

		public IntPtr ThreadSafeHandle { get => GetWindowHandle(); }

		protected override void OnLocationChanged (EventArgs e)
		{
			// The client area's top-left corner is converted to screen coordinates, so
			// ScreenLocation follows the client origin, not the outer frame; since it is static,
			// the last window moved sets it.
			ScreenLocation = RectangleToScreen(this.ClientRectangle).Location;

			base.OnLocationChanged(e);
		}

		private bool _Running = true;
		
		/// <summary>
		/// _Running becomes false as soon as OnClosing starts, so IsValid turns false before the
		/// handle is destroyed.
		/// </summary>
		public bool IsValid { get { return _Running && IsHandleCreated; } }

		public bool ApplicationIsActive = true;


		public AppWindow(RUISession session) : base(session)
		{
			Name = "AppWindow";

			
			Stream istr = IO.GetResourceStream("app.ico");
			if (istr!=null)
			{
				try {
					Icon = new Icon(istr);
				} catch(Exception exc) {
					Debug.WriteLine("error loading appicon: " + exc.Message);
				}
			}
			else Debug.WriteLine("No window icon ressource app.ico");

			istr = IO.GetResourceStream("app.jpg");
			if (istr!=null) this.BackgroundImg = new Bitmap(istr);
			else Debug.WriteLine("No application background ressource app.jpg");

		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			// Registration needs the window handle, which exists only once the control is created,
			// so it happens here rather than in the constructor.
			ALBELOR.Sys.DeviceManagement.RegisterDeviceNotification(Handle);

		}
		
		public static bool DebugRawInput = false;

		private ALBELOR.Sys.RawInputHandler _RawInputHandler = null;

		private ALBELOR.Sys.RawInput.RawMouseManager _RawMouseManager = null;

		void RawInputHandler_DeviceRegistered(object sender, ALBELOR.Sys.RawInputHandler.DeviceEventArgs e)
		{
			var ss = Session;
			if (ss != null) ss.DeviceRegistered(e.DeviceInfo);
		}

		/// <summary>
		/// Keyboard events are buffered so that multi-key sequences arrive together; any other
		/// device type is wrapped as "hidevent" and sent at once. The method returns true in every
		/// case.
		/// </summary>
		private bool RawInputHandler_DeviceEvent(object sender, ALBELOR.Sys.RawInputHandler.DeviceEventArgs e)
		{
			switch (e.DeviceType) {
				case wInput.DeviceType.Keyboard:
					HandleRawKeyboardEvent(e);
					break;
				default:
					if (DebugRawInput) 
						Debug.WriteLine("rawinput #" + e.DeviceInfo.Handle.ToString() + " name:" + e.DeviceInfo.DeviceName + " type:" + e.DeviceInfo.DeviceType.ToString() + " X:" + e.X0.ToString() + "-> " + e.X.ToString() + " Y:" + e.Y0.ToString() + "-> " + e.Y.ToString());

					var cmd = new Manager.Command("hidevent");
					cmd.Data = e;
					SendCommand(cmd);
					break;
			}
			return true;
		}

		static bool PrimaryKeyboardSends = true;
		/// <summary>
		/// Milliseconds of quiet after a device's last key before its buffered keys are sent as one
		/// sequence.
		/// </summary>
		public static int RawInputKeyboardWaitTimeout = 200;

		public static bool IsPrimaryKeyboardInput(Keys keydata)
		{
			return PrimaryKeyboardSends;
		}

		private Dictionary<string, RawKeyboardInputQueue> RawKeyboardInputQueues = new Dictionary<string,RawKeyboardInputQueue>();
		/// <summary>
		/// Collects one device's keys while a pool thread waits for input to pause. KeyBuffer is
		/// both the data and the monitor object, and ScanBuffer is kept index-aligned with it.
		/// </summary>
		private class RawKeyboardInputQueue
		{
			internal Action<Manager.Command> SendCommand;
			public string DeviceName;

			internal void HandleRawKeyboardEvent(wInput.DeviceEventArgs e)
			{
				lock(KeyBuffer) {
					if (KeyBuffer.Count == 0) {
						//new thread that waits a moment to see if the current keyboard input is a part of a bigger sequence (e.g. HID comming in as keydown+keydown+keydown+keyup)
						ThreadPool.QueueUserWorkItem(WaitForRawInputKeyboardEndOfSequence);
					}
					KeyBuffer.Add(e.VKey);
					ScanBuffer.Add(e.MakeCode);
					
					// The pulse makes the waiter's Monitor.Wait return true, which restarts the
					// quiet period; if no waiter is waiting yet, the lost pulse does no harm
					// because the waiter also compares counts.
					Monitor.Pulse(KeyBuffer);
				}
			}

			/// <summary>
			/// The loop ends only on a timeout with an unchanged count. A lone key therefore takes
			/// two timeouts (about 400 ms by default): first 1 against -1, then 1 against 1. Keys
			/// at 0, 50 and 120 ms pulse twice, and the sequence goes out one timeout after the
			/// last key, at about 320 ms.
			/// </summary>
			void WaitForRawInputKeyboardEndOfSequence (object state)
			{
				if (DebugRawInput) Debug.WriteLine("wait for raw input end of sequence");
				int prevcount = -1;
				lock(KeyBuffer) {
					while(true) {
						bool timeout = !Monitor.Wait(KeyBuffer, RawInputKeyboardWaitTimeout);
						int count = KeyBuffer.Count;
						if (timeout && count == prevcount) break;
						prevcount = count;
					}
					// The send happens inside the lock, so keys that arrive meanwhile block until
					// the buffers are cleared, then find them empty and start a new sequence.
					if (prevcount>0) {
						var _inf = new ALBELOR.Sys.RawInputHandler.HIDInputInfo(DeviceName, ScanBuffer.ToArray(), KeyBuffer.ToArray());
						if (DebugRawInput) Debug.WriteLine(_inf.ToString());
						
						var _cmd = new Manager.Command("hidinput");
						_cmd.Data = _inf;
						SendCommand(_cmd);
						
						KeyBuffer.Clear();
						ScanBuffer.Clear();
					}
				}
			}
				
			
			internal List<Keys> KeyBuffer = new List<Keys>();
			internal List<ushort> ScanBuffer = new List<ushort>();
		}

		private object DeviceChangeLockObject = new object();
		private bool DeviceChangeWaiting = false;

		public static int DeviceChangedWaitTimeout = 250;


		/// <summary>
		/// Debounces bursts. The first call starts a pool thread, and each later call while it
		/// waits only pulses the monitor. Wait returns true on a pulse, so the loop exits only
		/// after DeviceChangedWaitTimeout ms without a call; calls at 0, 100 and 200 ms give one
		/// send at about 450 ms.
		/// </summary>
		void NotifyDeviceChangeDeferred()
		{
			lock(DeviceChangeLockObject) {
				if (DeviceChangeWaiting) {
					Monitor.Pulse(DeviceChangeLockObject);
					return;
				}
				DeviceChangeWaiting = true;
				ThreadPool.QueueUserWorkItem(_=> {
					lock(DeviceChangeLockObject) {
						while(Monitor.Wait(DeviceChangeLockObject, DeviceChangedWaitTimeout)) {}
						// The flag is cleared before the send, so a call that arrives during
						// SendDeviceInfosToServer starts a new wait instead of being dropped.
						DeviceChangeWaiting = false;
					}
					var ss = (RUISession)Session;
					if (ss != null) ss.SendDeviceInfosToServer();
				});
			}

		}

		internal void RegisterInputDevice(ALBELOR.Sys.RawInputHandler.DeviceInfo inputDevice)
		{
			if (_RawInputHandler == null) {
				Debug.WriteLine("setting up rawinput handler");
				_RawInputHandler = new ALBELOR.Sys.RawInputHandler(Handle);
				_RawInputHandler.DeviceEvent += RawInputHandler_DeviceEvent;
				_RawInputHandler.DeviceRegistered += RawInputHandler_DeviceRegistered;
			}
			Debug.WriteLine("register " + inputDevice);
			_RawInputHandler.Register(inputDevice,false);
		}

		/// <summary>
		/// Queues are keyed by device name under the dictionary lock, so differently named
		/// keyboards never share a sequence; each queue sends through this window's SendCommand.
		/// </summary>
		private void HandleRawKeyboardEvent(wInput.DeviceEventArgs e) {
			if (DebugRawInput) 
				Debug.WriteLine("rawinput #" + e.DeviceInfo.Handle.ToString() + " name:" + e.DeviceInfo.DeviceName + " key:" + e.Key + " vkey:" + e.VKey + " make:" + e.MakeCode);
			lock(RawKeyboardInputQueues) {
				RawKeyboardInputQueue q;
				var dev = e.DeviceInfo.DeviceName;
				if (!RawKeyboardInputQueues.TryGetValue(dev,out q)) {
					q = new RawKeyboardInputQueue{SendCommand = SendCommand, DeviceName = dev};
					RawKeyboardInputQueues.Add(dev,q);
				}
				q.HandleRawKeyboardEvent(e);
			}
		}

		protected override void WndProc(ref System.Windows.Forms.Message message)
		{
			// base needed for messages
			base.WndProc(ref message);
			
			// Messages are inspected after base handling, so this switch only adds behaviour and
			// never suppresses default processing.
			switch ((ALBELOR.Sys.WinApi.WindowsMessages)message.Msg) {
				case ALBELOR.Sys.WinApi.WindowsMessages.ACTIVATEAPP:
					ApplicationIsActive = ((int)message.WParam) != 0;
					if (!ApplicationIsActive) {
						ALBELOR.Sys.WinApi.PostMessage(Handle,(uint)ALBELOR.Sys.WinApi.WindowsMessages.NCACTIVATE,(IntPtr)0,(IntPtr)0);
						if (!ALBELOR.UI.Manager.Application.IsDebug) ClosePopups();
					}
					break;
				case ALBELOR.Sys.WinApi.WindowsMessages.NCACTIVATE:
					// While the application as a whole stays active, an inactive-frame NCACTIVATE
					// is answered with NCACTIVATE 1, so the frame keeps its active look; the zero
					// posted on ACTIVATEAPP passes through because ApplicationIsActive is false by
					// then.
					if ((int)message.WParam == 0 && ApplicationIsActive) ALBELOR.Sys.WinApi.SendMessage(Handle, (uint)ALBELOR.Sys.WinApi.WindowsMessages.NCACTIVATE, (IntPtr)1, (IntPtr)0);
					break;
				case ALBELOR.Sys.WinApi.WindowsMessages.INPUT: //keyboard and mouse events, e.g. RawInput
				{
					if (_RawInputHandler != null) _RawInputHandler.ProcessInputCommand(message,ApplicationIsActive);
					if (_RawMouseManager != null) {
						RawMouse raw = _RawMouseManager.UpdateRawMouse(message.LParam);
						if (raw != null && DebugRawInput) Debug.WriteLine("appwindow wndproc mouse#" + raw.Index + ": " + raw.Buttons);
					}
					break;
				}
				case ALBELOR.Sys.WinApi.WindowsMessages.DEVICECHANGE:
					HandleDeviceChangeMessage(message);
					break;
			}

		}

		/// <summary>
		/// Returns the letter of the lowest set bit, with bit 0 as A; mask 0x14 (bits 2 and 4)
		/// gives 'C', and an empty mask gives '?'.
		/// </summary>
		static char FirstDriveFromMask (ulong unitmask)
		{
			for (char drive = 'A'; drive <= 'Z'; drive++)
			{
				if ((unitmask & 1) != 0)
					return drive;
				unitmask = unitmask >> 1;
			}
			return '?';
		}

		private void ClosePopups()
		{
		}
		
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);
		}
		
		
		private delegate void SetWaitCursorDelegate();
		
		SetWaitCursorDelegate SetWaitCursorCall;

		/// <summary>
		/// Calls from the timer or other threads re-post this method to the UI thread through a
		/// cached delegate; on the UI thread the application-wide wait cursor changes only when the
		/// busy state differs.
		/// </summary>
		private void SetCursorFromBusyState() {
			if (InvokeRequired) {
				BusyTimerInfo("begininvoke setstate");
				if (SetWaitCursorCall == null) SetWaitCursorCall = SetCursorFromBusyState;
				if (Created) BeginInvoke(SetWaitCursorCall);
				else Debug.WriteLine("setcursorfrombusystate called on non-created window");
				return;
			}
			bool busy = _BusyCount > 0;
			
			if (System.Windows.Forms.Application.UseWaitCursor != busy) {
				BusyTimerInfo("setstate " + _BusyCount.ToString() + " " + (busy?" busy":" idle"));
				System.Windows.Forms.Application.UseWaitCursor = busy;
				
				// Setting the cursor back to its own position makes the new cursor shape appear
				// without waiting for the mouse to move.
				ALBELOR.Sys.WinApi.POINT pt = default(ALBELOR.Sys.WinApi.POINT);
				if (ALBELOR.Sys.WinApi.GetCursorPos(ref pt)) ALBELOR.Sys.WinApi.SetCursorPos(pt.X, pt.Y);
				
			} else BusyTimerInfo("keep state " + _BusyCount.ToString());
		}
		
		public bool IsBusy {
			get { return _BusyCount > 0; }
		}
		
		/// <summary>
		/// Calls nest by counting. Only the call that lifts the count from zero or below re-arms
		/// the 400 ms timer, and the cursor turns busy only if the timer fires while the count is
		/// still positive.
		/// </summary>
		public void BusyOn() {
			if (_BusyCount <= 0) InitBusyDelay();
			_BusyCount ++;
		}
		
		public void BusyOff() {
			_BusyCount--;
			if (_BusyCount <= 0) SetCursorFromBusyState();
		}

		private static void BusyTimerInfo(string info) {
		}
		
		private const int BusyDelayTimeMsec = 400;
		
		
		private System.Threading.Timer _BusyDelayTimer = null;
		
		private int _BusyCount = 0;
		
		private void InitBusyDelay() {
			if (_BusyDelayTimer == null) {
				var cb = new System.Threading.TimerCallback(BusyDelay_Elapsed);
				_BusyDelayTimer = new System.Threading.Timer(cb, null, BusyDelayTimeMsec, System.Threading.Timeout.Infinite);
				BusyTimerInfo("start " + BusyDelayTimeMsec.ToString());
			} else {
				_BusyDelayTimer.Change(BusyDelayTimeMsec,System.Threading.Timeout.Infinite);
				BusyTimerInfo("change " + BusyDelayTimeMsec.ToString());
			}
		}
		
		private void BusyDelay_Elapsed(object state) {
			BusyTimerInfo("elapsed");
			if (_BusyCount <= 0) return;
			SetCursorFromBusyState();
		}


        public event System.EventHandler WindowClosed;
        public event System.EventHandler WindowClosing;

		/// <summary>
		/// _Running stays false even if a WindowClosing subscriber cancels the close through the
		/// CancelEventArgs.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
			_Running = false;
            if (WindowClosing != null) WindowClosing(this, e);
			base.OnClosing (e);
		}

        
		protected override void OnClosed(EventArgs e) {
            if (WindowClosed != null) WindowClosed(this, e);
			
            base.OnClosed(e);
		}

		/// <summary>
		/// The raw input handler is released only on explicit disposal, while the busy timer is
		/// released on both paths.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && _RawInputHandler != null) {
				_RawInputHandler.Dispose();
				_RawInputHandler = null;
			}
			if (_BusyDelayTimer != null) {
				_BusyDelayTimer.Dispose();
				_BusyDelayTimer = null;
			}
			base.Dispose(disposing);
		}
        
        #region IClientControlContainer Members

        /// <summary>
        /// Children must be Controls at runtime, or the cast throws; GetChild looks a child up by
        /// control Name and gives null if it is absent or not an IClientControl.
        /// </summary>
        public void AddChild(IClientControl child) {
            Controls.Add((Control)child);
        }

        public IClientControl GetChild(string name) {
            return (Controls[name] as IClientControl);
        }

        public void BringToFront(IClientControl child) {
            Control c = (Control)child;
            c.BringToFront();
        }

        #endregion
    }
}
