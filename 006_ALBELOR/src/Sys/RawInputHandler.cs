using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Devices.HID;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.XPath;
using System.Drawing;
using ALBELOR.Sys.GlobalHook;

namespace ALBELOR.Sys
{
    /// <summary>
    /// raw keyboard input for HID controllers
    /// </summary>
    public sealed class RawInputHandler : IDisposable
    {
        #region fields

        public static bool DebugMode = false;

        public static bool DebugModeMouse = true;

        public static bool DebugModeKeyboard = true;

        private const int RIDEV_INPUTSINK = 0x00000100;

        private List<DeviceInfo> _RegisteredDevices = new List<DeviceInfo>();

        private bool AllMiceRegistered = false;

        private List<RegisteredUsageInfo> RegisteredUsageInfoList = new List<RegisteredUsageInfo>();

        private static HashSet<DeviceType> _UnknownDeviceTypes = new HashSet<DeviceType>();

        private nint WindowHandle;

        private HIDMessageFilter _MessageFilter = null;

        private EventHandler<MouseEventExtArgs> _MouseHookAnyEventHandler = null;

        private Point _LastMousePos;
        #endregion

        #region constructor
        /// <summary>
        /// create handler
        /// </summary>
        /// <param name="hwnd">the HWND handle to register the raw inout device</param>
        public RawInputHandler(nint hwnd)
        {
            WindowHandle = hwnd;
        }
        #endregion

        #region global mouse hook (for interception of rawinput mice)
        /// <summary>
        /// Moves and left button messages from the global hook are marked handled, so the real
        /// system cursor does not react to them; ignored mice get their clicks and moves
        /// re-injected through HookManager instead.
        /// </summary>
        private void HookManager_MouseAny(object sender, MouseEventExtArgs e)
        {
            _LastMousePos = Cursor.Position;
            switch((WinApi.WindowsMessages)e.Message)
            {
                case WinApi.WindowsMessages.MOUSEMOVE:
                    e.Handled = true;
                    break;

                case WinApi.WindowsMessages.LBUTTONDOWN:
                case WinApi.WindowsMessages.LBUTTONUP:
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region raw input methodes
        /// <summary>
        /// register a device for certain usage
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="usUsagePage"></param>
        /// <param name="usUsage"></param>
        /// <param name="dwFlags"></param>
        private static void RegisterRawInputDevices(nint hwnd, ushort usUsagePage, ushort usUsage, int dwFlags)
        {
            RAWINPUTDEVICE[] rid = new RAWINPUTDEVICE[1];

            rid[0].usUsagePage = usUsagePage;
            rid[0].usUsage = usUsage;
            rid[0].dwFlags = dwFlags;
            rid[0].hwndTarget = hwnd;

            if (RegisterRawInputDevices(rid, (uint)rid.Length, (uint)Marshal.SizeOf(rid[0])) == false)
            {
                //Handle error
                string m = String.Format("Failed to register raw input device(s). for hwnd:{0} page:{1} usage:{2} flags:{3}", hwnd, usUsagePage, usUsage, dwFlags);
                Debug.WriteLine(m);
                throw new ApplicationException(m);
            }
            else
            {
                if (DebugMode)
                {
                    string r = String.Format("rawinputhandler.debug register ok for for hwnd:{0} page:{1} usage:{2} flags:{3}", hwnd, usUsagePage, usUsage, dwFlags);
                    Debug.WriteLine(r);
                }
            }
        }

        // parse descriptions from registry
        private static void ReadRegistry(string item, out String devDescription, out String devClass)
        {
            // extract registry information
            if (item == null || item.Length < 4)
            {
                devDescription = item;
                devClass = "?";
                return;
            }

            // The first four characters of the device path are dropped, and the rest is split on
            // '#' into the Enum subkey path of type, subtype and instance, which gives the
            // DeviceDesc and Class values.
            item = item.Substring(4);
            string[] ids = item.Split('#');

            if (ids.Length < 3)
            {
                devDescription = "?? " + item;
                devClass = "?";
                return;
            }

            string dType = ids[0];
            string dSubType = ids[1];
            string dGUID = ids[2];

            RegistryKey rk = Registry.LocalMachine;
            string keyName = String.Format(@"System\CurrentControlSet\Enum\{0}\{1}\{2}", dType, dSubType, dGUID);
            // OpenSubKey returns null when the key is missing, and in that case the description
            // falls back to the device path.
            rk = rk.OpenSubKey(keyName);
            if (rk == null)
            {
                devDescription = "?? " + item;
                devClass = "?";
                return;
            }

            devDescription = (string)rk.GetValue("DeviceDesc");
            devClass = (string)rk.GetValue("Class");
        }

        // get device name
        private static string GetDeviceName(nint hDevice)
        {
            uint pcbSize = 0;
            // The first call only asks for the buffer length; if Windows reports 0 there is
            // nothing to read and null is returned.
            GetRawInputDeviceInfo(hDevice, CRidiDevicename, IntPtr.Zero, ref pcbSize);

            if (pcbSize == 0)
                return null;

            IntPtr pString = Marshal.AllocHGlobal((int)pcbSize);

            try
            {
                GetRawInputDeviceInfo(hDevice, CRidiDevicename, pString, ref pcbSize);
                // The name is read as ANSI because the extern binds GetRawInputDeviceInfo with the
                // default charset.
                string deviceName = Marshal.PtrToStringAnsi(pString);
                return deviceName;
            }
            finally
            {
                Marshal.FreeHGlobal(pString);
            }
        }

        // get device info from rid struct
        private static RawInput.RID_DEVICE_INFO GetDeviceInfo(nint hDevice)
        {
            RawInput.RID_DEVICE_INFO idevProperties;
            idevProperties = new RawInput.RID_DEVICE_INFO();

            // determine buffer size
            int structSize = Marshal.SizeOf(typeof(RawInput.RID_DEVICE_INFO));

            // call with size requirement
            idevProperties.cbSize = (uint)structSize;
            uint pcbSize = 0;
            // GetRawInputDeviceInfo returns a uint, so the comparison with 0 can never be true and
            // failure is caught only by the zero-size check below.
            if (0 > GetRawInputDeviceInfo(hDevice, CRidiDeviceInfo, IntPtr.Zero, ref pcbSize)) throw new Exception("cannot read device info for hdev " + hDevice);
            if (0 == pcbSize) throw new Exception("invalid struct size " + pcbSize + " for for hdev " + hDevice);
            // The buffer is sized to the larger of the managed struct and the size Windows asks
            // for, so that neither the native write nor StructureToPtr goes past the end of the
            // buffer.
            if (structSize < pcbSize) structSize = (int)pcbSize;

            // alloc buffer
            IntPtr pRawInputDeviceInfo = Marshal.AllocHGlobal(structSize);
            // copy our struct to buffer
            Marshal.StructureToPtr(idevProperties, pRawInputDeviceInfo, true);

            try
            {
                // retrieve struct
                if (0 > GetRawInputDeviceInfo(hDevice, CRidiDeviceInfo, pRawInputDeviceInfo, ref pcbSize)) throw new Exception("cannot read device info struct for hdev " + hDevice);

                // read back struct from buffer
                idevProperties = (RawInput.RID_DEVICE_INFO)Marshal.PtrToStructure(pRawInputDeviceInfo, typeof(RawInput.RID_DEVICE_INFO));
                return idevProperties;
            }
            finally
            {
                Marshal.FreeHGlobal(pRawInputDeviceInfo);
            }
        }

        private static string DumpBuffer(uint pcbSize, IntPtr pData)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < pcbSize; i++)
            {
                byte reportByte = Marshal.ReadByte(new IntPtr(pData.ToInt64() + i));
                sb.Append(" " + i + ":" + reportByte.ToString("X2"));
            }
            string text = sb.ToString();
            return text;
        }

