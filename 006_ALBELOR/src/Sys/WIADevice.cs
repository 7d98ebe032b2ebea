/*
 * Wraps a Windows Image Acquisition device. A device is picked by ID or through the system
 * selection dialog, then connected, and the property sets of the device and its first item are
 * indexed by name and ID. Typed properties read and write resolutions and document handling flags
 * through null-tolerant extension methods, which log each read. Scan transfers one page at a time
 * and raises ImageScanned with each page's bytes, looping while the feeder is selected and reports
 * paper ready. A run ends with a call carrying null data and a null exception, or, on failure,
 * with one call carrying the exception.
 */
using System;
using System.Collections.Generic;
using WIA;
using System.Diagnostics;
namespace ALBELOR.Sys
{
    internal static partial class WiaPropertyExtender
    {
        /// <summary>
        /// Returns null for a missing property, so failed WiaPropertyMap lookups pass through
        /// quietly; otherwise it reads Value once and writes the name, ID and value to the debug
        /// output.
        /// </summary>
        public static object GetValue(this WIA.Property prop)
        {
            if (prop == null)
                return null;
            object val = prop.Value;
            System.Diagnostics.Debug.WriteLine("get " + prop.Name + "[" + prop.PropertyID + "] " + Tools.ObjString(val));
            return val;
        }
        /// <summary>
        /// A missing property reads as 0, so the flag properties built on it then report no flags
        /// set; a Value that is not a boxed int makes the unboxing cast throw.
        /// </summary>
        public static int GetInt(this WIA.Property prop)
        {
            if (prop == null) return 0;
            return (int)GetValue(prop);
        }
        public static string GetString(this WIA.Property prop)
        {
            if (prop == null) return null;
            return (string)GetValue(prop);
        }
        /// <summary>
        /// Writing to a missing property is silently ignored, and so is SetString below.
        /// </summary>
        public static void SetInt(this WIA.Property prop, int val)
        {
            if (prop == null) return;
            object oval = val;
            SetValue(prop, oval);
        }
        public static void SetString(this WIA.Property prop, string val)
        {
            if (prop == null) return;
            object oval = val;
            SetValue(prop, oval);
        }
    }
    public class WIADevice : IDisposable
    {
        public static void WriteLine(string msg)
        {
            System.Diagnostics.Debug.WriteLine(msg);
        }

        #region device selection for scanner
        /// <summary>
        /// ShowSelectDevice gets AlwaysSelectDevice true and CancelError false, so the dialog
        /// appears even when only one device exists, and a cancelled dialog returns null instead of
        /// throwing.
        /// </summary>
        static string SelectDeviceDialog(WiaDeviceType devicetyp)
        {
            WriteLine("SelectDeviceDialog for " + devicetyp.ToString());
            var dialog = new WIA.CommonDialogClass();
            var dev = dialog.ShowSelectDevice(devicetyp, true, false);
            if (dev != null)
            {
                var id = dev.DeviceID;
                WriteLine("Device selected: " + id);
                return id;
            }
            else
            {
                WriteLine("No device selected");
                return null;
            }
        }
        public static string SelectScannerDeviceDialog()
        {
            return SelectDeviceDialog(WiaDeviceType.ScannerDeviceType);
        }
        public static string SelectDeviceDialog()
        {
            return SelectDeviceDialog(WiaDeviceType.UnspecifiedDeviceType);
        }
        #endregion

        /// <summary>
        /// Snapshot of every device the WIA device manager reports at the moment of the call, each
        /// logged by ID.
        /// </summary>
        static List<WIA.DeviceInfo> ListDevices()
        {
            var list = new List<WIA.DeviceInfo>();
            var mgr = new WIA.DeviceManagerClass();
            foreach (WIA.DeviceInfo dev in mgr.DeviceInfos)
            {
                WriteLine("wiadevice: " + dev.DeviceID);
                list.Add(dev);
            }
            return list;
        }

