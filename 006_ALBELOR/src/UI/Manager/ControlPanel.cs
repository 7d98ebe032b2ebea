/*
 * Serves an HTML status page for the running server as a special session. ExecRequest first
 * applies actions found in the request's HeaderAction: killing a session, forcing garbage
 * collection, toggling system info, auto-refresh, shutdown for update and command-time logging. It
 * then builds the page, whose links all point back to "exec" with such arguments and so drive the
 * next request. InfoPanel writes one table of general, system and process figures and a second
 * listing sessions, using small static helpers that emit rows and width-scaled bars. Windows-only
 * figures come from user32 and a disk performance counter.
 */
using System.Diagnostics;
using System.Text;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Reflection;
using ALBELOR.Net;
using ALBELOR.Sys;
using ALBELOR.UI.Web;

namespace ALBELOR.UI.Manager
{
	/// <summary>
	/// The base session is constructed with null; commands sent here are only traced, and the page
	/// comes solely from ExecRequest.
	/// </summary>
	public class ControlPanel : SimpleSession
	{
		Server _Server;
		private static string nl = Environment.NewLine;

	    /// <summary>
	    /// Instance state that persists between requests to this panel. When false it hides the
	    /// module line and the system and process sections.
	    /// </summary>
	    private bool ShowSysInfo = true;

		public ControlPanel(Server server) : base(null)
		{
			_Server = server;
		}

		public IMimeContent GetContent(int id)
		{
			return null;
		}

		public override void SendCommand(Command cmd)
		{
			Trace.WriteLine("ControlPanel command: " + cmd.Name);
		}

		public string GetTransformedMessages()
		{
			return null;
		}

		public override string ToString()
		{
            return "ControlPanel";
		}