        private static string DumpBuffer(byte[] buffer)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach (var b in buffer) sb.Append(" " + i++ + ":" + b.ToString("X2"));
            return sb.ToString();
        }


        // read device list
        private static List<RAWINPUTDEVICELIST> GetRawInputDeviceList()
        {
            List<RAWINPUTDEVICELIST> devs = new List<RAWINPUTDEVICELIST>();

            int iSizex = Marshal.SizeOf(typeof(RAWINPUTDEVICELIST));

            // get count of devices
            uint iCount = 0;
            // The first call with a null buffer only returns the device count in iCount and must
            // return 0.
            uint iResult = GetRawInputDeviceList(IntPtr.Zero, ref iCount, (uint)iSizex);
            if (0 != iResult) throw new Exception("cannot enumerate raw input devices (error " + iResult + ")");

            // mem alloc for device list
            IntPtr pRawInputDeviceList = Marshal.AllocHGlobal((int)(iSizex * iCount));

            // get device list
            if (IntPtr.Zero != pRawInputDeviceList)
            {
                try
                {
                    GetRawInputDeviceList(pRawInputDeviceList, ref iCount, (uint)iSizex);
                    for (int i = 0; i < iCount; i++)
                    {
                        // get device
                        IntPtr hdev = new IntPtr(pRawInputDeviceList.ToInt64() + iSizex * i);
                        RAWINPUTDEVICELIST rid = (RAWINPUTDEVICELIST)Marshal.PtrToStructure(hdev, typeof(RAWINPUTDEVICELIST));

                        // add device unless already listed
                        if (!devs.Exists(dev => dev.hDevice == rid.hDevice)) devs.Add(rid);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pRawInputDeviceList);
                }
            }

            return devs;
        }

        /// <summary>
        /// enumerate all rawinput devices
        /// </summary>
        /// <returns></returns>
        public static List<DeviceInfo> EnumerateDevices()
        {
            List<DeviceInfo> devs = new List<DeviceInfo>();
            List<RAWINPUTDEVICELIST> deviceList = GetRawInputDeviceList();
            Debug.WriteLine("rawinputdevices: " + deviceList.Count);

            // enumerate rawinput devices
            foreach (RAWINPUTDEVICELIST rInfo in deviceList)
            {
                // skip devices twice listed (rawinput bug?)
                nint hDevice = rInfo.hDevice;
                // A second duplicate check keeps one DeviceInfo for each handle.
                if (devs.Exists(dev => dev.Handle == hDevice))
                {
                    // skip
                    continue;
                }

                // get device name
                string deviceName = GetDeviceName(hDevice);
                // get device info struct
                RawInput.RID_DEVICE_INFO idevProperties = GetDeviceInfo(hDevice);

                // init device info
                DeviceInfo dInfo = new DeviceInfo();
                dInfo.DeviceName = deviceName;
                dInfo.Handle = hDevice;
                dInfo.DeviceType = rInfo.dwType;
                // add/update device info
                switch (rInfo.dwType)
                {
                    case DeviceType.HID:
                        dInfo.HIDVendor = idevProperties.hid.dwVendorId;
                        dInfo.HIDProduct = idevProperties.hid.dwProductId;
                        dInfo.HIDVersion = idevProperties.hid.dwVersionNumber;
                        break;

                    case DeviceType.Keyboard:
                        break;

                    case DeviceType.Mouse:
                        break;

                    case DeviceType.OEM:
                        break;
                }

                // try to gather input mechanism infos from registry
                ReadRegistry(deviceName, out dInfo.Name, out dInfo.ClassName);

                // try to read capacities
                using (HumanInterfaceDevice d = new HumanInterfaceDevice(dInfo.DeviceName))
                {
                    dInfo.Capacities = d.Capacities;
                    dInfo.Attributes = d.Attributes;
                }

                Debug.WriteLine("  input device " + dInfo);
                devs.Add(dInfo);
            }

            return devs;
        }

