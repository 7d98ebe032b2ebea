/*
 * Application<T> is a one-per-process base for a web-served UI application, and it owns argument
 * parsing, startup order and web server creation. The constructor parses arguments and records
 * whether it runs as a service. Run either passes control to the service host or calls RunInternal
 * directly. RunInternal runs a fixed sequence: output arguments, configuration loading, system
 * arguments, general settings, the OnRun hook, web server creation, OnRunning, and OnDone outside
 * service mode. Subclasses build sessions through CreateSession; ConstructSession then gives each
 * session its own logger and registers it with the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using ALBELOR.MQ;
using ALBELOR.Sys;
using ALBELOR.UI.React;
using ALBELOR.UI.Web;
using ALBELOR.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ALBELOR.UI.Manager
{																																														   
	public abstract class Application<T> : Application, IServiceApplication, ISessionFactory where T : class
	{
    /// <summary>
    /// Set once by the constructor; `this as T` leaves it null when the runtime type is not T.
    /// </summary>
    public static T Instance;

	  private string _LogPath;

    public abstract ISimpleSession CreateSession(SessionStartupInfo info);

    public ILogger CreateLogger(string suffix)
    {
      // Returns null when no logpath is configured, and callers pass that null on to the server
      // and to sessions.
      var p = ArgumentOrSetting("logpath");
      return p == null ? null : new Scripting.Logger(p, suffix);
    }

	  public string Theme;
	  public Application(string[] args)
	  {
      // A second construction throws, because nothing shown ever clears Instance.
      if (Instance != null) throw new Exception("Application can only be instantiated once");
      Instance = this as T;
		  Arguments = new AppArguments(args);
		  Tools.SetExeDirectory(Arguments["ExeDirectory"] ?? string.Empty);
		  // With the "throw" argument no handler is installed, so AppExceptionHandler stays null
		  // and RunInternal checks for that.
		  if (!Arguments.Exists("throw")) AppExceptionHandler = new AppExceptionHandler();
		  if (Arguments.Exists("runasservice"))
		  {
			  Trace.WriteLine("running as service");
			  ServiceManager.RunningAsService = true;
		  }
	  }

	  public void Run()
	  {
		  if (ServiceManager.RunningAsService)
		  {
			  Service.RunApplication(this);
			  return;
		  }
		  ((IServiceApplication) this).RunInternal();
		}

		public virtual bool ValidateRequestBeforeCreatingSession(HttpRequest request)
	  {
		  return true;
	  }
		protected virtual void OnApplicationExit()
	  {
		  Trace.WriteLine("application exit");
	  }

	  /// <summary>
	  /// The order matters. Configurations must be loaded before any setting is read. A true result
	  /// from HandleSystemArguments, or false from OnRun, ends startup before a web server exists.
	  /// OnRunning runs only after WebServer is set, which is why AddHandler points there.
	  /// </summary>
	  void IServiceApplication.RunInternal()
	  {
		  var isService = Service != null;
		  if (isService)
		  {
			  // Hands the service to the exception handler only when both exist.
			  if (AppExceptionHandler != null) AppExceptionHandler.Service = Service;
		  }
		  HandleOutputArgs();

		  LoadConfigurations();
			if (HandleSystemArguments()) return;
			HandleArgsAndSettings();
			if (!OnRun()) return;
			RunWebServer();
			OnRunning();
		  Trace.WriteLine("isService " + isService);
			if (!isService) OnDone();
	  }

	  protected virtual void OnRunning()
	  {
	  }

	  /// <summary>
	  /// Each setting falls back to its current value, so an absent key keeps the default; all of
	  /// this must run before CreateWebServers.
	  /// </summary>
	  private void RunWebServer()
	  {
		  Application.DynamicCommandDebug = HasArgumentOrSetting("DynamicCommandDebug");
		  ProtocolServer.GroomInterval = ArgumentOrSetting("GroomInterval", ProtocolServer.GroomInterval);
		  PingInterval = ArgumentOrSetting("PingInterval", PingInterval);
		  Server.EnablePingInWebClient = HasArgumentOrSetting("EnablePingInWebClient");
		  CommandTimeout = ArgumentOrSetting("CommandTimeout", CommandTimeout);
		  SessionTimeOut = ArgumentOrSetting("SessionTimeOut", SessionTimeOut);
		  LinkTimeOut = ArgumentOrSetting("LinkTimeOut", LinkTimeOut);
		  PollTimeOut = ArgumentOrSetting("PollTimeOut", PollTimeOut);
		  if (HasArgumentOrSetting("DisableWebSocket"))
		  {
			  Server.EnableWebSocket = false;
			  Trace.WriteLine("DisableWebSocket");
		  }
		  if (HasArgumentOrSetting("debugwebsocket")) Sys.Net.WebSocket.DebugOutput = true;
		  var hashSeparator = ArgumentOrSetting("hashSeparator");
		  // Only a non-empty separator replaces the default.
		  if (!string.IsNullOrEmpty(hashSeparator)) HttpRequest.HashSeparator = hashSeparator;
		  if (DebugService) Console.WriteLine("debug service started");
		  CreateWebServers();
	  }

    /// <summary>
    /// The getter tolerates a missing server, but the setter dereferences WebServer and so needs a
    /// created server.
    /// </summary>
    public Func<HttpRequest, HttpResponse> HandleStaticContent
    {
      get => WebServer?.HandleStaticContentFunc;
      set => WebServer.HandleStaticContentFunc = value;
    }

    /// <summary>
    /// With no server, checkServer true (the default) throws; false only traces and drops the
    /// handler.
    /// </summary>
    public void AddHandler(string command,Func<HttpHandlerArgs, bool> func, bool checkServer=true)
    {
      if (WebServer != null)
      {
        WebServer.AddHandler(command, func);
      }
      else
      {
        if(checkServer) throw new Exception("cannot add handler for "+command+" -  no webserver running - consider using addhandler in application.onrunning");
        Trace.WriteLine("cannot add handler for "+command);
      }
    }

    protected virtual void OnWebServerCreate()
    {
    }
    /// <summary>
    /// WebServer is assigned before OnWebServerCreate so overrides can use it. The server then
    /// listens once per listen argument; with none, only the local notice is traced.
    /// </summary>
    private void CreateWebServers()
	  {
      Server webserver = new Server(this,CreateLogger(string.Empty));
		  webserver.SetBasePath( Settings["webroot"]);
		  WebServer = webserver;
      OnWebServerCreate();
			int listenArguments=0;
		  foreach (var t in GetListenArguments())
		  {
		    webserver.Listen(t);
			  listenArguments++;
		  }
			if(listenArguments==0)Trace.WriteLine("server started locally, no 'listen' address like '*:81' in settings");
		}
	  


	
    /// <summary>
    /// The logger suffix joins hash and id, e.g. Hash "ab" and Id 3 give "ab.3".
    /// </summary>
    public ISimpleSession ConstructSession(Server server, SessionStartupInfo info)
	  {
		ISimpleSession s = CreateSession(info);
      s.SetLogger(CreateLogger(s.Hash + "." + s.Id));
	    server.RegisterSession(s,info.Arguments);
	    return s;
	  }


    private void HandleArgsAndSettings()
	  {
		  CheckArchitecture();
		  DebugService = HasArgumentOrSetting("debugservice");
		  if (HasArgumentOrSetting("hideconsole") && !HasArgumentOrSetting("debugtoconsole")) Tools.HideConsoleWindow();
		  if (HasArgumentOrSetting("debugclient")) DebugClient = true;
		  ConnectToServer = ArgumentOrSetting("connect");
		  // A "-" value explicitly means no server connection.
		  if (ConnectToServer == "-") ConnectToServer = null;
		  CommandLineCommand = ArgumentOrSetting("command");
	    HttpRequest.MinCompressionSize = ArgumentOrSetting("MinCompressionSize", HttpRequest.MinCompressionSize);
	    // "debug" is checked last, so it wins when both "release" and "debug" are given.
	    if (HasArgumentOrSetting("release")) IsDebug = false;
	    if (HasArgumentOrSetting("debug")) IsDebug = true;
	    Trace.WriteLine($"debug mode: {IsDebug}");
	    VNCRunner.VNCArguments = ArgumentOrSetting("vncarguments");
			// Defaults to "css" resolved against the application directory; a missing directory
			// only produces a warning.
			string csspath = ArgumentOrSetting("CSSPath") ?? "css";
	    CSSPath = GetDirectoryRelativeToApplication(csspath);
		  Trace.WriteLine(Directory.Exists(CSSPath)
				? $"using csspath {CSSPath} [{csspath}]"
				: "warning: no csspath for application found [" + csspath + "]");
		  UsePredefinedStyles = HasArgumentOrSetting("UsePredefinedStyles");
		  SingleApp = HasArgumentOrSetting("SingleApp");
		  HTMLAdapter.ClientJSPath = ArgumentOrSetting("ClientJSPath");
		  // Any value for the key, not just a true one, disables REM scaling.
		  if (ArgumentOrSetting("disableremscaling") != null) HTMLAdapter.SupportREMScaling = false;
	  }


	  public virtual bool OnRun()
	  {
		  return true;
	  }

	  public virtual void OnDone()
	  {
		  // Only in debugservice mode does it block on the console before returning.
		  if (DebugService) WaitForConsole();
	  }


		/// <summary>
		/// The first read caches the result, including an empty string when no logpath is set, so
		/// later setting changes are not seen.
		/// </summary>
		public string LogPath => _LogPath ?? (_LogPath = ArgumentOrSetting("logpath") ?? string.Empty);

	  public Server GetRunningWebServer()
	  {
		  Server server = WebServer;
		  // Throws until CreateWebServers has run.
		  if (server == null) throw new Exception("cannot get running webserver");
		  return server;
		}
	}


}
