/*
 * Runs as a COM extender provider loaded by the IDE. The first time the IDE asks for an extender,
 * it receives the IDE automation object and starts one shared WebService on a fixed local port.
 * From then on, CanExtend declines. The static registration methods write or remove the registry
 * keys that make the IDE load this class: extender entries under three category keys, and the
 * CLSID/ProgId entries that point the CLR loader at this assembly. GetRegisterState checks only
 * the first category key to decide whether registration is possible or already done.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Reflection;

using EnvDTE;
using ALBELOR.UI.Web;
using ALBELOR.Net;
using ALBELOR.Sys;

namespace ALBELOR.Sys.VSExtender
{
  /// <summary>
  /// This GUID is the class id: GetClassGUID reads it back and RegisterSelf writes it as the CLSID
  /// key.
  /// </summary>
  [Guid("22641DE0-483E-4d94-B53C-A213FF7EC610")]
  public class Extender: IExtenderProvider
  {
		public const string ExtenderName="ACLVSExtender";

		/// <summary>
		/// Offers to extend any object only while no web service runs; once Activate succeeds,
		/// every later request is declined.
		/// </summary>
		public bool CanExtend(string ExtenderCATID,string ExtenderName,object ExtendeeObject)
		{
				Log("CanExtend "+ExtenderCATID+" "+ExtenderName+" "+(_WebService==null?"off":"on"));
				return _WebService==null;
		}

    public Object GetExtender(string ExtenderCATID, string ExtenderName, Object ExtendeeObject,
					 IExtenderSite ExtenderSite, int Cookie)
    {		// Get a reference to the DTE.
				Log("GetExtender "+ExtenderCATID+" "+ExtenderName);
			// The site object is fetched with an empty name and cast with as, so anything that is
			// not a DTE becomes null.
			DTE dte=ExtenderSite.GetObject(string.Empty) as DTE;
				Activate(dte);
      return this;
    }

		/// <summary>
		/// Shared by all Extender instances, so one server exists per process; it stays null when
		/// construction fails, which lets a later GetExtender try again.
		/// </summary>
		private static WebService _WebService;
		/// <summary>
		/// Counts activation attempts, failed ones included, and is shown in the ACLVSExtender
		/// property value.
		/// </summary>
		private static int ExtenderCount=0;

		private void Activate(DTE dte)
		{
				// Only the first successful activation creates the server; later calls return
				// before counting.
				if(_WebService!=null) return;
				ExtenderCount++;
				Log("Activate #"+ExtenderCount+" "+dte.FileName);
				{
						try
						{
								_WebService=new WebService("127.0.0.1:13456",dte);
						}
						catch(Exception ex)
						{
								// Construction failures are logged and not rethrown, so
								// GetExtender still returns this object.
								Log(ex.ToString());
						}
				}
		}

		/// <summary>
		/// Returns true only when registration is possible and RegisterSelf reports false;
		/// VSIDE.GotoLocationInPath goes on with its HTTP call only on true. NotAllowed returns
		/// false without writing anything, and a true result from RegisterSelf prints the restart
		/// request and also returns false.
		/// </summary>
		public static bool CheckAndRegister()
		{
				RegisterState state=GetRegisterState();
				switch(state)
				{
						case RegisterState.Allowed:
						case RegisterState.Registered:
						if(RegisterSelf())
						{
								System.Console.WriteLine("ALBELOR source sync registered. Please restart Visual Studio.");
								return false;
						}
						return true;
						default:
						break;
				}
				return false;
		}

		public enum RegisterState
		{
				NotAllowed=0,
				Allowed=1,
				Registered=2
		}

		public static RegisterState GetRegisterState()
		{
				// Registration is considered only on Windows, and only when the product's registry
				// key exists under LocalMachine.
				if(!CoreEnvironment.IsWindows) return RegisterState.NotAllowed;
				// ensure proper registration
				using(Microsoft.Win32.RegistryKey vsreglm=Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VSExpressRegistry))
				{
						if(vsreglm==null) return RegisterState.NotAllowed;

						// Only the first category key is probed, e.g.
						// ...\Extenders\{8D58E6AF-ED4E-48B0-8C7B-C74EF0735451}\ACLVSExtender; its
						// presence means Registered.
						using(Microsoft.Win32.RegistryKey extreg=Microsoft.Win32.Registry.LocalMachine.OpenSubKey(VSExpressExtenderPath+extender1+"\\"+ExtenderName))
						{
								if(extreg==null) return RegisterState.Allowed;
								return RegisterState.Registered;
						}
				}
		}
		// Express 2005
		private const string extender1="{8D58E6AF-ED4E-48B0-8C7B-C74EF0735451}";
		/// <summary>
		/// Further extender category ids, written and removed alongside extender1; GetRegisterState
		/// ignores them.
		/// </summary>
		private const string extender2="{4EF9F003-DE95-4d60-96B0-212979F2A857}";
		private const string extender3="{A2392464-7C22-11d3-BDCA-00C04F688E50}";
		private const string VSExpressRegistry="SOFTWARE\\Microsoft\\VCSExpress\\8.0\\";
		private const string VSExpressExtenderPath="SOFTWARE\\Microsoft\\VCSExpress\\8.0\\Extenders\\";


		private static string ClassName=typeof(Extender).FullName;
		private static string AssemblyPath=null;

		// register self for environment tools/macros, internet explorer, create documents or csharp, ...
		public static bool RegisterSelf()
		{
				string ClassGUID=GetClassGUID();
			// Every RegistryHelper call receives result by reference, and its final value is what
			// this method logs and returns.
			bool result=false;

			// write extender stuff
			WriteExtenderReg(extender1,ClassGUID,ref result);
			WriteExtenderReg(extender2,ClassGUID,ref result);
			WriteExtenderReg(extender3,ClassGUID,ref result);

			Assembly assembly=Assembly.GetExecutingAssembly();
			string fullname=assembly.GetName().FullName;
			string version=assembly.ImageRuntimeVersion;
			string location=assembly.Location;

			// COM activation keys: the ProgId maps to the CLSID. The InprocServer32 entry names
			// mscoree.dll together with the class, assembly full name, runtime version and file
			// location, so the CLR can load this managed class.
			string clsidpath="CLSID\\"+ClassGUID;
			string assemblypath=clsidpath+@"\InprocServer32";

			// common entries
			RegistryHelper.Write(Microsoft.Win32.Registry.ClassesRoot,ClassName,null,ClassName,ref result);
			RegistryHelper.Write(Microsoft.Win32.Registry.ClassesRoot,ClassName+@"\CLSID",null,ClassGUID,ref result);
			RegistryHelper.Write(Microsoft.Win32.Registry.ClassesRoot,clsidpath,null,ClassName,ref result);
			RegistryHelper.Write(Microsoft.Win32.Registry.ClassesRoot,assemblypath,null,"mscoree.dll",ref result);
			RegistryHelper.Write(Microsoft.Win32.Registry.ClassesRoot,assemblypath,"ThreadingModel","Both",ref result);
			RegistryHelper.Write(Microsoft.Win32.Registry.ClassesRoot,assemblypath,"Class",ClassName,ref result);
			RegistryHelper.Write(Microsoft.Win32.Registry.ClassesRoot,assemblypath,"Assembly",fullname,ref result);
			RegistryHelper.Write(Microsoft.Win32.Registry.ClassesRoot,assemblypath,"RuntimeVersion",version,ref result);
			RegistryHelper.Write(Microsoft.Win32.Registry.ClassesRoot,assemblypath,"CodeBase",location,ref result);
			RegistryHelper.Write(Microsoft.Win32.Registry.ClassesRoot,clsidpath+@"\ProgId",null,ClassName,ref result);
			RegistryHelper.Write(Microsoft.Win32.Registry.ClassesRoot,clsidpath+@"\Implemented Categories\{62C8FE65-4EBB-45E7-B440-6E39B2CDBF29}",null,null,ref result);

			Log("Register self: "+result);
			return result;
		}

		public static void UnregisterSelf()
		{
			RemoveExtenderReg(extender1);
			RemoveExtenderReg(extender2);
			RemoveExtenderReg(extender3);
			string ClassGUID=GetClassGUID();
			// The ProgId and CLSID keys are removed by name from the root of ClassesRoot.
			RegistryHelper.Delete(Microsoft.Win32.Registry.ClassesRoot,string.Empty,ClassName);
			RegistryHelper.Delete(Microsoft.Win32.Registry.ClassesRoot,string.Empty,ClassGUID);
		}

		private static string GetClassGUID()
		{
			object[] atts=typeof(Extender).GetCustomAttributes(typeof(GuidAttribute),false);
			// Exactly one GuidAttribute is required; its value is wrapped in braces to give the
			// registry form, e.g. {22641DE0-483E-4d94-B53C-A213FF7EC610}.
			if(atts.Length!=1) throw new Exception("cannot find only one guid for extender class");
			GuidAttribute guida=(GuidAttribute)atts[0];
			return "{"+guida.Value+"}";
		}

		private static string GetAssemblyGUID()
		{
			Assembly myass=Assembly.GetExecutingAssembly();
			object[] atts=myass.GetCustomAttributes(typeof(GuidAttribute),false);
			if(atts.Length>1) throw new Exception("only one guid allowed for extender");
			GuidAttribute guida=(GuidAttribute)atts[0];
			return "{"+guida.Value+"}";
		}

		private static void WriteExtenderReg(string extender,string guid,ref bool res)
		{
			// For example, extender2 gives
			// ...\Extenders\{4EF9F003-DE95-4d60-96B0-212979F2A857}\ACLVSExtender, whose default
			// value is set to the class GUID.
			string extpath=VSExpressExtenderPath+extender+"\\"+ExtenderName;
			RegistryHelper.Write(Microsoft.Win32.Registry.LocalMachine,extpath,string.Empty,guid,ref res);
			Log("register "+extpath+" "+guid);
		}

		private static void RemoveExtenderReg(string extender)
		{
				// Deletes the ACLVSExtender subkey under the category key, mirroring the path
				// built by WriteExtenderReg.
				string extpath=VSExpressExtenderPath+extender;
				RegistryHelper.Delete(Microsoft.Win32.Registry.LocalMachine,extpath,ExtenderName);
		}

		public static void Log(string msg)
		{
		}

		/// <summary>
		/// The assembly location is looked up on first read and cached in a static for every later
		/// read.
		/// </summary>
		public string ACLVSExtender
		{
				get
				{
						if(AssemblyPath==null)
						{
								Assembly ass=Assembly.GetExecutingAssembly();
								AssemblyPath=ass.Location;
						}
					// For example, after one activation the value is "#1:" followed by the DLL
					// path.
					return "#"+ExtenderCount+":"+AssemblyPath;
				}
		}

  }

}