        // check if command is a rawinput command
        /// <summary>
        /// process windows message command
        /// </summary>
        /// <param name="message"></param>
        public bool ProcessInputCommand(Message message, bool appIsActive)
        {
            // read struct size for dynamic dispatch at DeviceInfo.Handler
            uint structSize = default(uint);
            uint structRIHdrSize = (uint)Marshal.SizeOf(typeof(RAWINPUTHEADER));
            // The first call with a null buffer only fills structSize with the required byte
            // count; the second call below copies the data and must return exactly that count,
            // otherwise the input is dropped.
            GetRawInputData(message.LParam, CRidInput, IntPtr.Zero, ref structSize, structRIHdrSize);

            IntPtr pData = Marshal.AllocHGlobal((int)structSize);
            if (pData == IntPtr.Zero)
            {
                if (DebugMode) Debug.WriteLine("cannot allocate buffer for " + structSize + " bytes in processinputcommand");
                return false;
            }

            try
            {
                if (GetRawInputData(message.LParam, CRidInput, pData, ref structSize, structRIHdrSize) != structSize)
                {
                    return false; // error
                }

                // build right struct from buffer
                RAWINPUT raw = (RAWINPUT)Marshal.PtrToStructure(pData, typeof(RAWINPUT));
                IntPtr deviceHandle = raw.header.hDevice;
                if (IntPtr.Zero == deviceHandle) return false;

                // get device
                DeviceInfo dInfo = GetRegisteredDevice(deviceHandle);
                if (dInfo == null)
                {
                    if (DebugMode) Debug.WriteLine(String.Format("rawinput handle #{0:X} is no registered device", deviceHandle.ToInt64()));
                    return false;
                }

                // Input from a device that is not marked Global is delivered only while the
                // application is active; global devices are processed even without focus because
                // they are registered with RIDEV_INPUTSINK.
                if (!appIsActive && !dInfo.Global)
                {
                    if (DebugMode) Debug.WriteLine(String.Format("rawinput {0} input ignored because app is not active or input hook not global", dInfo));
                    return false;
                }

                // handle--------------------------------------------------------------
                switch (raw.header.dwType)
                {
                    // dispatches

                    // keyboard
                    case DeviceType.Keyboard:
                        HandleKeyInput(dInfo, ref message, ref raw);
                        return true;  // handled       

                    // mouse
                    case DeviceType.Mouse:
                        HandleMouseInput(dInfo, ref message, ref raw);
                        return true; // handled

                    case DeviceType.HID:
                        int headerSize = Marshal.SizeOf(typeof(RAWINPUTHEADERHID));
                        // The report bytes start right after the fixed RAWINPUTHEADERHID part
                        // (header plus dwSizHid and dwCount), so everything past that in the
                        // structSize returned by GetRawInputData is raw report data, covering
                        // dwCount reports of dwSizHid bytes each.
                        int bufferSize = (int)structSize - headerSize;
                        byte[] buffer = new byte[bufferSize];
                        IntPtr buf = new IntPtr(pData.ToInt64() + headerSize);
                        Marshal.Copy(buf, buffer, 0, bufferSize);
                        HandleHIDInput(dInfo, ref message, ref raw, buffer);
                        return true; // handled

                    case DeviceType.OEM:
                    case DeviceType.Unknown:
                        break;

                    // unknown
                    default:
                        Debug.WriteLine("raw.header.type:" + raw.header.dwType);
                        break;
                }
            }

            finally
            {
                Marshal.FreeHGlobal(pData);
            }

            return false;
        }

