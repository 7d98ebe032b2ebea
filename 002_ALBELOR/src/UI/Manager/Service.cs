/*
 * Hosts an IServiceApplication as a Windows service through the .NET generic host. The host starts
 * ExecuteAsync, which hands the application this service and runs its RunInternal on a thread-pool
 * thread. It then waits until the host signals stop and calls Quit.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ALBELOR.UI.Manager;

public class Service : BackgroundService
{
	readonly ILogger<Service> _logger;
	public IServiceApplication Application;
	public Service(ILogger<Service> logger, IServiceApplication application)
	{
		_logger = logger;
		Application = application;
	}
	/// <summary>
	/// Run returns at once, so host startup is not blocked; the loop only waits on the stopping
	/// token in 10 second steps.
	/// </summary>
	protected override async Task ExecuteAsync(CancellationToken stoppingToken)
	{
		Trace.WriteLine("executeasync service task");
		Run();

		while (!stoppingToken.IsCancellationRequested)
		{
			// The delay ends by throwing when the host stops; Stop must still run.
			try { await Task.Delay(10000, stoppingToken); } catch (OperationCanceledException) { }
		}
		Trace.WriteLine("stopping service task");
		Stop();
	}
	/// <summary>
	/// Blocks until the host shuts down; a missing Microsoft.Extensions.Configuration.Abstractions
	/// assembly gets a trace hint before the exception is rethrown.
	/// </summary>
	public static void RunApplication(IServiceApplication application)
	{
		try
		{
			CreateHostBuilder(new string[] { }, application).Build().Run();
		}
		catch (FileNotFoundException ex)
		{
			if (ex.FileName.StartsWith("Microsoft.Extensions.Configuration.Abstractions"))
			{
				Trace.WriteLine("*** please add dependency to nuget packet Microsoft.Extensions.Configuration.Abstractions... and a lot of others...");
			}
			throw;
		}
	}
	public static IHostBuilder CreateHostBuilder(string[] args, IServiceApplication application)
	{
		return Host.CreateDefaultBuilder(args)
			.ConfigureServices((hostContext, services) =>
			{
				// A factory registration, so the given application instance, not one resolved from
				// the container, reaches the service.
				services.AddHostedService<Service>(sp => {
					return new Service(sp.GetService<ILogger<Service>>(), application);
				});
			})
			.UseWindowsService();
	}

	void Run()
	{
		Trace.WriteLine("run service and wire to application");
		Application.Service = this;

		ThreadPool.QueueUserWorkItem(_ => {
			Application.RunInternal();
		});
	}

	void Stop()
	{
		Application.Quit();
	}


	internal void LogError(string v)
	{
	}
	internal void LogInfo(string msg)
	{

	}
}