        #region device properties

        private const string HorizontalResolutionProp = "Horizontal Resolution";
        private const string VerticalResolutionProp = "Vertical Resolution";
        private const string PagesProp = "Pages";

        private const string DeviceDocumentHandlingCapabilitiesProp = "Document Handling Capabilities";
        private const string DeviceDocumentHandlingSelectProp = "Document Handling Select";
        private const string DeviceDocumentHandlingStatusProp = "Document Handling Status";

        /// <summary>
        /// A device may report several bits at once; for example, 0x3 means Feed plus Flat.
        /// </summary>
        [Flags]
        public enum DeviceDocumentHandlingCapabilitiesFlags
        {
            Feed = 0x1,
            Flat = 0x2,
            DetectFlat = 0x4,
            DetectScan = 0x8,
            DetectFeed = 0x10,
            DetectDup = 0x20,
        }

        /// <summary>
        /// Written to Document Handling Select; Feeder is the bit that HasMorePages checks.
        /// </summary>
        [Flags]
        public enum DeviceDocumentHandlingSelectFlags : uint
        {
            Feeder = 0x1,
            Flatbed = 0x2,
            Duplex = 0x4,
            FrontFirst = 0x8,
            BackFirst = 0x10,
            FrontOnly = 0x20,
            BackOnly = 0x40,
            NextPage = 0x80,
            Prefeed = 0x100,
            AutoAdvance = 0x200,
        }
        /// <summary>
        /// Read from Document Handling Status; FeedReady is the bit that HasMorePages requires.
        /// </summary>
        [Flags]
        public enum DeviceDocumentHandlingStatusFlags : uint
        {
            FeedReady = 0x1,
            FlatReady = 0x2,
            DupReady = 0x4,
            FlatCoverUp = 0x8,
            PathCoverUp = 0x10,
            PaperJam = 0x20,
        }
        #endregion

        /// <summary>
        /// Set by the constructor along with DeviceProperties; TheItem and ItemProperties hold the
        /// device's first item.
        /// </summary>
        public WIA.Device TheDevice;
        public WiaPropertyMap DeviceProperties;
        public WIA.Item TheItem;
        public WiaPropertyMap ItemProperties;

        /// <summary>
        /// Indexes a WIA property collection by ID and by name at construction; Dictionary.Add
        /// throws if two properties share a name or an ID. Unknown keys return null after a debug
        /// message, and the extension methods treat that null as a missing property.
        /// </summary>
        public class WiaPropertyMap
        {
            Dictionary<string, WIA.Property> _PropsByName = new Dictionary<string, WIA.Property>();
            Dictionary<int, WIA.Property> _PropsByID = new Dictionary<int, WIA.Property>();
            public WiaPropertyMap(WIA.Properties properties)
            {
                foreach (WIA.Property prop in properties)
                {
                    _PropsByID.Add(prop.PropertyID, prop);
                    _PropsByName.Add(prop.Name, prop);
                    // The cast to object lets ?. handle a null Value while logging.
                    WriteLine(prop.Name + "[" + prop.PropertyID + "]=" + ((object)prop.Value)?.ToString());
                }
            }

