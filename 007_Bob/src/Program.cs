/*
 * Command-line entry point that picks one mode from named arguments. It can list feed packages,
 * print the latest feed versions of given ids, build local project files, build one repository, or
 * serve a webhook with a background build cycle. Shared settings go into Builder's static fields
 * before any build starts. Without a hook argument the run counts as local, and trace output also
 * goes to the console.
 */
using ALBELOR.Sys;
using System.Diagnostics;
using System.Reflection;

namespace Bob
{
    public class Program
    {
        private static void Main(string[] args)
        {
            AppArguments arguments = new(args);

            if (arguments["repositories"] is { } repositories)
            {
                // Ids may be separated by ';', ',' or '|'. The filter then accepts only exact,
                // case-sensitive matches.
                string[] ids = repositories.Split(new char[] { ';', ',', '|' });
                Builder.RepositoryFilter = (id) => ids.Contains(id);
            }

            // build a set of projects
            // bob c:\projdir1\ c:\projdir2\p.csproj
            string hook = arguments["hook"];
            bool isLocalBuild = hook == null;
            if (arguments["debugtoconsole"] != null || isLocalBuild )
                Trace.Listeners.Add(new ConsoleTraceListener());

            // Set before any Builder call below.
            Tools.SetExeDirectory(arguments["ExeDirectory"]);

            if (arguments["waitfordebugger"] != null)
            {
                Debug.WriteLine("waiting for debugger to attach");
                // loop for the debugger to attach
                while (!Debugger.IsAttached)
                    Thread.Sleep(200);

                Debug.WriteLine("debugger attached");
                // Stops in the debugger before any work is done.
                Debugger.Break();
            }

            var version = Assembly.GetEntryAssembly()?.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()?.InformationalVersion.ToString();
            Debug.WriteLine("bob v" + version);

            if (arguments["ListNugetPackages"] != null)
                Builder.ListNugetPackages();
            else if (arguments["NuGetVersion"] is { } packageIds)
            {
                // Each id is printed with its latest feed version, or alone when the feed has
                // none, because a null concatenates as empty.
                foreach (var id in packageIds.Split(new char[] { ',', ';' }))
                {
                    string version2 = PackageInfo.GetLatestVersionFromNuget(id, Builder.NugetRepo).GetAwaiter().GetResult();
                    Debug.WriteLine(id + " " + version2);
                }
            }
            else
            {
                Builder.Verbose = arguments.Exists("Verbose");
                // Defaults are sibling directories such as ../temp, ../release and ../nuget.
                Builder.LocalRepositoryPath = Tools.GetAppRelativePath(arguments["LocalRepositoryPath"] ?? Path.Combine("..", "temp"), true);
                Builder.ReleasePath = Tools.GetAppRelativePath(arguments["ReleasePath"] ?? Path.Combine("..", "release"), true);
                Builder.NugetPath = Tools.GetAppRelativePath(arguments["NugetPath"] ?? Path.Combine("..", "nuget"), true);

                if ( isLocalBuild )
                {
                    // Positional arguments ending in .csproj or .proj, in any case, are made
                    // absolute against the current directory.
                    string[] projectFiles = args.Where(ProjectInfo.IsProjectFile).Select(Path.GetFullPath).ToArray();
                    if (projectFiles.Length == 0)
                    {
                        // no projects given, try search with current dir as root
                        string baseDir = args.Where(a => !a.Contains('=')).FirstOrDefault(Directory.Exists) ?? ".";
                        // The recursive search starts at the first argument without '=' that names
                        // an existing directory, or else at the current directory. Finding 11 or
                        // more projects aborts without building anything.
                        projectFiles = Directory.GetFiles(baseDir, "*", SearchOption.AllDirectories).Where(ProjectInfo.IsProjectFile).Select(Path.GetFullPath).ToArray();
                        if (projectFiles.Length > 10)
                        {
                            Debug.WriteLine($"more than 10 projects found in basedir {baseDir} [{Path.GetFullPath(baseDir)}]");
                            return;
                        }
                    }
                    if (projectFiles.Length == 0)
                        Debug.WriteLine("no project files given or found");
                    else
                    {
                        foreach (string projectFile in projectFiles)
                            Debug.WriteLine("build " + projectFile);

                        Builder.BuildProjectFiles(projectFiles, arguments["releaseDir"]);
                    }
                }
                else
                {
                    int WaitTime = 3600;
                    // Keeps 3600 unless a WaitTime argument is given. The value goes unchanged to
                    // RunBuildCycle.
                    WaitTime = arguments.GetInt(WaitTime, "WaitTime");
                    if ( arguments["buildRepositoryId"] is { } repositoryId )
                    {
                        // Only a repository whose id equals the argument exactly is built.
                        foreach(var project in RepositoryServer.GetRepositories(condition: (id) => id == repositoryId ).ToArray())
                            Builder.BuildRepoProjects(project, false, false);
                    }
                    else
                    {
                        if ( hook != null)
                        {
                            // build server / webhook

                            Debug.WriteLine("starting webhook on " + hook);
                            var server = new WebServer(Builder.HandleRequest);
                            server.Listen(new string[] { hook });

                            // Main goes on right away after starting the listener and the build
                            // cycle. Only the wait argument holds it at the console.
                            Tools.StartBackgroundThread("buildcycle", () => Builder.RunBuildCycle(WaitTime));
                        }
                        if (arguments["wait"]!=null)
                        {
                            Console.WriteLine("press enter to stop");
                            Console.ReadLine();
                        }
                    }
                }

            }
        }
    }
}
