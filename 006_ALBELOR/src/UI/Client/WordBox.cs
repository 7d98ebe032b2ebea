/*
 * Wraps a Word application and document through Office interop so the document can be shown inside
 * a client window. Each instance joins the static ObjectList. The static before-close and
 * before-save handlers use this list to map a document back to its box, by comparing GetIdVal's
 * result with UniqueId. FindAndSetWindowHandle uses the same list to take over a window handle
 * another box already holds. Once WindowHandle is known, setting Parent wraps that window in a
 * WindowContainer whose bounds follow Rectangle. Document properties go through late-bound
 * reflection calls, and SaveDocToBytes serialises the document into a byte array through OLE
 * structured storage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;

using ALBELOR.Sys;
using static ALBELOR.Sys.OleApi;

using ALBELOR.UI.Manager;
using ALBELOR.UI.Elements;

using Msg = ALBELOR.UI.Message.Message;

using dnWinApi = ALBELOR.Sys.WinApi;
using WordApi = Microsoft.Office.Interop.Word;
using WordInterOp = Microsoft.Office.Interop.Word.WdSaveFormat;

using Word = Microsoft.Office.Interop.Word;

namespace ALBELOR.UI.Client
{
    public partial class WordBox : IUserControl, IDisposable
    {
        private WordApi.Application _Application;
        private WordApi.Document _Document;
        private WindowContainer _Container;
        private Rectangle _Rectangle;
        private IStorage _WordStorage;
        public string UniqueId;
        private bool _Active;
        /// <summary>
        /// Each WordBox is added in its constructor; lookups by document id, by window caption and
        /// by shared Application all search this list.
        /// </summary>
        public static List<WordBox> ObjectList = new List<WordBox>();
        public bool ReadOnly {
            get{ return this._ReadOnly; }
            set { this._ReadOnly = value; }
        }
            

        
        public bool Embedded = true;
        private bool _ReadOnly = false;
        public bool BlockSaveAs = false;
        private bool _Visible = false;
        private IntPtr _WindowHandle = IntPtr.Zero;
        private IClientControlContainer _Parent = null;

        public WordBox()
        {
            
            WordBox.ObjectList.Add(this);
        }

        
        /// <summary>
        /// Exercises the late-bound helpers on a new, visible Word instance: it reads the Author
        /// built-in property, sets Subject and adds one custom property, with results going only to
        /// debug output.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            WordApi.Application app = null;

            // Create a new instance of Word and make it visible
            app = new WordApi.ApplicationClass();
            app.Visible = true;
    
            // Create a new document
            object missing = System.Reflection.Missing.Value;
            WordApi.Document doc = app.Documents.Add(ref missing, ref missing, ref missing, ref missing);
                
            // Example of writing to the built-in document properties

            object builtinProps = doc.BuiltInDocumentProperties;

            // Item is an indexed property, so the property name is passed as its argument; Value
            // is then read from the returned property object.
            object first = GetProperty("Item", builtinProps, new object[] { "Author" });
            string firstName = GetProperty("Value", first).ToString();
            System.Diagnostics.Debug.WriteLine("The Author is: " + firstName, "Author");

            SetProperty("Item", builtinProps, new object[] { "Subject", "The Subject" });

                // Example of writing to the Custom document properties

            object customProps = doc.CustomDocumentProperties;
            InvokeMethod("Add", customProps, new object[] {"Knowledge Base Article", "Q303296"} );
    
                // Display a message to the user that the document properties 
                // have been added
            System.Diagnostics.Debug.WriteLine("Select \"Properties\" from the File menu to view the changes." +
               "\nSelect the Summary tab to view the Subject property and the Custom tab to " +
               "view the KnowledgeBase Article property.");
        }

        // Helper functions used to do late binding

        private static void InvokeMethod(string name, object obj, params object[] parameters)
        {
            if (parameters == null)
                parameters = new object[] { };

            Type type = obj.GetType();
            // InvokeMember on a COM object's runtime type is dispatched through IDispatch, so the
            // member is resolved by name only at call time.
            type.InvokeMember(name, BindingFlags.InvokeMethod, null, obj, parameters);
        }

        private static object GetProperty(string name, object obj, params object[] parameters)
        {
            if (parameters == null)
                parameters = new object[] { };

            Type type = obj.GetType();
            object result = type.InvokeMember(name, BindingFlags.GetProperty, null, obj, parameters);
            return result;
        }

        private static object SetProperty(string name, object obj, params object[] parameters)
        {
            if (parameters == null)
                parameters = new object[] { };

            Type type = obj.GetType();
            // For SetProperty the last argument is the new value and any earlier ones are indexes,
            // as in Item with {"Subject", "The Subject"}.
            object result = type.InvokeMember(name, BindingFlags.SetProperty, null, obj, parameters);
            return result;
        }
        
        public string GetCustomProperty(string name)
        {
            return GetDocProperty(Document.CustomDocumentProperties, name);
        }

        public string GetBuiltinProperty(string name)
        {
            return GetDocProperty(Document.BuiltInDocumentProperties, name);
        }
        
        /// <summary>
        /// A missing property, a failed call or a null Value (its ToString throws) all end in the
        /// catch block, which logs and returns null.
        /// </summary>
        private string GetDocProperty(object props, string name) {
            try
            {
                object prop = WordBox.GetProperty("Item", props, name);

                string value = WordBox.GetProperty("Value", prop).ToString();
                return value;
            }
            catch (Exception e)
            {
                Debug.WriteLine("cannot get property " + name + " for doc " + this.GetHashCode().ToString() + ": " + e.ToString());
                return null;
            }
        }
        
        public void SetCustomProperty(string name, string val) {
            SetDocProperty(Document.CustomDocumentProperties, name, val);
        }
        
        public void SetBuiltinProperty(string name, string val) {
            SetDocProperty(Document.BuiltInDocumentProperties, name, val);
        }

        /// <summary>
        /// Works as an upsert. A failed Item lookup is swallowed and leaves prop null, which
        /// selects Add with an unlinked string property; otherwise only Value is replaced. Errors
        /// in either branch are logged, not thrown.
        /// </summary>
        private void SetDocProperty(object props, string name, string val)
        {
            object prop = null;
            try {
                prop = WordBox.GetProperty("Item", props, name);
            } catch {}
            try
            {
                if (prop==null)
                    WordBox.InvokeMethod("Add", props, new object[] { name, false, Microsoft.Office.Core.DocProperties.msoPropertyTypeString, val });
                else
                    WordBox.SetProperty("Value", prop, new object[] { val });
            }
            catch (Exception e)
            {
                Debug.WriteLine("error setting property " + name + " to " + Tools.ObjString(val) + ": " + e.ToString());
            }
        }

        
        public WordApi.Application Application
        {
            get { return this._Application; }
        }

        public WordApi.Document Document
        {
            get { return this._Document; }
        }        
        
        public bool Visible
        {
            get { return _Visible; }
            set
            {
                // Changes take effect only when an Application exists and the value differs.
                // Showing also activates Word and the document, and the container's visibility
                // follows the same flag.
                if (Application!=null && this._Visible != value)
                {
                    var appvisible = Application.Visible;
                    Debug.WriteLine("set visible " + value.ToString() + " word application " + Application.GetHashCode().ToString() + "[appvis:" + appvisible.ToString() + "]");
                    _Visible = value;
                    Application.Visible = _Visible;
                    if (Application.Visible)
                    {
                        Debug.WriteLine("activate word application " + Application.GetHashCode().ToString());
                        Application.Activate();
                        Document.Activate();
                    }
                    if (this._Container != null)
                        _Container.Visible = _Visible;
                }
            }
        }

        public IntPtr WindowHandle
        {
            get { return this._WindowHandle; }
            set
            {
                // The stored bounds are reset, so the new window gets no size until Rectangle is
                // set again.
                _WindowHandle = value;
                _Rectangle = Rectangle.Empty;
            }
        }

        public IClientControlContainer Parent
        {
            get { return this._Parent; }
            set
            {

                // A WindowContainer is created only on the first parent change made while a window
                // handle is known; later parent changes keep that container and only update
                // _Parent.
                if (this._Parent != value)
                {
                    
                    this._Parent = value;

                    if (this.WindowHandle != IntPtr.Zero)
                    {
                        if (this._Container == null)
                        {
                            this._Container = new WindowContainer(WindowHandle,this._Parent);
                            
                            this.SyncContainerPosToBox();
                        }
                    }
                }
            }
        }

        public Rectangle Rectangle
        {
            get { return this._Rectangle; }
            // Every assignment, even one that changes nothing, pushes the bounds to the container
            // if one exists.
            set
            {
                Debug.WriteLine("set wordbox " +GetHashCode().ToString() + " from " + this._Rectangle.ToString() + " to " + value.ToString());

                this._Rectangle = value;
                this.SyncContainerPosToBox();
            }
        }

        private void SyncContainerPosToBox()
        {
            if (_Container != null)
                _Container.Bounds = _Rectangle;
        }
        

        /// <summary>
        /// Reads the whole file into a buffer sized from the stream length, then passes the bytes
        /// to LoadDocFromBytes.
        /// </summary>
        private void LoadDocFromFile(string name) {
            FileStream doc = new FileStream(name,FileMode.Open,FileAccess.Read,FileShare.Read);
            int len = (int)doc.Length;
            byte[] data = new byte[len];
            doc.Read(data,0,len);
            doc.Dispose();
            LoadDocFromBytes(data);
        }
        
        /// <summary>
        /// Builds an in-memory compound file. ILockBytes sits over a growable HGLOBAL and a storage
        /// is created on top of it. The document is then written with OleSave through its
        /// IPersistStorage interface, and SaveCompleted ends the save. Finally the whole HGLOBAL
        /// block is copied into the returned array.
        /// </summary>
        public byte[] SaveDocToBytes()
        {
            ILockBytes iLock = null;
            int res = OleApi.CreateILockBytesOnHGlobal(IntPtr.Zero,true,out iLock);
            uint mode = 69650u;
            IStorage iStorage = null;
            res = OleApi.StgCreateDocfileOnILockBytes(iLock,mode,0,out iStorage);
            Guid iid = typeof(OleApi.IPersistStorage).GUID;
            // The references from GetIUnknownForObject and QueryInterface are each matched by a
            // Release in the nested finally blocks.
            IntPtr iUnk = Marshal.GetIUnknownForObject(Document);
            IntPtr iPpics;
            byte[] bytes;
            try
            {
                Marshal.QueryInterface(iUnk,ref iid,out iPpics);

                try
                {
                    IPersistStorage idata = (IPersistStorage)Marshal.GetObjectForIUnknown(iPpics);
                    res = OleApi.OleSave(idata, iStorage, false);
                    idata.SaveCompleted(null);
                }
                finally
                {
                    Marshal.Release(iPpics);
                }
            }
            finally
            {
                Marshal.Release(iUnk);
            }
            IntPtr iHandle;
            res = OleApi.GetHGlobalFromILockBytes(iLock,out iHandle);
            int len = OleApi.GlobalSize(iHandle);
            bytes = new byte[len];
            // GlobalLock yields a readable pointer for Marshal.Copy, and the block is unlocked
            // right after the copy.
            IntPtr iMem = OleApi.GlobalLock(iHandle);
            Marshal.Copy(iMem,bytes,0,len);
            OleApi.GlobalUnlock(iHandle);
            return bytes;
        }

        bool ApplicationUsedByOtherObject
        {
            // Compares Application objects by reference and excludes this box itself.
            get  { return ObjectList.Exists((WordBox word) => word.Application == this.Application && word != this); }
        }
        
        private void FindAndSetWindowHandle()
        {
            // Finds Word's top-level window by setting the application caption to a fresh GUID and
            // matching window titles that end with it. If a listed box already holds that window,
            // it hands the handle over and is disposed. Otherwise all top-level windows are
            // searched, and Find yields IntPtr.Zero when none matches. The old caption is restored
            // afterwards, and the application stays visible.
            var caption = Guid.NewGuid().ToString();
            var oldCaption = Application.Caption;
            Application.Caption = caption;
            Application.Visible = true;
            var wordbox = WordBox.ObjectList.Find((box) => WindowMatchesCaption(box.WindowHandle,caption));
            if (wordbox != null) {
                 this.WindowHandle = wordbox.WindowHandle;
                 // The handle is cleared on the old box before its Dispose, so that box no longer
                 // refers to the window this box now holds.
                 wordbox.WindowHandle = IntPtr.Zero;
                 wordbox.Dispose();
                 Debug.WriteLine("window handle " + this.WindowHandle.GetInfo() + " found in wordbox " + wordbox.GetHashCode().ToString());
            } else {
                Debug.WriteLine("enum windows to find word app with handle " + caption);
                List<IntPtr> wins = WindowBox.GetTopLevelWindows();
                Debug.WriteLine("found " + wins.Count + " windows");
                this.WindowHandle = wins.Find((hwnd) => WindowMatchesCaption(hwnd,caption));
            }
            Debug.WriteLine("wordbox windowhandle:" + this.WindowHandle.GetInfo());
            Application.Caption = oldCaption;
            
        }

        private bool WindowMatchesCaption(IntPtr hwnd, string caption)
        {
            return WindowBox.GetWindowText(hwnd).EndsWith(caption);
        }
        
        private static string IdVarName = "IdVar";
        
        private static WordBox GetWordBoxForDocument(WordApi.Document doc)
        {
            // Gives null when no box's UniqueId equals the id stored in the document.
            string uniqueid = GetIdVal(doc);
            return WordBox.ObjectList.Find((box) => box.UniqueId == uniqueid);
        }

        private static void WordApp_DocumentBeforeClose(WordApi.Document Doc, ref bool Cancel)
        {
            Debug.WriteLine("before close on word doc " + Doc.Name);
            WordBox wb = GetWordBoxForDocument(Doc);
            Debug.WriteLine("...before close for " + Doc.Name + " for wordbox " + Tools.ObjString(wb));
            // Only documents with a matching box are affected; for them, OnClose's result becomes
            // Word's Cancel flag.
            if (wb!=null)
                Cancel = wb.OnClose();

        }
        
        private static void WordApp_DocumentBeforeSave(WordApi.Document Doc, ref bool SaveAsUI, ref bool Cancel)
        {
            Debug.WriteLine("before save on word doc " + Doc.Name + " with SaveAsUI=" + SaveAsUI.ToString());

            Debug.WriteLine("before save on word doc " + Doc.Name);
    

            WordBox wb = GetWordBoxForDocument(Doc);
            Debug.WriteLine("...before save for " + Doc.Name + " for wordbox " + Tools.ObjString(wb));
            if (wb!=null) {
                Cancel = wb.OnSave();
            }
        }
        

        /// <summary>
        /// Overrides return true to cancel the save; the base returns false and lets it proceed,
        /// and OnClose works the same way for closing.
        /// </summary>
        protected virtual bool OnSave()
        {
            return false;
        }
        
        protected virtual bool OnClose()
        {
            return false;
        }
        
        public bool Active {
            get {return this._Active;}
            set { this._Active=value; }
        }
    }

}