            public WIA.Property this[string name]
            {
                get
                {
                    WIA.Property prop;
                    if (!_PropsByName.TryGetValue(name, out prop))
                        Debug.WriteLine("cannot find property with name " + name);
                    return prop;
                }
            }
            public WIA.Property this[int id]
            {

                get
                {
                    WIA.Property prop;
                    if (!_PropsByID.TryGetValue(id, out prop))
                        Debug.WriteLine("cannot find property with id " + id);
                    return prop;
                }
            }
        }
        /// <summary>
        /// ID ranges are spaced by 1024 reserved IDs, which gives the first IDs in the trailing
        /// comments; the two document handling IDs are 3074 + 13 = 3087 and 3074 + 14 = 3088.
        /// </summary>
        private class WIA_PROPERTIES
        {
            public const uint WIA_RESERVED_FOR_NEW_PROPS = 1024;
            public const uint WIA_DIP_FIRST = 2;
            public const uint WIA_DPA_FIRST = WIA_RESERVED_FOR_NEW_PROPS + 2; //1026
            public const uint WIA_DPC_FIRST = WIA_RESERVED_FOR_NEW_PROPS + WIA_RESERVED_FOR_NEW_PROPS + 2; //2050
            public const uint WIA_DPS_FIRST = WIA_RESERVED_FOR_NEW_PROPS + WIA_RESERVED_FOR_NEW_PROPS + WIA_RESERVED_FOR_NEW_PROPS + 2; //3074
            public const uint WIA_DPS_DOCUMENT_HANDLING_STATUS = WIA_DPS_FIRST + 13;
            public const uint WIA_DPS_DOCUMENT_HANDLING_SELECT = WIA_DPS_FIRST + 14;
        }
        /// <summary>
        /// WIA_ERROR_PAPER_EMPTY equals the base value plus 3, as its trailing comment states.
        /// </summary>
        private class WIA_ERRORS
        {
            public const uint BASE_VAL_WIA_ERROR = 2149646336; //0x80210000;
            public const uint WIA_ERROR_PAPER_EMPTY = 2149646339; //STIERR(WIA_ERROR_PAPER_EMPTY, 0x0003);
        }

        /// <summary>
        /// Resolution properties live on the item, not on the device; a missing one reads 0, and
        /// writes to it are dropped.
        /// </summary>
        public int HorizontalResolution { get { return WiaPropertyExtender.GetInt(ItemProperties[HorizontalResolutionProp]); } set { WiaPropertyExtender.SetInt(ItemProperties[HorizontalResolutionProp], value); } }
        public int VerticalResolution { get { return WiaPropertyExtender.GetInt(ItemProperties[VerticalResolutionProp]); } set { WiaPropertyExtender.SetInt(ItemProperties[VerticalResolutionProp], value); } }
        /// <summary>
        /// Device-level page count, which Scan resets to 1 before each transfer.
        /// </summary>
        int Pages { get { return WiaPropertyExtender.GetInt(DeviceProperties[PagesProp]); } set { WiaPropertyExtender.SetInt(DeviceProperties[PagesProp], value); } }
        public DeviceDocumentHandlingCapabilitiesFlags DeviceDocumentHandlingCapabilities { get { return (DeviceDocumentHandlingCapabilitiesFlags)WiaPropertyExtender.GetInt(DeviceProperties[DeviceDocumentHandlingCapabilitiesProp]); } set { WiaPropertyExtender.SetInt(DeviceProperties[DeviceDocumentHandlingCapabilitiesProp], (int)value); } }
        /// <summary>
        /// Converting through uint keeps the high flag bits intact between the stored int and the
        /// unsigned enum.
        /// </summary>
        public DeviceDocumentHandlingSelectFlags DeviceDocumentHandlingSelect { get { return (DeviceDocumentHandlingSelectFlags)(uint)WiaPropertyExtender.GetInt(DeviceProperties[DeviceDocumentHandlingSelectProp]); } set { WiaPropertyExtender.SetInt(DeviceProperties[DeviceDocumentHandlingSelectProp], (int)(uint)value); } }
        public DeviceDocumentHandlingStatusFlags DeviceDocumentHandlingStatus { get { return (DeviceDocumentHandlingStatusFlags)(uint)WiaPropertyExtender.GetInt(DeviceProperties[DeviceDocumentHandlingStatusProp]); } set { WiaPropertyExtender.SetInt(DeviceProperties[DeviceDocumentHandlingStatusProp], (int)(uint)value); } }
        