        // handle any raw HID input
        private void HandleHIDInput(DeviceInfo dInfo, ref Message message, ref RAWINPUT raw, byte[] bytes)
        {
            // echo
            if (DebugMode)
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in bytes) sb.Append(b.ToString("X2") + " ");
                Debug.WriteLine(string.Format("rawinput hid vid:{3:X4} pid:{4:X4} count:{0} sizhid:{1} buffer:{2}", raw.hid.dwCount, raw.hid.dwSizHid, sb.ToString(), dInfo.HIDVendor, dInfo.HIDProduct));
            }

            // send event
            if (null != DeviceEvent)
            {
                // check for redundant input (e.g. two or mor buttons 
                // produce the same hid controller report)
                if (dInfo.NotifyOnChangeOnly)
                {
                    // incoming controller state
                    HIDControllerState unchangedState = new HIDControllerState(dInfo.HidController, bytes);
                    // With NotifyOnChangeOnly, a report that parses to the stored controller state
                    // is dropped, so listeners only see state changes.
                    if (unchangedState.Equals(dInfo.HidControllerState)) return; // unchanged
                    Debug.WriteLine("change hid state " + unchangedState);
                    dInfo.HidControllerState = unchangedState;
                }

                DeviceEvent(this, new DeviceEventArgs(dInfo, bytes));
            }
        }

        // handle any raw mouse input
        private void HandleMouseInput(DeviceInfo dInfo, ref Message message, ref RAWINPUT ri)
        {
            int moveX = ri.mouse.lLastX; // the horizontal position of the mouse has changed by this number of points
            int moveY = ri.mouse.lLastY; // the vertical position of the mouse has changed by this number of points

            // MouseX and MouseY sum all relative deltas, and their setters keep the previous sum
            // in MouseX0 and MouseY0; for example a MouseX of 10 followed by lLastX 3 gives MouseX
            // 13 and MouseX0 10.
            dInfo.MouseX += moveX;
            dInfo.MouseY += moveY;
            dInfo.MouseDX = moveX;
            dInfo.MouseDY = moveY;
            dInfo.MouseButtons = ri.mouse.ulButtons;

            // An ignored mouse does not raise DeviceEvent; its input is fed back as synthetic
            // messages. ulButtons value 1 is taken as left down and 2 as left up, and anything
            // else, including 0, is replayed as a move.
            if (dInfo.IgnoredMouse)
            {
                if (DebugMode && DebugModeMouse) Debug.WriteLine(DateTime.Now +" "+ dInfo.Name + " ignoredmouse b:" + dInfo.MouseButtons + " x:" + dInfo.MouseX + " y:" + dInfo.MouseY + " dx:" + moveX + " dy:" + moveY);
                if (1 == dInfo.MouseButtons) HookManager.InjectLButtonDown();
                else if (2 == dInfo.MouseButtons) HookManager.InjectLButtonUp();
                else HookManager.InjectMouseMove(dInfo);
            }
            else if (null != DeviceEvent)
            {
                bool handled = DeviceEvent(this, new DeviceEventArgs(dInfo));
            }
        }

        // handle any raw key input
        private void HandleKeyInput(DeviceInfo dInfo, ref Message message, ref RAWINPUT raw)
        {
            var kbMessage = (int)raw.keyboard.Message;

            if (DebugMode && DebugModeKeyboard) Debug.WriteLine(string.Format("rawinputkey hdev={0:X} dwtype={1} count={2} kbmsg={3}", raw.header.hDevice, raw.header.dwType, raw.hid.dwCount, (WinApi.WindowsMessages)kbMessage));

            // extract data            
            uint keyMessage = raw.keyboard.Message;
            if (IsKeyUpOrDown(keyMessage))
            {
                ushort key = raw.keyboard.VKey;
                ushort makeCode = raw.keyboard.MakeCode;
                ushort flags = raw.keyboard.Flags;

                if (DebugMode && DebugModeKeyboard)
                {
                    Debug.WriteLine(String.Format("key:{0} make:{1} flags:{2} extra:{3} msg:{4} res:{5}",
                        key, makeCode, flags, raw.keyboard.ExtraInformation, keyMessage,
                        raw.keyboard.Reserved));
                }

                // fire event
                if (null != DeviceEvent)
                {
                    // msb bit isn't set by rawinput
                    if ((flags & 0x0001) != 0)
                        makeCode |= 0xF000;

                    // filter
                    bool handled = DeviceEvent(this, new DeviceEventArgs(dInfo, (Keys)key, makeCode));

                    // feed/reset message filter
                    if (handled) if (_MessageFilter != null)
                        {
                            if (DebugMode && DebugModeKeyboard) Debug.WriteLine("  filternextkeyboard " + _MessageFilter.FilterNextKeyboard + "=>true");
                            _MessageFilter.FilterNextKeyboard = true;
                        }
                }
            }
            else
            {
                // msg alien struct
                if (DebugMode && DebugModeKeyboard) Debug.WriteLine("  unknown rawinput key message");
            }
        }
        #endregion

        #region misc
        // decode keystrokes
        private static bool IsKeyOrSysKeyUpOrDown(uint msg)
        {
            return false
                 || msg == (uint)WinApi.WindowsMessages.KEYDOWN
                 || msg == (uint)WinApi.WindowsMessages.KEYUP
                 || msg == (uint)WinApi.WindowsMessages.SYSKEYDOWN
                 || msg == (uint)WinApi.WindowsMessages.SYSKEYUP
          ;
        }

        // decode keystrokes
        private static bool IsKeyUpOrDown(uint msg)
        {
            return false
                 || msg == (uint)WinApi.WindowsMessages.KEYDOWN
                 || msg == (uint)WinApi.WindowsMessages.KEYUP
          ;
        }

        // determine device type from an appcommand lparam
        private static DeviceType GetDeviceType(int param)
        {
            DeviceType type;
            // The high word of an appcommand lParam carries the device bits in its 0xF000 nibble;
            // for example 0x8000 maps to Mouse, 0x1000 to OEM, and any other value counts as
            // Keyboard.
            switch ((ushort)(param >> 16) & CFappcommandMask)
            {
                case CFappcommandOem:
                    type = DeviceType.OEM;
                    break;
                case CFappcommandMouse:
                    type = DeviceType.Mouse;
                    break;
                default:
                    type = DeviceType.Keyboard;
                    break;
            }
            return type;
        }

        // find registered device-info via device handle

        private DeviceInfo GetRegisteredDevice(nint handle)
        {
            return _RegisteredDevices.Find(dev => dev.Handle == handle);
        }
        #endregion
        #region HID interfaces

        // events that others are interested in 
        /// <summary>
        /// allow observing classes to react on hid inputs
        /// </summary>
        public event DeviceEventHandler DeviceEvent;

        /// <summary>
        /// allow observing classes get notified, when a device is being registered
        /// </summary>
        public event EventHandler<DeviceEventArgs> DeviceRegistered;

        /// <summary>
        /// enumerate available devices and return as info list
        /// </summary>
        /// <returns></returns>
        public static DeviceInfos GetInputDeviceInfos()
        {
            DeviceInfos infos = new DeviceInfos();
            List<DeviceInfo> devList = RawInputHandler.EnumerateDevices();
            infos.Devices = devList;
            return infos;
        }

        // register input device
        /// <summary>
        /// register a device info instance for receiving input events
        /// </summary>
        /// <param name="inputDevice">info about input device</param>
        /// <param name="ignore">register a mouse whose input is intercepted and reinjected</param>
        internal void Register(DeviceInfo inputDevice, bool ignore = false)
        {
            lock (_RegisteredDevices)
            {
                // check if device is already registered
                var existing = GetRegisteredDevice(inputDevice.Handle);
                // A device registered again returns early; the only change made is that a call
                // without ignore turns an ignored mouse back into a normal one.
                if (null != existing)
                {
                    // filter?
                    if (!ignore && existing.IgnoredMouse) existing.IgnoredMouse = false;
                    return;
                }

                HidCapacities capa = inputDevice.Capacities;
                ushort page = capa.UsagePage;
                ushort usage = capa.Usage;
                int flags = 0;

                bool isMouse = inputDevice.DeviceType == DeviceType.Mouse;
                // The mouse hook is attached only once, and Dispose removes it through the stored
                // delegate, so _MouseHookAnyEventHandler must keep the same instance that was
                // added.
                if (isMouse)
                {
                    // register hook interceptor for any mouse input
                    if (null == _MouseHookAnyEventHandler)
                    {
                        _MouseHookAnyEventHandler = HookManager_MouseAny;
                        HookManager.MouseAny += _MouseHookAnyEventHandler;
                        Debug.WriteLine("rawinputhandler:globalmousehook.set");
                    }

                    // register as general mouse handler (required!)
                    if (page == 0)
                    {
                        page = 1;
                        usage = (ushort)HIDUsageOnPage1.Mouse;
                    }
                    flags = RIDEV_INPUTSINK;
                }
                else if (inputDevice.Global)
                {
                    flags = RIDEV_INPUTSINK;
                }


                // Devices whose page is still 0 after the mouse default are never registered with
                // Windows and never added to _RegisteredDevices.
                if (page == 0)
                {
                    // don't register unknown/unsupported devices
                    Debug.WriteLine("--- register ignored: unknown usage page " + page + " and usage " + usage + " for device " + inputDevice);
                    return;
                }


                // check if device+page+usage is already registered
                bool notsame =
                !_RegisteredDevices.Exists(dev => dev.Handle == inputDevice.Handle
                && dev.Capacities.UsagePage == page
                && dev.Capacities.Usage == usage);

                if (notsame)
                {
                    Debug.WriteLine("+++ register input page " + page + " usage " + usage + " for " + inputDevice);

                    // keyboards receive events independent from window focus
                    if (page == 1 && (usage == (ushort)HIDUsageOnPage1.Keyboard || usage == (ushort)HIDUsageOnPage1.Keypad))
                    {
                        flags = RIDEV_INPUTSINK; // RIDEV_INPUTSINK

                        // register HID interceptor,
                        // reroute inputsink-windows messages to properly focussed window
                        if (null == _MessageFilter)
                        {
                            _MessageFilter = new HIDMessageFilter();
                            Application.AddMessageFilter(_MessageFilter);
                            Debug.WriteLine("    rawinputhandler:messagefilter.set for inputsink keyboard reroute");
                        }
                    }

                    // register device
                    RegisterRawInputDevices(WindowHandle, page, usage, flags);

                    // add to list
                    _RegisteredDevices.Add(inputDevice);

                    // setup mouse
                    if (isMouse)
                    {
                        inputDevice.Global = true;
                        if (ignore) inputDevice.IgnoredMouse = true;
                        else 
                            RegisterAllMice();
                    }

                    // stamp usage known
                    if (null != DeviceRegistered) DeviceRegistered(this, new DeviceEventArgs(inputDevice));
                }
            }
        }


        private void RegisterAllMice()
        {
            // Register calls RegisterAllMice while holding the _RegisteredDevices lock, and the
            // nested Register calls take that same lock again, which is allowed because C# locks
            // are reentrant on one thread. AllMiceRegistered stops the recursion on later calls.
            lock (this)
            {
                if (AllMiceRegistered) return;
                List<DeviceInfo> enu = EnumerateDevices();
                foreach (DeviceInfo d in enu)
                    if (d.DeviceType == DeviceType.Mouse)
                        Register(d, true);
                AllMiceRegistered = true;
            }
        }

        // send output report to device .. more work attached left
        private static void SpeechMikeLEDs(DeviceInfo inputDevice, ushort page)
        {
            // SpeechMike is -96, which casts to ushort 0xFFA0, a vendor-defined page.
            if (page != unchecked((ushort)HIDUsageOnPage1.SpeechMike)) return;

            ushort size = inputDevice.Capacities.OutputReportByteLength;
            byte[] outputValues = new byte[size];
            outputValues[1] = 0x02;

            while (true)
            {
                StringBuilder sb = new StringBuilder();
                for (int b = 0; b < outputValues.Length; b++) sb.Append(" " + b + ":" + outputValues[b].ToString("X2"));
                Debug.WriteLine("press enter values (index value pairs in hex) to send to speech mike" + sb);
                string pushed = Console.ReadLine();
                if (string.IsNullOrEmpty(pushed) || string.IsNullOrEmpty(pushed.Trim()))
                {
                    Debug.WriteLine("bye :)");
                    break;
                }

                string[] indvals = pushed.Split(' ');
                // The input is read as hex index and value pairs separated by single spaces; a
                // leftover token with no partner is skipped, and an index past the report length
                // throws.
                for (int s = 0; s < indvals.Length - 1; )
                {
                    int index = int.Parse(indvals[s++], NumberStyles.HexNumber);
                    int value = int.Parse(indvals[s++], NumberStyles.HexNumber);
                    outputValues[index] = (byte)value;
                }

                SendOutputReport(inputDevice, outputValues);
            }
        }

        private static void Receive(DeviceInfo inputDevice)
        {
            string device = inputDevice.DeviceName;

            // connect to read events
            HumanInterfaceDevice dev = new HumanInterfaceDevice(device);
            dev.ReportReceived += (EventHandler<HidEventArgs>)dev_ReportReceived;
            dev.Connect();
        }

        static void dev_ReportReceived(object sender, HidEventArgs e)
        {
            Debug.WriteLine("got hidevent " + ((HumanInterfaceDevice)sender).DevicePath + " " + DumpBuffer(e.Report));
        }

        /// <summary>
        /// writes an output buffer to an HID device
        /// </summary>
        /// <param name="device"></param>
        /// <param name="bytes"></param>
        public static void SendOutputReport(DeviceInfo device, byte[] bytes)
        {
            try
            { 
                string sDevice = device.DeviceName;

                // open with read/write access (see msdn-hiddll samples) to
                // enable writing output/feature reports 
                using (SafeFileHandle deviceHandle = Kernel32.CreateFile(sDevice, FileAccess.ReadWrite, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, Kernel32.EFileAttributes.Overlapped, IntPtr.Zero))
                {
                    if (deviceHandle.IsInvalid) throw new Exception("error opening " + sDevice + " for read/write");
                    HumanInterfaceDevice.HidD_SetOutputReport(deviceHandle.DangerousGetHandle(), bytes, (uint)bytes.Length);
                    // The last Win32 error is read right after HidD_SetOutputReport and any
                    // nonzero value counts as failure, but every exception in this method is only
                    // written to debug output and never passed to the caller.
                    int le = Marshal.GetLastWin32Error();
                    if (le != 0) throw new Exception("error setting output report: " + le);
                }
            }
            catch (Exception x)
            {
                Debug.WriteLine("error sending " + bytes.Length + " bytes to " + device.DeviceName + ": " + x.Message);
            }
        }
        #endregion
        #region structs

        /// <summary>
        /// handler for device input events, returns true if the input was handled
        /// </summary>
        public delegate bool DeviceEventHandler(object sender, DeviceEventArgs e);

        /// <summary>
        /// hid input information (device, scan codes and keys)
        /// </summary>
        [Serializable]
        public class HIDInputInfo
        {
            public readonly string DeviceName;
            public readonly System.Windows.Forms.Keys[] Keys;
            public readonly ushort[] ScanCodes;

            /// <summary>
            /// ctor
            /// </summary>
            public HIDInputInfo(string deviceName, ushort[] scanCodes, System.Windows.Forms.Keys[] keys)
            {
                DeviceName = deviceName;
                ScanCodes = scanCodes;
                Keys = keys;
            }

            private string KeysAsString
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (System.Windows.Forms.Keys k in Keys) sb.Append(" " + k);
                    return sb.ToString();
                }
            }

            public string ScanCodesString
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (ushort s in ScanCodes) sb.Append(s.ToString("X4") + " ");
                    return sb.ToString();
                }
            }

            public override string ToString()
            {
                return "hidinput " + DeviceName + " scans:" + ScanCodesString + " keys:" + KeysAsString;
            }
        }

        /// <summary>
        /// collection of hid input informations
        /// </summary>
        [Serializable]
        public class DeviceInfos
        {
            /// <summary>
            /// list of input devices
            /// </summary>
            public List<DeviceInfo> Devices;

            /// <summary>
            /// ctor
            /// </summary>
            public DeviceInfos()
            { }
        }

        /// <summary>
        /// device information
        /// </summary>
        [Serializable]
        public class DeviceInfo
        {
            public bool Global;
            public bool IgnoredMouse;
            public string DeviceName;
            public DeviceType DeviceType;
            public HIDController HidController;
            public HIDControllerState HidControllerState;
            private long _Handle;
            public nint Handle
            {
                get { return new IntPtr(_Handle); }
                // The handle is stored as a long, which lets the value go into the serialized
                // [Serializable] form as a plain number.
                set { _Handle = ((IntPtr)value).ToInt64(); }
            }
            public byte[] LastBytesReceived;
            public string Name;
            public string Source;
            public string ClassName;
            public HidCapacities Capacities;
            public HidAttributes Attributes;

            // mouse button states (1 is set, otherwise zero
            internal ulong MouseButtons;

            // last mouse position
            internal int MouseX0 { get; set; }
            internal int MouseX
            {
                get { return _MouseX; }
                set
                {
                    MouseX0 = _MouseX;
                    _MouseX = value;
                }
            }
            // last mouse position
            internal int MouseY0 { get; set; }
            internal int MouseY
            {
                get { return _MouseY; }
                set
                {
                    MouseY0 = _MouseY;
                    _MouseY = value;
                }
            }
            private int _MouseX;
            private int _MouseY;

            // last mouse movements
            public int MouseDX;
            public int MouseDY;

            public uint HIDProduct;
            public uint HIDVersion;
            public uint HIDVendor;

            public bool NotifyOnChangeOnly = false;

            public override string ToString()
            {
                return "#" + Handle.ToString("X") + " dev:" + DeviceName +
                    " type:" + DeviceType +
                    " name:" + Name +
                    " source:" + Source +
                    " global:" + Global +
                    " page:" + Capacities.UsagePage +
                    " usage:" + Capacities.Usage +
                    (DeviceType == DeviceType.HID ?
                    " " + HIDVendor.ToString("X4") + ":" + HIDProduct.ToString("X4") + ":" + HIDVersion.ToString("X4")
                    : string.Empty);
            }
        }

        /// <summary>
        /// custom input event
        /// </summary>
        [Serializable]
        public class DeviceEventArgs : EventArgs
        {
            // device info
            private DeviceInfo _DeviceInfo;

            // last known key and state
            public ushort Key;
            public ushort MakeCode;
            public Keys VKey;

            // last known mouse coords     
            public int X;
            public int X0;
            public int Y;
            public int Y0;
            public int DX;
            public int DY;
            public ulong Buttons;

            // last known hid buffer
            public byte[] Bytes;

            // device quick access
            public DeviceType DeviceType { get { return _DeviceInfo.DeviceType; } }

            /// <summary>
            /// create eventargs for mouse device
            /// </summary>
            /// <param name="dInfo"></param>
            public DeviceEventArgs(DeviceInfo dInfo)
            {
                _DeviceInfo = dInfo;
                X = dInfo.MouseX;
                Y = dInfo.MouseY;
                X0 = dInfo.MouseX0;
                Y0 = dInfo.MouseY0;
                DX = dInfo.MouseDX;
                DY = dInfo.MouseDY;
                Buttons = dInfo.MouseButtons;
            }

            /// <summary>
            /// create eventargs for HID device
            /// </summary>
            /// <param name="dInfo"></param>
            /// <param name="bytes"></param>
            public DeviceEventArgs(DeviceInfo dInfo, byte[] bytes)
            {
                _DeviceInfo = dInfo;
                Bytes = bytes;
            }

            /// <summary>
            /// crate eventargs for keyboard device
            /// </summary>
            /// <param name="dInfo"></param>
            /// <param name="key"></param>
            /// <param name="makecode"></param>
            public DeviceEventArgs(DeviceInfo dInfo, Keys key, ushort makecode)
            {
                _DeviceInfo = dInfo;
                VKey = key;
                Key = (ushort)key;
                MakeCode = makecode;
            }
            /// <summary>
            /// full data of device info for hid handling
            /// </summary>
            public DeviceInfo DeviceInfo
            {
                get { return _DeviceInfo; }
                set { _DeviceInfo = value; }
            }
        }

        /// <summary>
        /// custom filter to redirect mismatched windows messages (typically due to
        /// improper window focus) 
        /// </summary>
        private class HIDMessageFilter : IMessageFilter
        {
            /// <summary>
            /// discard or pass next keyboard rawinput message
            /// </summary>
            public bool FilterNextKeyboard { get; set; }

            /// <summary>
            /// discard or pass next mouse move rawinput message
            /// </summary>
            public bool FilterNextMouseMove { get; set; }

            [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
            public bool PreFilterMessage(ref Message m)
            {
                bool handled = false;

                // extract data
                uint keyMessage = (uint)m.Msg;
                if (IsKeyUpOrDown(keyMessage))
                {
                    if (DebugMode && DebugModeKeyboard) Debug.WriteLine(String.Format("rawinput.prefilter.key {0} w:{1:X4} l:{2:X8} h:{3:X} filternext:{4}"
                        , (WinApi.WindowsMessages)m.Msg, m.WParam, m.LParam, m.HWnd, FilterNextKeyboard));
                    // The flag suppresses exactly one key message and then resets, so the
                    // suppression stays paired one to one with a handled raw key event.
                    if (FilterNextKeyboard)
                    {
                        handled = true;
                        FilterNextKeyboard = false;
                    }
                }
                else switch (m.Msg)
                    {
                        case (int)WinApi.WindowsMessages.MOUSEMOVE:
                            if (DebugMode && DebugModeMouse) Debug.WriteLine("rawinput.prefilter.mouse " + m.Msg + " wparam:" + m.WParam + " lparam:" + m.LParam + " hwnd:" + m.HWnd + " filternext:" + FilterNextMouseMove);
                            // FilterNextMouseMove is only read and cleared here and is never set
                            // to true by the code shown, so mouse move messages pass through this
                            // filter.
                            if (FilterNextMouseMove)
                            {
                                handled = true;
                                FilterNextMouseMove = false;
                            }
                            break;
                        default:
                            break;
                    }

                return handled;
            }
        }

        /// <summary>
        /// struct for registered devices
        /// </summary>
        private class RegisteredUsageInfo
        {
            // device page
            public ushort UsagePage;
            // device usage
            // -> device
            public ushort Usage;

            public override string ToString()
            {
                return "{page:" + UsagePage + ",usage:" + Usage + "}";
            }

        }
        #endregion
        #region raw input icall and structs

        /// <summary>
        /// http://msdn.microsoft.com/en-US/library/dd145661.aspx
        /// </summary>
        /// <param name="pRawInputDeviceList"></param>
        /// <param name="uiNumDevices"></param>
        /// <param name="cbSize"></param>
        /// <returns></returns>
        [DllImport("User32.dll")]
        static extern uint GetRawInputDeviceList(nint pRawInputDeviceList, ref uint uiNumDevices, uint cbSize);

        /// <summary>
        /// http://msdn.microsoft.com/en-US/library/dd145682.aspx
        /// </summary>
        /// <param name="hDevice"></param>
        /// <param name="uiCommand"></param>
        /// <param name="pData"></param>
        /// <param name="pcbSize"></param>
        /// <returns></returns>
        [DllImport("User32.dll")]
        static extern uint GetRawInputDeviceInfo(nint hDevice, uint uiCommand, nint pData, ref uint pcbSize);

        /// <summary>
        /// http://msdn.microsoft.com/en-US/library/dd145688.aspx
        /// </summary>
        /// <param name="pRawInputDevice"></param>
        /// <param name="uiNumDevices"></param>
        /// <param name="cbSize"></param>
        /// <returns></returns>
        [DllImport("User32.dll")]
        static extern bool RegisterRawInputDevices(RAWINPUTDEVICE[] pRawInputDevice, uint uiNumDevices, uint cbSize);

        /// <summary>
        /// http://msdn.microsoft.com/en-US/library/dd145686.aspx
        /// </summary>
        /// <param name="hRawInput"></param>
        /// <param name="uiCommand"></param>
        /// <param name="pData"></param>
        /// <param name="pcbSize"></param>
        /// <param name="cbSizeHeader"></param>
        /// <returns></returns>
        [DllImport("User32.dll")]
        static extern uint GetRawInputData(nint hRawInput, uint uiCommand, nint pData, ref uint pcbSize, uint cbSizeHeader);


        /// <summary>
        /// http://msdn.microsoft.com/en-US/library/dd145693.aspx
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct RAWINPUTDEVICELIST
        {
            public nint hDevice;
            [MarshalAs(UnmanagedType.U4)]
            public DeviceType dwType;
        }

        /// <summary>
        /// http://msdn.microsoft.com/en-US/library/dd145689%28v=vs.85%29.aspx
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RAWINPUTDEVICE
        {
            [MarshalAs(UnmanagedType.U2)]
            public ushort usUsagePage;
            [MarshalAs(UnmanagedType.U2)]
            public ushort usUsage;
            [MarshalAs(UnmanagedType.U4)]
            public int dwFlags;
            public nint hwndTarget;
        }

        /// <summary>
        /// http://msdn.microsoft.com/en-US/library/dd145482.aspx
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct RAWINPUT
        {
            [FieldOffset(0)]
            public RAWINPUTHEADERMOUSE headermouse;
            [FieldOffset(0)]
            public RAWINPUTHEADERKEYBOARD headerkeyboard;
            /// <summary>
            /// All three header variants overlay offset 0, so header is read through headermouse
            /// whatever the real type is; only the payload accessor that matches header.dwType
            /// holds meaningful data.
            /// </summary>
            [FieldOffset(0)]
            public RAWINPUTHEADERHID headerhid;

            /// <summary>
            /// The header sits at the same position in every variant, so reading it through the
            /// mouse view is valid for keyboard and HID input as well.
            /// </summary>
            public RAWINPUTHEADER header
            {
                get { return headermouse.header; }
            }

            public RAWMOUSE mouse
            {
                get { return headermouse.mouse; }
            }

            public RAWKEYBOARD keyboard
            {
                get { return headerkeyboard.keyboard; }
            }

            public RAWHID hid
            {
                get { return headerhid.hid; }
            }
        };

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/ms645566.aspx
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RAWHID
        {
            [MarshalAs(UnmanagedType.U4)]
            public int dwSizHid;
            [MarshalAs(UnmanagedType.U4)]
            public int dwCount;
            //ommit bRawData
        }

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/ms645562.aspx
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RAWKEYBOARD
        {
            [MarshalAs(UnmanagedType.U2)]
            public ushort MakeCode;
            [MarshalAs(UnmanagedType.U2)]
            public ushort Flags;
            [MarshalAs(UnmanagedType.U2)]
            public ushort Reserved;
            [MarshalAs(UnmanagedType.U2)]
            public ushort VKey;
            [MarshalAs(UnmanagedType.U4)]
            public uint Message;
            [MarshalAs(UnmanagedType.U4)]
            public uint ExtraInformation;
        }

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/ms645578.aspx
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct RAWMOUSE
        {
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.U2)]
            public ushort usFlags;
            /// <summary>
            /// ulButtons and buttonsStr share offset 4, so the same four bytes can be read either
            /// as one flags value or as button flags plus button data.
            /// </summary>
            [FieldOffset(4)]
            [MarshalAs(UnmanagedType.U4)]
            public uint ulButtons;
            [FieldOffset(4)]
            public BUTTONSSTR buttonsStr;
            [FieldOffset(8)]
            [MarshalAs(UnmanagedType.U4)]
            public uint ulRawButtons;
            [FieldOffset(12)]
            public int lLastX;
            [FieldOffset(16)]
            public int lLastY;
            [FieldOffset(20)]
            [MarshalAs(UnmanagedType.U4)]
            public uint ulExtraInformation;
        }

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/aa299374%28VS.60%29.aspx
        /// </summary>
        internal struct BUTTONSSTR
        {
            [MarshalAs(UnmanagedType.U2)]
            public ushort usButtonFlags;
            [MarshalAs(UnmanagedType.U2)]
            public ushort usButtonData;
        }

        /// <summary>
        /// http://msdn.microsoft.com/en-US/library/dd145486.aspx
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RAWINPUTHEADER
        {
            [MarshalAs(UnmanagedType.U4)]
            public DeviceType dwType;
            [MarshalAs(UnmanagedType.U4)]
            public int dwSize;
            public nint hDevice;
            public nint wParam;
        }

        /// <summary>
        /// http://msdn.microsoft.com/en-US/library/dd145487.aspx
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RAWINPUTHEADERMOUSE
        {
            public RAWINPUTHEADER header;
            public RAWMOUSE mouse;
        }

        /// <summary>
        /// http://msdn.microsoft.com/en-US/library/dd145485.aspx
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RAWINPUTHEADERKEYBOARD
        {
            public RAWINPUTHEADER header;
            public RAWKEYBOARD keyboard;
        }

        /// <summary>
        /// http://msdn.microsoft.com/en-US/library/dd145484.aspx
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RAWINPUTHEADERHID
        {
            public RAWINPUTHEADER header;
            public RAWHID hid;
        }

        /// <summary>
        /// http://msdn.microsoft.com/en-US/library/dd145669.aspx
        /// HID UsageTable.h / HidUsage
        /// http://www.usb.org/developers/devclass_docs/pdcv11.pdf
        /// http://msdn.microsoft.com/en-us/library/ff545352.aspx
        /// http://msdn.microsoft.com/en-us/library/ff545350.aspx
        /// http://msdn.microsoft.com/en-us/library/ff541255.aspx
        /// </summary>
        private enum HIDUsageOnPage1 : int
        {
            //
            // Usages from Generic Desktop Page (0x01)
            //
            Undefined = (int)0x00,
            Pointer = (int)0x01, // CA
            Mouse = (int)0x02,  // CA
            Reserved = (int)0x03,
            Joystick = (int)0x04, // CA (physical)
            GamePad = (int)0x05, // CA (physical)
            Keyboard = (int)0x06, // CA or NAry (logical)
            Keypad = (int)0x07,
            MultiAxisController = (int)0x08,
            //Tablet PC System Controls
            TabletPcControls = (int)0x09,
            // Speech mike leds (page 0xFFA0 as signed value)
            SpeechMike = -96,
        }

        /// <summary>
        /// http://msdn.microsoft.com/en-US/library/dd145699.aspx
        /// </summary>
        public enum DeviceType : int
        {
            Mouse = 0, // Type is RIM_TYPEMOUSE
            Keyboard = 1, // Type is RIM_TYPEKEYBOARD
            HID = 2, // Type is RIM_TYPEHID
            /// <summary>
            /// DeviceType values 0 to 2 follow the RIM_TYPE constants in the raw input headers, and
            /// ProcessInputCommand lets Unknown and OEM fall through without handling them.
            /// </summary>
            Unknown = -1,
            OEM = 10,
        }

        // device info flags
        private const uint CRidiDeviceInfo = 0x2000000b;

        // retrieve device name
        private const uint CRidiDevicename = 0x20000007;

        // retrieve rawinput
        private const uint CRidInput = 0x10000003;

        // fcmd mask
        private const int CFappcommandMask = 0x0000F000;

        // fcmd mouse
        private const int CFappcommandMouse = 0x00008000;

        // fcmd oem
        private const int CFappcommandOem = 0x00001000;

        // hoem key
        private const int CVkOemClear = 0x000000FE;
        private const int CVkLastkey = 0x000000FE;

        public const int BreakCode = 0x0000F000;
        #endregion

        #region IDisposable Members

        /// <summary>
        /// dispose this class
        /// </summary>
        public void Dispose()
        {
            // Both the message filter and the hook are set to null after they are removed, so
            // calling Dispose again, including from the finalizer, does nothing.
            if (null != _MessageFilter)
            {
                Application.RemoveMessageFilter(_MessageFilter);
                _MessageFilter = null;
            }
            if (null != _MouseHookAnyEventHandler)
            {
                HookManager.MouseAny -= _MouseHookAnyEventHandler;
                _MouseHookAnyEventHandler = null;
            }
        }
        /// <summary>
        /// The finalizer runs Dispose on the finalizer thread, so the message filter removal and
        /// hook unsubscription can happen off the UI thread if the handler was never disposed
        /// explicitly.
        /// </summary>
        ~RawInputHandler()
        {
            Dispose();
        }

        #endregion

    }
}
