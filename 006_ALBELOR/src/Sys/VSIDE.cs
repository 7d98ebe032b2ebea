/*
 * Drives a running IDE through its DTE automation object: opening files, moving or selecting text,
 * inserting text, and finding where a named namespace, class or enum is declared. One VSIDE is
 * kept in the static _CurrentIDE, which GetIDE creates or attaches and ReleaseIDE disposes. DTE
 * work is handed through STACall to one dedicated STA background thread. Constructing and
 * disposing a VSIDE registers and revokes the COM message filter on the calling thread. When an
 * instance has no DTE, GotoLocationInPath instead sends an HTTP goto request to the extender's web
 * service at VSExtenderAddrPort.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

using EnvDTE80;
using EnvDTE;

namespace ALBELOR.Sys
{
	public class VSIDE: IDisposable
	{
		// Extender is listening here
		public const string VSExtenderAddrPort = "127.0.0.1:13456";

		/// <summary>
		/// Shared instance, reused by every GetIDE call until ReleaseIDE disposes and clears it.
		/// </summary>
		private static VSIDE _CurrentIDE;

		[DllImport("oleaut32.dll", PreserveSig = false)]
		private static extern void GetActiveObject(
		   ref Guid rclsid,
		   IntPtr pvReserved,
		   [MarshalAs(UnmanagedType.IUnknown)] out object ppunk);

		[DllImport("ole32.dll")]
		private static extern int CLSIDFromProgID(
			[MarshalAs(UnmanagedType.LPWStr)] string lpszProgID,
			out Guid pclsid);

		private static EnvDTE.DTE GetSolutionDTE(string solutionpath)
		{
            throw new Exception("GetSolutionDTE not implemented for net 2.0");
		}

		private EnvDTE.DTE _VSDTE=null;

		/// <summary>
		/// Replacing the DTE releases the previous COM reference, so assigning null in Dispose
		/// releases the current one; assigning the same object again does nothing.
		/// </summary>
		private EnvDTE.DTE VSDTE
		{
				get{return _VSDTE;}
				set{
						if(_VSDTE==value) return;
						if(_VSDTE!=null)
						{
								Marshal.ReleaseComObject(_VSDTE);
						}
						_VSDTE=value;
				}
		}

		/// <summary>
		/// Without a cached instance, this attaches to a running IDE by ProgID and throws when none
		/// is found.
		/// </summary>
		private static VSIDE GetIDE()
		{
				if(_CurrentIDE!=null) return _CurrentIDE;
				else
				{
						EnvDTE.DTE dte=GetCurrentDTESimple();
						return GetIDE(dte);
				}
		}

		/// <summary>
		/// The dte argument is used only when no instance is cached; otherwise the cached instance
		/// is returned unchanged.
		/// </summary>
		public static VSIDE GetIDE(EnvDTE.DTE dte)
		{
				if(_CurrentIDE==null)
				{
						_CurrentIDE=new VSIDE(dte);
				}
				return _CurrentIDE;
		}

		private static void ReleaseIDE()
		{
				if(_CurrentIDE!=null) _CurrentIDE.Dispose();
				_CurrentIDE=null;
		}

		/// <summary>
		/// Registers the message filter on the constructing thread; Dispose revokes it.
		/// </summary>
		public VSIDE(EnvDTE.DTE dte)
		{
				VSDTE = dte;
				MessageFilter.Register();
		}

		/// <summary>
		/// Inserts the text at the active document's selection on the STA thread, then releases the
		/// shared instance.
		/// </summary>
		public static void InsertText(string txt)
		{
			STACall(delegate ()
			{
					VSIDE ide=GetIDE();
					ide.InsertTextInternal(txt);
					ReleaseIDE();
				return null;
			});
		}

		private void InsertTextInternal(string txt)
		{
				EnvDTE.Document docobj=ActiveDocument;
				EnvDTE.TextSelection selobj=GetTextSelection(docobj);
				selobj.Insert(txt,(int)vsInsertFlags.vsInsertFlagsInsertAtEnd);
		}

		/// <summary>
		/// Returns a location string from FileLocation.ComposePath for the first matching
		/// namespace, class or enum, or null when nothing matches or STACall returns null.
		/// </summary>
		public static string GetNameLocation(string name)
		{
			object res=STACall(delegate ()
			{
					VSIDE ide=GetIDE();
					EnvDTE.CodeElement ce=ide.FindCodeElement(name,true);
					string result=GetLocation(ce);
					ReleaseIDE();
					return result;
			});
			return res as string;
		}

		private static string GetLocation(EnvDTE.CodeElement ce)
		{
				// Uses the first file of the element's project item (get_FileNames is 1-based) and
				// the element's start line and character offset.
				if(ce==null||ce.ProjectItem.FileCount<1) return null;
				string fname=ce.ProjectItem.get_FileNames(1);
				EnvDTE.TextPoint tp=ce.StartPoint;
				return FileLocation.ComposePath(fname,tp.Line,tp.LineCharOffset);
		}

		public static void GotoLocation(string location)
		{
			if(location==null) return;
			int pos1=location.LastIndexOf("(");
			if(pos1<0) return;

			string path=location.Substring(0,pos1);

			// ++pos1 skips the '(' and ++pos2 skips the ',', so each Substring takes only the text
			// between the separators.
			int pos2=location.IndexOf(",",++pos1);
			if(pos2<0) return;
			int line=int.Parse(location.Substring(pos1,pos2-pos1));

			int pos3=location.IndexOf(")",++pos2);
			if(pos3<0) return;
			int offset=int.Parse(location.Substring(pos2,pos3-pos2));

			GotoLocation(path,line,offset);
		}

		public static void GotoLocation(FileLocation location)
		{
				if(location==null) return;
				GotoLocation(location.FilePath,location.Line,location.Pos);
		}

		/// <summary>
		/// Errors are only traced, and ReleaseIDE in finally drops the shared instance after each
		/// call, so the next call attaches afresh.
		/// </summary>
		public static void GotoLocation(string path,int line,int pos)
		{
				try
				{
						VSIDE ide = GetIDE();
						ide.GotoLocationInPath(path,line,pos);
				}
				catch(Exception ex)
				{
						Trace.WriteLine("vside.gotolocation error: "+ex.Message);
				}
				finally
				{
						ReleaseIDE();
				}
		}

		/// <summary>
		/// Timeout in milliseconds for the HTTP request sent to the extender.
		/// </summary>
		public static int VSExtenderTimeout=3000;

		/// <summary>
		/// ensures that every call by this APP is called by the same STAthread
		/// </summary>
		private delegate object STAMethod();
		/// <summary>
		/// Guards the hand-off slot (STACallMethod, STACallResult) and the runner's ready flag, and
		/// is the monitor for Pulse/Wait between callers and the runner.
		/// </summary>
		private static object STALock=new object();
		/// <summary>
		/// Held for a whole STACall, so only one caller at a time uses the single hand-off slot.
		/// </summary>
		private static object STACallLock=new object();
		private static bool STARunnerWaiting = false;
		private static STAMethod STACallMethod=null;
		private static object STACallResult=null;

		/// <summary>
		/// call these methods only within STACall
		/// </summary>
		private static object STACall(STAMethod method)
		{
				// Puts the delegate in the slot, wakes the runner and waits for its pulse in
				// 5-second slices, then returns the delegate's result. Exceptions thrown by the
				// delegate are traced on the runner thread, and the caller then sees null.
				StartSTARunner();
				// Locks are always taken in the order STACallLock, then STALock.
				Monitor.Enter(STACallLock);
				Monitor.Enter(STALock);
				try
				{
						// The result is cleared first, so a failed or abandoned call returns null
						// rather than an earlier result.
						STACallResult = null;
						STACallMethod = method;
						Monitor.Pulse(STALock);
						int n=0;
						// The first four timeouts only log #1 to #4. On the fifth, n is 4 and 4>3
						// holds, so after about 25 seconds the pending method is cleared, the
						// runner no longer picks it up, and the call gives up.
						while(!Monitor.Wait(STALock,5000))
						{
								if(n++>3)
								{
										Trace.WriteLine("leaving wait for stalock, ide is still blocked");
										STACallMethod = null;
										break;
								}
								Trace.WriteLine("timeout #"+n+" waiting for sta lock, maybe ide is blocked with message box asking for file changes");
						}
						return STACallResult;
				}
				finally
				{
						Monitor.Exit(STALock);
						Monitor.Exit(STACallLock);
				}
		}

		/// <summary>
		/// The runner starts once per process, because STARunnerWaiting stays true after the first
		/// runner is ready. Wait releases STALock so the new thread can enter, and it returns when
		/// the runner pulses that it is ready.
		/// </summary>
		private static void StartSTARunner()
		{
				lock(STALock)
				{
						if(STARunnerWaiting==true)
						{
								return;
						}
						System.Threading.Thread runner=new System.Threading.Thread(STARunner);
						runner.SetApartmentState(ApartmentState.STA);
						runner.IsBackground=true;
						runner.Name="STARunner";
						runner.Start();
						Monitor.Wait(STALock);
				}
		}

		/// <summary>
		/// Body of the STA background thread; after startup it never returns and executes each
		/// delegate placed in the slot.
		/// </summary>
		private static void STARunner()
		{
				lock(STALock)
				{
						// A second runner that finds one already ready only pulses the waiting
						// starter and ends.
						if(STARunnerWaiting==true)
						{
								Monitor.Pulse(STALock);
								return;
						}
						// The message filter is registered on this STA thread, where the DTE calls
						// actually run.
						MessageFilter.Register();
						STARunnerWaiting = true;
						Monitor.Pulse(STALock);
				}
				while(true)
				{
						Monitor.Enter(STALock);
						try
						{
								while(STACallMethod==null) Monitor.Wait(STALock);
								// The slot is emptied before the call so each delegate runs at
								// most once, and the pulse after it wakes the waiting STACall.
								STAMethod call=STACallMethod;
								STACallMethod=null;
								STACallResult=call();
								Monitor.Pulse(STALock);
						}
						catch(Exception ex)
						{
								// A throwing delegate still pulses, so the caller stops waiting
								// while STACallResult stays null.
								Trace.WriteLine("STA Call Exception: "+ex);
								Monitor.Pulse(STALock);
						}
						finally
						{
								Monitor.Exit(STALock);
						}
				}
		}



		/// <summary>
		/// With a DTE, the file is opened and the caret moved on the STA thread; the move is
		/// skipped when opening fails, and a null path does nothing.
		/// </summary>
		public void GotoLocationInPath(string path,int line,int pos)
		{
				if(_VSDTE!=null)
				{
						STACall(delegate ()
						{
								if(path!=null)
								if(OpenFile(path)) GotoLocation(line,pos);
								return null;
						});
				}
				else
				{
						// Without a DTE the request goes over HTTP, but only when CheckAndRegister
						// returns true.
						if(!VSExtender.Extender.CheckAndRegister()) return;
						string url="http://"+VSExtenderAddrPort+"/goto?";
						// Backslashes are doubled before URL encoding, e.g. C:\src\a.cs becomes
						// C:\\src\\a.cs; line and pos are appended as plain numbers.
						path=path.Replace("\\","\\\\");
						url=url+"path="+WebUtility.UrlEncode(path);
						url=url+ "&line="+line+"&pos="+pos;
						WebRequest wreq=WebRequest.Create(url);
						wreq.Timeout=VSExtenderTimeout;
						try
						{
								// The response is closed unread, and timeouts or connection errors
								// are only traced.
								wreq.GetResponse().Close();
						}
						catch(Exception ex)
						{
								Trace.WriteLine("cannot call vsextender: "+ex.Message);
						}
				}
		}

		private void GotoLocation(int line,int pos)
		{
				// (0,0) means no position, so the caret is left where OpenFile put it.
				if(line==0 && pos==0) return;
			EnvDTE.Document docobj=ActiveDocument;
			EnvDTE.TextSelection selobj=GetTextSelection(docobj);
			if(selobj!=null) selobj.MoveToLineAndOffset(line,pos,false);
		}

		/// <summary>
		/// Returns the active document's path with the caret's line and column, read on the STA
		/// thread.
		/// </summary>
		public static FileLocation GetLocation()
		{
				// ensure STA call
				object res=STACall(delegate ()
				{
					VSIDE ide=GetIDE();
						FileLocation curr=ide.GetCurrentLocation();
						ReleaseIDE();
						return curr;
						
				});
				return(FileLocation)res;
		}

		private FileLocation GetCurrentLocation()
		{
				EnvDTE.Document docobj=ActiveDocument;
				EnvDTE.TextSelection selobj=GetTextSelection(docobj);
				string path=docobj.FullName;
				// A null selection yields line and column 0, the same no-position value that
				// GotoLocation skips.
				return new FileLocation(path,selobj==null?0:selobj.CurrentLine,selobj==null?0:selobj.CurrentColumn);
		}

		/// <summary>
		/// The first move places the caret at (line1,pos1) and the second extends the selection to
		/// (line2,pos2); a start of (0,0) does nothing.
		/// </summary>
		private void MarkBlock(int line1,int pos1,int line2,int pos2)
		{
				if(line1==0 && pos1==0) return;
			EnvDTE.Document docobj=ActiveDocument;
			EnvDTE.TextSelection selobj=GetTextSelection(docobj);
			if(selobj==null) return;

				selobj.MoveToLineAndOffset(line1,pos1,false);
				selobj.MoveToLineAndOffset(line2,pos2,true);
		}
		private void FindInFile(string s)
		{
			EnvDTE.Document docobj=ActiveDocument;
			if(docobj==null) return;
			
			EnvDTE.TextSelection selobj=docobj.Selection as EnvDTE.TextSelection;

			// Searches from the start of the document; only the outcome is traced.
			if(!selobj.FindText(s,(int)vsFindOptions.vsFindOptionsFromStart))
				Trace.WriteLine("element not found");
					else
				Trace.WriteLine("element form "+s+" found");
		}

		/// <summary>
		/// Returns false both when no window comes back and when opening throws; the cause is
		/// traced either way.
		/// </summary>
		private bool OpenFile(string path)
		{
				try
				{
						EnvDTE.Window win=_VSDTE.ItemOperations.OpenFile(path,null);
						if(win==null) Trace.WriteLine("cannot open file in editor: "+path);
						return win!=null;
				}
				catch(Exception ex)
				{
						Trace.WriteLine(ex);
				}
				return false;
		}

		private EnvDTE.Document ActiveDocument
		{
				get{return _VSDTE.ActiveDocument;}
		}

		private EnvDTE.TextSelection GetTextSelection(EnvDTE.Document doc)
		{
				return (EnvDTE.TextSelection)doc.Selection;
		}

		public void Dispose()
		{
				MessageFilter.Revoke();
				VSDTE=null;
		}

		private static EnvDTE.DTE GetCurrentDTESimple()
		{
				EnvDTE.DTE appDte=GetRunningDTE("VisualStudio.DTE");
				if(appDte==null) throw new Exception("cannot get running instance of VisualStudio.DTE");
				return appDte;
		}

		/// <summary>
		/// Resolves the ProgID to a CLSID and fetches the running instance. GetActiveObject is
		/// declared with PreserveSig=false, so a failure HRESULT arrives as an exception, which is
		/// traced and turns into null.
		/// </summary>
		private static EnvDTE.DTE GetRunningDTE(string vsDTEName)
		{
			EnvDTE.DTE appDte = null;
			try
			{
					Guid clsid;
					CLSIDFromProgID(vsDTEName,out clsid);
					object ret;
					GetActiveObject(ref clsid, IntPtr.Zero, out ret);

					appDte = (EnvDTE.DTE)ret;
			}
			catch(Exception ex)
			{
					System.Diagnostics.Trace.WriteLine("cannot get "+vsDTEName+": "+ex.Message);
			}
			return appDte;
		}

		/// <summary>
		/// Returns the first top-level project whose name matches exactly, or null.
		/// </summary>
		public EnvDTE.Project GetProjectByName(string name)
		{
				EnvDTE.Solution soln=VSDTE.Solution;
				foreach(EnvDTE.Project prj in soln.Projects)
						if(prj.Name==name) return prj;
				return null;
		}

		/// <summary>
		/// Compares names case-insensitively and looks only at the project's direct items.
		/// </summary>
		private static EnvDTE.ProjectItem FindProjectItem(EnvDTE.Project prj,string name)
		{
			foreach(EnvDTE.ProjectItem ie in prj.ProjectItems)
				if(string.Compare(ie.Name,name,true)==0) return ie;
			return null;
		}

		private EnvDTE.CodeElement FindCodeElement(string name,bool feedback)
		{
			return FindCodeElement(name,this,feedback);
		}

		/// <summary>
		/// Searches depth-first over projects in solution order, and the first hit wins; with
		/// feedback, one # is traced per project searched.
		/// </summary>
		private static EnvDTE.CodeElement FindCodeElement(string name,VSIDE ide,bool feedback)
		{
				if(feedback) Trace.Write("Lookup "+name+" in "+ide.VSDTE.Solution.Projects.Count+" project[s] ");

			foreach(EnvDTE.Project prj in ide.VSDTE.Solution.Projects)
			{
					if(feedback) Trace.Write("#");
					EnvDTE.CodeElement ce=FindCodeElement(name,prj.ProjectItems);
					if(ce!=null)
					{
							if(feedback) Trace.WriteLine(" found.");
							return ce;
					}
			}
			if(feedback) Trace.WriteLine(" not found.");
			return null;
		}

		private static EnvDTE.CodeElement FindCodeElement(string name,EnvDTE.ProjectItems pis)
		{
				if(pis==null||pis.Count<1) return null;
				foreach(EnvDTE.ProjectItem pi in pis)
				{
						EnvDTE.CodeElement ce=FindCodeElement(name,pi);
						if(ce!=null) return ce;
				}
				return null;
		}

		private static EnvDTE.CodeElement FindCodeElement(string name,EnvDTE.ProjectItem pi)
		{
			// Non-file items are searched through their child items; files count only when the
			// name ends with .cs and a code model exists.
			if(pi.Kind!=EnvDTE.Constants.vsProjectItemKindPhysicalFile)
				return FindCodeElement(name,pi.ProjectItems);
			// now it is a physical file
			if(!pi.Name.EndsWith(".cs")) return null;
			EnvDTE.FileCodeModel fm=pi.FileCodeModel;
			if(fm==null) return null;
			EnvDTE.CodeElements cel=fm.CodeElements;
			return FindCodeElement(name,cel);
		}

		private static EnvDTE.CodeElement FindCodeElement(string name,EnvDTE.CodeElements cel)
		{
				if(cel==null||cel.Count<1) return null;
				foreach(EnvDTE.CodeElement ce in cel)
				{
						EnvDTE.CodeElement ce2=FindCodeElement(name,ce);
						if(ce2!=null) return ce2;
				}
				return null;
		}

		/// <summary>
		/// Only namespaces, classes and enums take part. The element's full name must be a
		/// case-insensitive prefix of name: equal length is a hit, otherwise namespace and class
		/// members are searched. For A.B.C, namespace A.B matches as a prefix, and its member class
		/// A.B.C is returned; an enum that is only a prefix yields null.
		/// </summary>
		private static EnvDTE.CodeElement FindCodeElement(string name,EnvDTE.CodeElement ce)
		{
				EnvDTE.vsCMElement ce_kind=ce.Kind;
				switch(ce_kind)
				{
						case vsCMElement.vsCMElementNamespace:
						case vsCMElement.vsCMElementClass:
						case vsCMElement.vsCMElementEnum:
						string cename=ce.FullName;
						if(string.Compare(cename,0,name,0,cename.Length,true)!=0) return null;
						if(cename.Length==name.Length) return ce;
						break;
						default:
						return null;
				}

				switch(ce_kind)
				{
						case vsCMElement.vsCMElementNamespace:
								EnvDTE.CodeNamespace cens=(EnvDTE.CodeNamespace)ce;
								return FindCodeElement(name,cens.Members);
						case vsCMElement.vsCMElementClass:
								EnvDTE.CodeClass cec=(EnvDTE.CodeClass)ce;
								return FindCodeElement(name,cec.Members);
				}
				return null;
		}

		private void DumpSolution()
		{
				DumpSolution(this);
		}

		/// <summary>
		/// Writes the solution's project, item and code element tree to the trace output, with
		/// Debug.Indent/Unindent around each nesting level.
		/// </summary>
		private static void DumpSolution(VSIDE ide)
		{
			foreach(EnvDTE.Project prj in ide.VSDTE.Solution.Projects)
			{
					Trace.WriteLine(prj.Name);
					Debug.Indent();
					foreach(EnvDTE.ProjectItem pi in prj.ProjectItems)
					{
							DumpProjectItem(pi);
					}
					Debug.Unindent();
			}
		}

		/// <summary>
		/// .cs items dump their code model; other items recurse into their child items.
		/// </summary>
		private static void DumpProjectItem(EnvDTE.ProjectItem pi)
		{
				Trace.WriteLine(pi.Name);
			Debug.Indent();
			// what kind of project item is it?
			if(pi.Name.EndsWith(".cs"))
			{
					EnvDTE.FileCodeModel fm=pi.FileCodeModel;
					EnvDTE.CodeElements cel=fm.CodeElements;
					DumpCodeElements(cel);
			}
			else
			if(pi.ProjectItems.Count>0)
			{
					foreach(EnvDTE.ProjectItem pi2 in pi.ProjectItems) DumpProjectItem(pi2);
			}
			Debug.Unindent();
		}

		/// <summary>
		/// Namespaces and classes recurse into their members and functions into their parameters;
		/// properties and functions also print their type's full name.
		/// </summary>
		private static void DumpCodeElements(EnvDTE.CodeElements cel)
		{
				if(cel==null) return;
					Debug.Indent();
					foreach(EnvDTE.CodeElement ce in cel)
					{
							Trace.WriteLine(ce.Name+" "+ce.Kind.ToString());
							if(ce.Kind==vsCMElement.vsCMElementNamespace)
							{
									EnvDTE.CodeNamespace cens=(EnvDTE.CodeNamespace)ce;
									DumpCodeElements(cens.Members);
							}
														if(ce.Kind==vsCMElement.vsCMElementClass)
							{
									EnvDTE.CodeClass cec=(EnvDTE.CodeClass)ce;
									Trace.WriteLine(" Fullname: "+cec.FullName);
									Trace.WriteLine(" Members");
									DumpCodeElements(cec.Members);
							}
														if(ce.Kind==vsCMElement.vsCMElementProperty)
							{
									EnvDTE.CodeProperty cep=(EnvDTE.CodeProperty)ce;
									Trace.WriteLine(cep.Type.AsFullName);
							}
														if(ce.Kind==vsCMElement.vsCMElementFunction)
							{
									EnvDTE.CodeFunction cef=(EnvDTE.CodeFunction)ce;
									Trace.WriteLine(cef.Type.AsFullName);
									Trace.WriteLine(" Params");
									DumpCodeElements(cef.Parameters);
							}
																				 }
							Debug.Unindent();
		}


		// Add class to project as C# file with given basetype in the given namespace.
		private static void AddClassWithBase(EnvDTE.Project prj,string nsname,string classname,string basename)
		{
			// prepare classfile content
			string content=
					"using System;"+Environment.NewLine+Environment.NewLine+
 					"namespace "+nsname+Environment.NewLine+
					"{"+Environment.NewLine+
					"	public class "+classname+" : "+basename+Environment.NewLine+
					"	{"+Environment.NewLine+
					"	}"+Environment.NewLine+
					"}"+Environment.NewLine;

			// The new file is named classname.cs and holds one empty public class deriving from
			// basename inside namespace nsname. An existing file of that name throws before
			// anything is written; otherwise the file is added to the project with AddFromFile.
			string file=IO.GetDirectoryName(prj.FullName);
			file=Path.Combine(file,classname+".cs");
			if(File.Exists(file)) throw new Exception("Path already exists: "+file);
			IO.WriteTextFile(file,content);
			EnvDTE.ProjectItem xso=prj.ProjectItems.AddFromFile(file);
		}
	}
}