        /// <summary>
        /// Reports more pages only when the feeder is selected and reports paper ready; with the
        /// flatbed selected this is always false, so Scan does a single transfer.
        /// </summary>
        bool HasMorePages
        {
            get
            {
                bool morePages = false;
                // Check if feeder is activated...
                if ((this.DeviceDocumentHandlingSelect & DeviceDocumentHandlingSelectFlags.Feeder) != 0)
                {
                    morePages = ((this.DeviceDocumentHandlingStatus & DeviceDocumentHandlingStatusFlags.FeedReady) != 0);
                }
                return morePages;
            }
        }


        /// <summary>
        /// Raised with (data, null) for each page, then once with (null, null) on normal
        /// completion, or once with (null, ex) on failure.
        /// </summary>
        public event ImageScannedDelegate ImageScanned;
        /// <summary>
        /// Set by Cancel and cleared at the start of each Scan.
        /// </summary>
        bool Canceled = false;



        /// <summary>
        /// Format IDs passed to Item.Transfer; Scan defaults to BMP.
        /// </summary>
        private static class WIAFormat
        {
            public const string BMP = "{B96B3CAB-0728-11D3-9D7B-0000F81EF32E}";
            public const string PNG = "{B96B3CAF-0728-11D3-9D7B-0000F81EF32E}";
            public const string GIF = "{B96B3CB0-0728-11D3-9D7B-0000F81EF32E}";
            public const string JPEG = "{B96B3CAE-0728-11D3-9D7B-0000F81EF32E}";
            public const string TIFF = "{B96B3CB1-0728-11D3-9D7B-0000F81EF32E}";
        }
        #region constructor
        /// <summary>
        /// Connects to the device whose DeviceID matches exactly and throws ArgumentException if
        /// none is listed. WIA collections are 1-based, so Items[1] is the first item.
        /// </summary>
        public WIADevice(string deviceid)
        {
            WIA.DeviceInfo devinfo = ListDevices().Find(
                delegate(WIA.DeviceInfo _devinfo)
                {
                    return _devinfo.DeviceID == deviceid;
                });
            if (devinfo == null) throw new ArgumentException("cannot find device with id " + deviceid);
            TheDevice = devinfo.Connect();

            DeviceProperties = new WiaPropertyMap(TheDevice.Properties);

            //assume first item is what we want:
            TheItem = TheDevice.Items[1];

            ItemProperties = new WiaPropertyMap(TheItem.Properties);


        }
        #endregion

        /// <summary>
        /// The flag is checked only after a page has been delivered, so a transfer already under
        /// way still completes and is reported.
        /// </summary>
        public void Cancel()
        {
            Canceled = true;
        }

        public delegate void ImageScannedDelegate(byte[] imagedata, System.Exception ex);
        /// <summary>
        /// Runs synchronously on the calling thread, and all results arrive through ImageScanned;
        /// Pages is set back to 1 before every transfer, and the loop fetches each further page.
        /// </summary>
        public void Scan(string format = WIAFormat.BMP)
        {
            Canceled = false;
            try
            {
                do
                {
                    if (Pages != 1) Pages = 1;

                    WriteLine("wia scanning");
                    var imag = (WIA.ImageFile)TheItem.Transfer(format);
                    WriteLine("scanned");

                    // BinaryData holds the encoded image file bytes in the requested format.
                    byte[] data = (byte[])imag.FileData.BinaryData;
                    if (ImageScanned != null)
                        ImageScanned(data, null);

                } while (HasMorePages && !Canceled);
            }
            catch (System.Exception ex)
            {
                // A failure ends the run: the exception is reported once, and the return skips the
                // final (null, null) call.
                WriteLine("wia exception: " + ex.ToString());
                if (ImageScanned != null)
                    ImageScanned.Invoke(null, ex);
                return;
            }
            // The (null, null) call tells listeners that scanning finished normally.
            if (ImageScanned != null)
                ImageScanned(null, null);
        }
        public void Dispose()
        {
        }
    }

}