		public override HttpResponse ExecRequest(HttpRequest request)
		{
			int refresh = 0;
			bool terminateUpdate = false;
		    string logCommandTime = null;

		    // Actions run before the page is built, so the sysinfo state and log command time
		    // shown already reflect this request.
		    if (request.HeaderAction != null)
			{
                // kill=<id> looks up and terminates that session; a missing value or 0 does
                // nothing.
                int kill = request.HeaderAction.IntVal("kill", 0);
                if (kill > 0)
                {
                    _Server.TerminateSession(_Server.GetSession(kill));
                }

                // The second Collect reclaims objects whose finalizers ran during
                // WaitForPendingFinalizers.
                if (request.HeaderAction["gc"] != null)
				{
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
			    string sysInfoVal = request.HeaderAction["sysinfo"];
			    if (sysInfoVal != null)
			    {
			        // bool.TryParse sets its out argument to false on failure, so any value other
			        // than true or false (case-insensitive) turns system info off.
			        bool.TryParse(sysInfoVal, out ShowSysInfo);
			    }
				// A positive value adds a meta refresh that reloads exec?refresh=N after N
				// seconds, so auto-refresh keeps itself going until a link without it is followed.
				refresh = request.HeaderAction.IntVal("refresh", 0);
                terminateUpdate = request.HeaderAction["terminate"] == "update";
			    logCommandTime = request.HeaderAction["logcommandtime"];
			}

			StringBuilder sb = new StringBuilder();
			sb.AppendLine($"<html><title>ALBELOR Statistics {DateTime.Now}</title><body>");
			sb.AppendLine("<head>");

			sb.AppendLine(HtmlStyle);
			if(refresh > 0)	sb.AppendLine($"<meta http-equiv=\"refresh\" content=\"{refresh}" + $";url=exec?refresh={refresh}\" />" + nl);

			sb.AppendLine("</head><body>");

            if (terminateUpdate)
		    {
                // The shutdown runs on a pool thread so this response can still be built and
                // returned.
                ThreadPool.QueueUserWorkItem(
                       _ =>
                       {
                           TerminateAndUpdate();
                       });
                sb.AppendLine("<h1>Update request accepted. System will shut down now and restart after update.</h1>");
            }

            if (logCommandTime != null)
            {
                SetLogCommandTime(logCommandTime);
            }
            InfoPanel(refresh, sb);

			sb.AppendLine("</body></html>");

			return new HttpResponse(sb.ToString());
		}

        private void TerminateAndUpdate()
        {
            _Server.TerminateAndUpdate();
        }

        private static void SetLogCommandTime(string timeText)
        {
            int time;
            // Non-numeric text becomes -1; ManagerGeneralInfo shows the value only when it is 0 or
            // more, so -1 hides it.
            if(!int.TryParse(timeText, out time))
            {
                time = -1;
            }
            Manager.Application.SetLogCommandTime(time);
        }

	    private void InfoPanel(int refresh, StringBuilder sb)
		{
		    // One Process object feeds both the general and the process sections.
		    var proc = Process.GetCurrentProcess();

            sb.Append("<table>");

			ManagerGeneralInfo(sb, proc, refresh > 0);
			
            if (ShowSysInfo)
            {
                if (CoreEnvironment.IsWindows)
                {
                    WindowsManagerSystemInfo(sb);
                }
			    ManagerProcessInfo(sb, proc);
            }
            sb.Append("</table>");

			sb.Append("<table>");
			ManagerSessionList(sb);
			sb.Append("</table>");
		}

        void ManagerSessionList(StringBuilder sb)
        {
            // Sessions are copied to a list before sorting, leaving the server's collection
            // untouched; the most recent interaction comes first.
            List<ISimpleSession> sessions = _Server.SessionList.Values.ToList();
			sessions.Sort(SessionByDateComparer.Instance);
            HeaderInfo(sb, $"sessions {sessions.Count}" + (_Server.ShutdownInProgress ? "shutting down" : string.Empty) );

			const string opentr = "<tr>";
			const string closetr = "</tr>";

			sb.Append(opentr);
			AddHeaderField(sb, "id");
			AddHeaderField(sb, "hash");
			AddHeaderField(sb, "last ui");
            AddHeaderField(sb, "start");
            AddHeaderField(sb, "link exp");
            AddHeaderField(sb, "session exp");
            AddHeaderField(sb, "info");
            AddHeaderField(sb, "request");
			sb.Append(closetr);

			foreach (ISimpleSession session in sessions)
			{
				sb.Append(opentr);
				string text = session.Id.ToString();
				// The id cell carries an "x" link to exec?kill=<id>, which ExecRequest handles on
				// the next request.
				TableDetail(sb, text + " " + ExecLink("x", $"kill={session.Id}"));
				TableDetail(sb, "" + session.Hash);
				TableDetail(sb, "" + session.LastInteractionTime);
				TableDetail(sb, "" + session.CreationTime);
				TableDetail(sb, "" + session.LinkExpires);
				TableDetail(sb, "" + session.SessionExpires);
				string sessionText;
                // Session text and request info come from ToString calls that may throw. The
                // exception text from character 40 onward is shown in their place, and both values
                // are HTML-encoded before output.
                try
                {
                    sessionText = "" + session;
                }
                catch (Exception x)
                {
                    sessionText = x.ToString().Substring(40);
                }
			    TableDetail(sb, WebUtility.HtmlEncode(sessionText));
			    string requestInfoText;
			    try
			    {
			        requestInfoText = "" + session.RequestInfo;
			    }
			    catch (Exception x)
			    {
			        requestInfoText = x.ToString().Substring(40);
			    }
				
				TableDetail(sb, WebUtility.HtmlEncode("" + requestInfoText));
            sb.Append(closetr);
		}
		}

        private static void TableDetail(StringBuilder sb, string text)
		{
			sb.Append("<td>");
			sb.Append(text);
			sb.Append("</td>");
		}

        private static void AddHeaderField(StringBuilder sb, string field)
		{
			sb.Append("<td class=\"header\">");
			sb.Append(field);
			sb.Append("</td>");
		}

        /// <summary>
        /// Each memory row shows current and peak bytes. The managed row passes 0 as the maximum,
        /// so it has no second value and its bar shows only the used part; its label is also a link
        /// to exec?gc.
        /// </summary>
        private static void ManagerProcessInfo(StringBuilder sb, Process process)
		{
            HeaderInfo(sb, "process");

			MemoryInfo(sb, "virtual", process.VirtualMemorySize64, process.PeakVirtualMemorySize64);
			MemoryInfo(sb, "paged", process.PagedMemorySize64, process.PeakPagedMemorySize64);
			MemoryInfo(sb, "physical", process.WorkingSet64, process.PeakWorkingSet64);
			MemoryInfo(sb, ExecLink("managed", "gc"), GC.GetTotalMemory(false), 0);

			// The handle is taken here for the Windows-only GUI resource query below.
			IntPtr handle = process.Handle;
            
			HeaderInfo(sb, "service");
			TextInfo(sb, "start", process.StartTime.ToString());
		    TextInfo(sb, "threads", process.Threads.Count.ToString());
            if (CoreEnvironment.IsWindows)
            {
		        WindowsGUIResources(sb, handle);
		    }

            int worker;
		    int io;
            // These are the currently available pool threads for workers and I/O completion ports,
            // not the totals.
            ThreadPool.GetAvailableThreads(out worker, out io);
            TextInfo(sb, "free pool workers", $"{worker}");
            TextInfo(sb, "free pool io comp", $"{io}");

			string error = Application.LastErrorMessage;
			// The error date and message rows appear only when Application has recorded an error
			// message.
			if (error != null)
			{
				TextInfo(sb, "last error", Application.LastErrorDate.ToString());
				TextInfo(sb, "", error);
			}
		}

	    /// <summary>
	    /// The uiFlags codes that user32 GetGuiResources accepts: 0 counts GDI objects, 1 counts
	    /// USER objects.
	    /// </summary>
	    enum GetGuiResourceType
	    {
	        Gdi  = 0,
	        User = 1
	    }

		[DllImport("kernel32.dll")]
	    static extern IntPtr GetCurrentProcess();
        [DllImport("user32.dll")]
	    static extern uint GetGuiResources(IntPtr hProcess, GetGuiResourceType uiFlags);

	    [MethodImpl(MethodImplOptions.NoInlining)]
        static void WindowsGUIResources(StringBuilder sb, IntPtr processHandle)
	    {
	        TextInfo(sb, "gdi", $"{GetGuiResources(processHandle, GetGuiResourceType.Gdi)}");
	        TextInfo(sb, "user", $"{GetGuiResources(processHandle, GetGuiResourceType.User)}");
	    }

	    /// <summary>
	    /// Counts and message from the previous DebugGUIResources call; they start at 0 and empty,
	    /// so the first call with any handles open logs a change.
	    /// </summary>
	    static uint LastResGui;
        static uint LastResUser;
        static string LastResMsg = string.Empty;
	    
        /// <summary>
        /// Traces only when either count differs from the last call: first the old counts with the
        /// old message, then the new counts with this message. For example, the output could be
        /// "gdi:40 user:12 open -&gt;" followed by "gdi:45 user:12 save".
        /// </summary>
        public static void DebugGUIResources(string msg)
        {
            var processHandle = Process.GetCurrentProcess().Handle;
	        var gui = GetGuiResources(processHandle, GetGuiResourceType.Gdi);
	        var user = GetGuiResources(processHandle, GetGuiResourceType.User);
	        bool changed = LastResGui != gui || LastResUser != user;
	        if (changed)
	        {
                Trace.WriteLine($"gdi:{LastResGui} user:{LastResUser}  {LastResMsg} ->");
	        }
            LastResGui = gui;
            LastResUser = user;
            LastResMsg = msg;
            if (changed)
            {
                Trace.WriteLine($"gdi:{LastResGui} user:{LastResUser}  {LastResMsg}");
            }
        }

        /// <summary>
        /// Created once per process on Windows and null elsewhere; the disk queue row is skipped
        /// when it is null.
        /// </summary>
        private static PerformanceCounter _DiskQueue = CoreEnvironment.IsWindows
	        ? new PerformanceCounter("PhysicalDisk", "Avg. Disk Queue Length", "_Total")
	        : null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WindowsManagerSystemInfo(StringBuilder sb)
		{
            // GlobalMemoryStatusEx fills stat. Each row passes the available amount before the
            // total, so the filled part of its bar shows the available share.
            var stat = new WinApi.MEMORYSTATUSEX();
            WinApi.GlobalMemoryStatusEx(stat);

		    HeaderInfo(sb, "system");

            MemoryInfo(sb, "virtual", (long)stat.ullAvailVirtual, (long)stat.ullTotalVirtual);
            MemoryInfo(sb, "physical", (long)stat.ullAvailPhys, (long)stat.ullTotalPhys);
            MemoryInfo(sb, "paged", (long)stat.ullAvailPageFile, (long)stat.ullTotalPageFile);

            // Memory load is a percentage, and with max 100 BarInfo draws it at one pixel per
            // percent.
            sb.Append("<tr><td>load</td><td class=\"right\">");
            sb.Append($"{stat.dwMemoryLoad}%");
            sb.Append("</td><td></td><td>");
		    BarInfo(sb, (int)stat.dwMemoryLoad, 100);
            sb.Append("</td></tr>");

            if (_DiskQueue != null)
            {
                TextInfo(sb, "avg disk queue", $"{_DiskQueue.NextValue()}");
            }
        }

        private void ManagerGeneralInfo(StringBuilder sb, Process process, bool refresh)
		{
		    const string autoRefresh = "refresh=5";

			HeaderInfo(sb, "general");

			// When auto-refresh is on, its link points at bare exec, which drops refresh and stops
			// it; when it is off, the link points at exec?refresh=5. The sysinfo link carries the
			// negated current value, e.g. sysinfo=False while it is on.
			string textArgRefresh = refresh ? "on" : "off";
            string linkArgRefresh = refresh ? "" : autoRefresh;
            string linkRefresh = ExecLink(textArgRefresh, linkArgRefresh);

            string textArgSys = ShowSysInfo ? "on" : "off";
            string linkArgSys = $"sysinfo={!ShowSysInfo}";
            string linkSys = ExecLink(textArgSys, linkArgSys);

            TextInfo(sb, "process", $"{process.ProcessName} #{process.Id}" + $" autorefresh {linkRefresh} sysinfo {linkSys}");
		    if (ShowSysInfo)
		    {
		        var assembly = Assembly.GetEntryAssembly();
		        // Prefers the informational version, then the assembly version, then "unknown";
		        // GetEntryAssembly can return null, hence the null-conditional chain.
		        string version = assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion 
                    ?? assembly?.GetName().Version?.ToString() ?? "unknown";
                var moduleText = $"{process.MainModule.FileName}:{version} / {Sys.Tools.GetVersionInfo()}";
		        TextInfo(sb, "module", moduleText);
		    }
		    if (Manager.Application.LogCommandTime >= 0)
		    {
		        TextInfo(sb, "log cmd time", Manager.Application.LogCommandTime.ToString());
		    }
		}

	    /// <summary>
	    /// Sorts by LastInteractionTime, then LinkExpires, then SessionExpires, each descending;
	    /// sessions equal on all three compare as 0.
	    /// </summary>
	    class SessionByDateComparer : IComparer<ISimpleSession>
	    {
	        public static SessionByDateComparer Instance = new SessionByDateComparer();

	        public int Compare(ISimpleSession x, ISimpleSession y)
	        {
	            if (x.LastInteractionTime > y.LastInteractionTime) return -1;
	            if (x.LastInteractionTime < y.LastInteractionTime) return 1;

                if (x.LinkExpires > y.LinkExpires) return -1;
                if (x.LinkExpires < y.LinkExpires) return 1;

                if (x.SessionExpires > y.SessionExpires) return -1;
                if (x.SessionExpires < y.SessionExpires) return 1;

                return 0;
	        }
	    }

        static string Link(string text, string url)
		{
			return "<a href=\"" + url + "\">" + text + "</a>";
		}

        /// <summary>
        /// An empty argument yields plain "exec", otherwise "exec?" plus the argument, e.g. ("x",
        /// "kill=7") gives a link to exec?kill=7 labelled x.
        /// </summary>
        static string ExecLink(string text, string link)
		{
			string url = "exec";
			if(link != string.Empty) url += ("" + "?" + link);
			return Link(text, url);
		}

        static void HeaderInfo(StringBuilder sb, string info)
		{
			sb.Append("<tr><td class=\"header\" colspan=\"7\">");
			sb.Append(info);
			sb.Append("</td></tr>");
		}

        /// <summary>
        /// Writes a label cell plus one cell spanning three columns, matching the value, maximum
        /// and bar columns of MemoryInfo rows.
        /// </summary>
        static void TextInfo(StringBuilder sb, string info, string text)
		{
			sb.Append("<tr><td>");
			sb.Append(info);
			sb.Append("</td><td colspan=\"3\">");
			sb.Append(text);
			sb.Append("</td></tr>");
		}

        /// <summary>
        /// Widths are in pixels. When max exceeds 800, both values are scaled so the bar stays 800
        /// wide: 4000 of 16000 becomes 200 used and 600 rest. With max 0 only the used part is
        /// drawn.
        /// </summary>
        static void BarInfo(StringBuilder sb, int val, int max)
		{
			if (max > 800)
			{
				val = val * 800 / max;
				max = 800;
			}
			int rest = max - val;
            sb.Append($"<div class=\"used\" style=\"width:{val}px;\"></div>");
			if (max > 0)
				sb.Append($"<div class=\"rest\" style=\"width:{rest}px;\"></div>");
		}

        /// <summary>
        /// Values are bytes, and the bar uses megabytes divided by 10, so 512 MB of 2048 MB draws
        /// 51 px used of 204 px. The numbers print with culture-specific thousands separators.
        /// </summary>
        static void MemoryInfo(StringBuilder sb, string info, long val, long max)
		{
			int scaleV = (int)(val / 1024 / 1024);
			int scaleM = (int)(max / 1024 / 1024);
			sb.Append("<tr><td>");
			sb.Append(info);
			sb.Append("</td><td class=\"right\">");
		    sb.Append(val.ToString("n0"));
			sb.Append("</td><td class=\"right\">");
			if (max > 0)
                sb.Append(max.ToString("n0"));
			sb.Append("</td><td>");
			BarInfo(sb, scaleV / 10, scaleM / 10);
			sb.Append("</td></tr>");
		}

        public override void ResetCallId()
        {
            // nothing to do
        }

        /// <summary>
        /// The used and rest classes style the two bar parts; float:left on div places them side by
        /// side.
        /// </summary>
        static readonly string HtmlStyle = 
@"<style type=""text/css"">
<!--
    * { margin:0px; padding:0px; border:none 0px; font-size:8pt; font-family:Arial; }
    div { float:left; }
    .used { border: solid 1px activecaption; background-color: activecaption; height: 10px; }
    .rest { border: solid 1px activecaption; height: 10px; }
    .right { text-align:right }
    .header { background-color: lightgray }
    a { text-decoration: none }
    td { padding:2px }
-->
</style>";

    }
}
