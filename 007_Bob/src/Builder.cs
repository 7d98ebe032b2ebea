/*
 * Runs a polling build loop over git repositories and their NuGet packages. Each cycle reloads the
 * repository list, clones or pulls each repository, finds its project files and links them to the
 * packages on the feed. It then walks the repositories with dependencies first, raises
 * auto-updating package references to the feed's newer versions, commits and pushes those project
 * files, and builds each repository. Builds go into per-version release directories; a package
 * build pushes its .nupkg files and can push a new version tag. A web hook marks a repository
 * pending and pulses UpdateLock so that the waiting loop starts its next cycle early.
 */
namespace Bob
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.IO;
    using System.Threading;

    using LibGit2Sharp;
    using LibGit2Sharp.Handlers;

    using Microsoft.Alm.Authentication;

    using GitLabApiClient.Models.Commits.Responses;

    using NuGet.Configuration;
    using NuGet.Versioning;

    using ALBELOR.Net;
    using ALBELOR.Sys;
    using ALBELOR.UI.Web;

    internal static class Builder
    {
        /// <summary>
        /// Root for working copies: each repository is cloned into the subfolder named by
        /// GetRepoDirectoryName.
        /// </summary>
        public static string LocalRepositoryPath;
        /// <summary>
        /// Root for build output, laid out as "{repo dir name}/{version}", with build.log and the
        /// release JSON files beside the version folders.
        /// </summary>
        public static string ReleasePath;
        public static string NugetPath;

        /// <summary>
        /// RunBuildCycle waits on this monitor between cycles, and Pulse and HandleRequest pulse it
        /// to end that wait early.
        /// </summary>
        private static readonly object UpdateLock = new object();

        /// <summary>
        /// Monitor.Pulse must be called while holding the lock, hence the lock block; a pulse sent
        /// while no thread waits is lost, and the next wait then runs its full timeout.
        /// </summary>
        internal static void Pulse()
        {
            lock (UpdateLock)
            {
                Monitor.Pulse(UpdateLock);
            }
        }

        /// <summary>
        /// Gates the progress and per-reference log lines; errors and build steps are logged
        /// regardless.
        /// </summary>
        public static bool Verbose = false;

        public static void ListNugetPackages()
        {
            foreach (var package in PackageInfo.GetPackages(NugetRepo).ToArray())
                Debug.WriteLine(package);
        }

        /// <summary>
        /// Handed to RepositoryServer.GetRepositories at the start of every cycle to choose which
        /// repositories take part.
        /// </summary>
        public static Func<string, bool> RepositoryFilter = r => true; // includes all projects by default

        /// <summary>
        /// Cleared at the end of the first LinkPackagesAndProjects call, so packages matched by
        /// several projects are reported only in the first cycle.
        /// </summary>
        private static bool ListMultipleProjectsForSamePackage = true;

        /// <summary>
        /// Hosts already logged in with docker; a host is added only after a successful login, so a
        /// failed login is tried again on the next container push.
        /// </summary>
        private readonly static HashSet<string> LoggedInRepoHosts = new HashSet<string>();

        private static NuGet.Protocol.Core.Types.SourceRepository _NugetRepo;

        /// <summary>
        /// Created on first use from the NuGet settings found in the executable's directory, then
        /// reused for the process lifetime.
        /// </summary>
        public static NuGet.Protocol.Core.Types.SourceRepository NugetRepo => _NugetRepo ??= PackageInfo.GetNugetRepo(Tools.ExeDirectory);

        /// <summary>
        /// Replaced with a newly sorted array on every cycle; HandleRequest looks repositories up
        /// in it by ID.
        /// </summary>
        public static RepositoryInfo[] Repositories = Array.Empty<RepositoryInfo>();

        /// <summary>
        /// Builds loose project files outside the polling loop. The git root is found by walking up
        /// from the first project's folder, e.g. C:\src\app\lib\lib.csproj checks C:\src\app\lib,
        /// then C:\src\app, and so on; reaching the drive root without a repository only logs and
        /// returns. The version comes from GitDescribe, and an empty projectFiles array makes First
        /// throw.
        /// </summary>
        public static void BuildProjectFiles(string[] projectFiles, string releaseDir = null)
        {
            var firstProjectDir = projectFiles.Select(Path.GetDirectoryName).First();
            var baseDir = firstProjectDir;
            while (!Repository.IsValid(baseDir))
            {
                if (Path.GetPathRoot(baseDir) == baseDir)
                {
                    Debug.WriteLine($"{firstProjectDir} is no valid git directory or a sub of it");
                    return;
                }
                baseDir = Path.GetDirectoryName(baseDir);
            }

            string headTipHash = GitDescribe(baseDir);
            Debug.WriteLine($"{baseDir} {headTipHash}");
            // These projects have no RepositoryInfo, unlike those found by Checkout.
            var projects = projectFiles.Select(p => new ProjectInfo(null, p)).ToArray();
            releaseDir ??= Path.Combine(baseDir, "release");
            // The release folder is wiped first, so it holds only this build's output.
            if (Directory.Exists(releaseDir)) Directory.Delete(releaseDir, true);
            Directory.CreateDirectory(releaseDir);
            BuildProjectsForVersion(baseDir, headTipHash, releaseDir, projects, null);
        }

        /// <summary>
        /// When any .proj file is in the set, only those are built; otherwise every project is.
        /// Each project is built once per runtime identifier: packable output goes to the release
        /// root, other output to "&lt;rid&gt;/bin" or, for a null runtime, "bin". Results are ANDed
        /// so that one failure does not stop the remaining builds but still makes the method return
        /// false; e.g. runtimes [null, "linux-x64"] give release/bin and release/linux-x64/bin.
        /// </summary>
        private static bool BuildProjectsForVersion(string baseDir, string version, string releaseDir, ProjectInfo[] projects, string logFile)
        {
            bool ok = true;
            var projectFileProjects = projects.Where(p => Path.GetExtension(p.FilePath).Equals(".proj", StringComparison.InvariantCultureIgnoreCase)).ToArray();
            var buildProjects = projectFileProjects.Any() ? projectFileProjects : projects;
            foreach (var project in buildProjects)
            {
                foreach (var runtime in project.RuntimeIdentifiers)
                {
                    var dir = project.IsPackable ? releaseDir : runtime != null ? Path.Combine(releaseDir, runtime, "bin") : Path.Combine(releaseDir, "bin");
                    ok &= project.Build(baseDir, dir, version, null, runtime, null, logFile);
                }
            }
            return ok;
        }

        /// <summary>
        /// Writes a Dockerfile into the release folder, builds an image from that folder and pushes
        /// it to the configured registry. The entry point /app/bin/{progName}.dll matches the "bin"
        /// layout that BuildProjectsForVersion uses for a null runtime, since the whole folder is
        /// copied to /app. E.g. host "reg" and "tool:1.2" give the image name "reg/tool:1.2".
        /// Without an sdkVersion the runtime image tag is 6.0.
        /// </summary>
        public static void BuildContainer(string releaseDir, string containerNameAndTag, string progName, string sdkVersion = null)
        {
            sdkVersion ??= "6.0";
            string dockerFile =
                $"\nFROM mcr.microsoft.com/dotnet/runtime:{sdkVersion}\r\n" +
                "WORKDIR /app\r\n" +
                "COPY . /app\r\n" +
                $"ENTRYPOINT [\"dotnet\", \"/app/bin/{progName}.dll\"]\n";
            var dockerFilePath = Path.Combine(releaseDir, "Dockerfile");
            File.WriteAllText(dockerFilePath, dockerFile);

            var host = Credentials.Instance.ContainerRepoHost;
            var containerAndTagWithHost = host + "/" + containerNameAndTag;
            RunProcess("build container " + containerNameAndTag + " on " + releaseDir, "docker", "build", "-t", containerAndTagWithHost, releaseDir.QuotedPath());
            // Docker login runs once per registry host for the life of the process; later pushes
            // reuse the stored login.
            if (!LoggedInRepoHosts.Contains(host))
            {
                DockerLogin(host, Credentials.Instance.ContainerRepoUser, Credentials.Instance.ContainerRepoPassword);
                LoggedInRepoHosts.Add(host);
            }
            RunProcess("push container " + containerAndTagWithHost, "docker", "push", containerAndTagWithHost);
        }

        /// <summary>
        /// Throws on a non-zero exit, so the caller's Add to LoggedInRepoHosts is skipped and the
        /// next push logs in again.
        /// </summary>
        private static void DockerLogin(string host, string user, string password)
        {
            // The password goes in on standard input, where no process listing shows it.
            var pr = new ProcessRunner("docker", "login", host, "-u", user, "--password-stdin") { BinaryInputStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(password)) };
            pr.Run();
            if (pr.ExitCode != 0) throw new Exception($"error running login to {host}: exit code {pr.ExitCode}");
        }

        /// <summary>
        /// A non-zero exit code is turned into an exception, so success and failure share one
        /// log-and-rethrow path; the bare throw keeps the original stack trace.
        /// </summary>
        public static void RunProcess(string info, string program, params string[] args)
        {
            try
            {
                var pr = new ProcessRunner(program, args);
                var t = pr.Run();
                if (pr.ExitCode == 0)
                    Debug.WriteLine(info + ": success");
                else
                    throw new Exception($"exit code {pr.ExitCode}");
            }
            catch (Exception x)
            {
                Debug.WriteLine($"error running {info}: {x}");
                throw;
            }
        }

        /// <returns>the release dir</returns>
        public static string BuildRepoProjects(RepositoryInfo repo, bool buildPackage, bool buildCanary = false)
        {
            // Package and canary builds use the latest commit, release builds the tagged one. A
            // canary is skipped when the latest commit is the tagged one, and a missing commit
            // returns null, which BuildAndPushRepoProjects treats as nothing built.
            var commit = buildCanary || buildPackage ? repo.LatestCommit : repo.TaggedCommit;
            if (buildCanary && commit == repo.TaggedCommit) return null;

            if (commit == null)
            {
                Debug.WriteLine($"no commit to build {repo}{(buildPackage ? " package" : null)}{(buildCanary ? " canary" : null)}");
                return null;
            }

            // Checkout moves the working copy to this commit; on a tagged commit GitDescribe
            // yields just the tag name, and a later commit gets the tag with a distance and commit
            // id appended.
            var buildDir = Checkout(repo, commit.Id);
            bool incVersion = false;
            string version = GitDescribe(buildDir);

            // A canary appends "-pre" to the describe string; a package build uses the latest
            // commit's tag, or, without one, a bumped patch version that is tagged after a
            // successful build. A release build keeps the describe string.
            if (buildPackage || buildCanary)
            {
                if (buildCanary) version += "-pre";
                else
                {
                    version = repo.TagOfLatestCommit;
                    if (version == null)
                    {
                        if (!repo.CanBumpVersion)
                        {
                            Debug.WriteLine($"cannot bump version on {repo}, skip package build");
                            return null;
                        }
                        version = IncreaseVersion(buildDir);
                        incVersion = true;
                    }
                }
            }
            // E.g. repo ID "42", path "tool", version "1.4.8" gives ReleasePath/42-tool/1.4.8.
            string releaseDir = Path.Combine(ReleasePath, GetRepoDirectoryName(repo), version);
            // A release dir that already holds any file counts as built, so each version is built
            // once, and its files are handed on as they are. A failed build deletes its dir below
            // so that it can be retried.
            if (!Directory.Exists(releaseDir))
            {
                Directory.CreateDirectory(releaseDir);
            }
            else if (Directory.EnumerateFiles(releaseDir, "*", SearchOption.AllDirectories).Any())
            {
                if (Verbose) Debug.WriteLine("skip build for " + releaseDir);
                return releaseDir;
            }

            // The per-repository folder that holds every version folder, build.log and the release
            // JSON files.
            string releaseParentDir = Path.GetDirectoryName(releaseDir);
            if (buildCanary)
            {
                // remove outdated pre dirs to keep build artifacts back
                foreach (var preDir in Directory.EnumerateDirectories(ReleasePath, "*-pre"))
                {
                    Debug.WriteLine("remove obsolete " + preDir);
                    Directory.Delete(preDir, true);
                }
            }
            try
            {
                // One log per repository, deleted first so that it holds only the latest build.
                var logFile = Path.Combine(releaseParentDir, "build.log");
                if (File.Exists(logFile)) File.Delete(logFile);
                var projectsInBuildOrder = GetProjectsInBuildOrder(repo.Projects);
                if (!BuildProjectsForVersion(buildDir, version, releaseDir, projectsInBuildOrder, logFile)) throw new Exception($"cannot build all projects for {repo}");
                // Release info is written only for release builds: "{version}.json" lists the
                // build's files and releases.json lists every version folder name in the
                // repository folder, including this one.
                if (!buildCanary && !buildPackage)
                {
                    try
                    {
                        GenerateReleaseInfo(releaseDir, Path.Combine(releaseParentDir, version + ".json"));
                        Directory.GetDirectories(releaseParentDir).Select(Path.GetFileName).Save(Path.Combine(releaseParentDir, "releases.json"), overwrite: true);
                    }
                    catch (Exception x)
                    {
                        throw new Exception($"error generating release info for {repo}: {x.Message}");
                    }
                }
                // The tag is pushed only after every project has built. The in-memory state is
                // then updated, so a later release build picks this commit and a canary request
                // for it returns null at the top.
                if (incVersion)
                {
                    try
                    {
                        CreateAndPushTag(buildDir, version);
                        repo.TaggedCommit = repo.LatestCommit;
                        repo.TagOfLatestCommit = version;
                        repo.LatestTag = version;
                    }
                    catch (Exception x)
                    {
                        throw new Exception($"error pushing tag {version} on {repo}: {x.Message}");
                    }
                }
                return releaseDir;
            }
            catch (Exception x)
            {
                Debug.WriteLine($"error building projects for {version} on {repo}: {x.Message}");
                Debug.WriteLine("remove release dir " + releaseDir);
                Directory.Delete(releaseDir, true);
                throw;
            }
        }

        /// <summary>
        /// Describes HEAD by its nearest tag, falling back to the commit id when no tag is
        /// reachable, and appends "-dirty" when the working tree has uncommitted changes.
        /// </summary>
        private static string GitDescribe(string repoDir)
        {
            using var repo = new Repository(repoDir);
            var status = repo.RetrieveStatus();
            var options = new DescribeOptions()
            {
                UseCommitIdAsFallback = true,
            };
            return repo.Describe(repo.Head.Tip, options) + (status.IsDirty ? "-dirty" : string.Empty);
        }

        /// <summary>
        /// Package-building projects come first, then publishable projects that build no package;
        /// projects that are neither are left out of the build.
        /// </summary>
        private static ProjectInfo[] GetProjectsInBuildOrder(ProjectInfo[] projects)
        {
            var packageProjects = projects.Where(p => p.BuildsNugetPackage).ToArray();
            var toolProjects = projects.Where(p => p.IsPublishable && !packageProjects.Contains(p)).ToArray();
            return packageProjects.Concat(toolProjects).ToArray();
        }

        /// <summary>
        /// A repository in Error status is skipped until its status changes, e.g. when
        /// HandleRequest sets it to Pending. Failures are stored in repo.Error instead of being
        /// thrown, so the cycle goes on with the other repositories and RunCycle derives the status
        /// from that field.
        /// </summary>
        private static void BuildAndPushRepoProjects(RepositoryInfo repo)
        {
            if (repo.Status == BuildStatus.Error)
            {
                Debug.WriteLine($"ignore {repo} for build because of pending error");
                return;
            }

            try
            {
                var needsPackageBuild = repo.Projects.Any(NeedsPackageBuild);

                // A package build is done when any package project is missing from the feed or not
                // current; otherwise this is a release build of the tagged commit.
                var releaseDir = BuildRepoProjects(repo, needsPackageBuild);
                if (releaseDir != null && needsPackageBuild)
                {
                    var packageFiles = Directory.GetFiles(releaseDir, "*.nupkg", SearchOption.AllDirectories).Select(f => new FileInfo(f));
                    // Packages are pushed oldest file first, in the order the builds wrote them.
                    foreach (var file in packageFiles.OrderBy(f => f.LastWriteTime))
                        PackageInfo.Push(NugetRepo, file.FullName, true);
                }

                // Untagged repositories also get a canary build of their latest commit.
                if (!repo.IsTagged) // rebuild as canary if not tagged
                    BuildRepoProjects(repo, false, true);

                repo.Error = null;
            }
            catch (Exception x)
            {
                Debug.WriteLine($"error building {repo}: {x}");
                repo.Error = x.Message;
            }
        }

        private static string GetRepoDir(RepositoryInfo repository) => Path.Combine(LocalRepositoryPath, GetRepoDirectoryName(repository));

        /// <summary>
        /// Clones the repository when its folder is missing, pulls, and then moves to commitHash
        /// when given, leaving HEAD detached there. Projects is cleared whenever the checked-out
        /// files may have changed, so the project files are scanned again; otherwise the earlier
        /// list is kept. Without commitHash the pull targets the latest commit and HEAD stays at
        /// the branch head.
        /// </summary>
        private static string Checkout(RepositoryInfo repository, string commitHash = null)
        {
            var releaseRepoDir = GetRepoDir(repository);
            if (!Directory.Exists(releaseRepoDir))
            {
                GitClone(releaseRepoDir, repository.Url, repository.Branch);
                repository.Projects = null;
            }
            if (GitPull(releaseRepoDir, commitHash ?? repository.LatestCommit.Id, repository.LatestTag))
                repository.Projects = null;
            // A release build wants the tagged commit, which may lie behind the pulled branch head.
            using (var repo = new Repository(releaseRepoDir))
            {
                if (commitHash != null && repo.Head.Tip.Sha != commitHash)
                {
                    Commands.Checkout(repo, commitHash);
                    repository.Projects = null;
                }
            }
            repository.Projects ??= Directory
                .GetFiles(releaseRepoDir, "*", SearchOption.AllDirectories)
                .Where(ProjectInfo.IsProjectFile)
                .Select(file => new ProjectInfo(repository, file))
                .ToArray();
            return releaseRepoDir;
        }

        /// <summary>
        /// Returns false without touching the working copy when HEAD is already at the wanted
        /// commit and the latest tag, if any, exists locally. Otherwise local changes are discarded
        /// with a hard reset, HEAD is put back on the first local branch if it was detached, and a
        /// fast-forward-only pull fetches all tags; it then returns true so that Checkout rescans
        /// projects.
        /// </summary>
        private static bool GitPull(string checkoutPath, string commitHash, string latestTag)
        {
            using var repo = new Repository(checkoutPath);
            if (repo.Head.Tip.Sha == commitHash)
            {
                if (latestTag == null || repo.Tags.Any(t => t.FriendlyName == latestTag))
                    return false;
                Debug.WriteLine("cannot find latest tag " + latestTag + " for " + checkoutPath);
            }
            ResetRepository(repo);
            // After a release build the head is detached at the tagged commit; pulling needs the
            // branch again.
            if (repo.Info.IsHeadDetached)
                Commands.Checkout(repo, repo.Branches.First(b => !b.IsRemote));
            // Fast-forward only with FailOnConflict means a local branch that has diverged from
            // the remote is never merged here.
            Debug.WriteLine("git pull " + checkoutPath);
            Commands.Pull(
                repo,
                GetDefaultSignature(),
                new PullOptions()
                {
                    FetchOptions = new FetchOptions()
                    {
                        CredentialsProvider = GetDefaultCredentialsProvider(),
                        OnTransferProgress = progress =>
                        {
                            if(Verbose) Debug.WriteLine($"transfer {checkoutPath} {progress.ReceivedObjects}/{progress.TotalObjects}");
                            return true;
                        },
                        TagFetchMode = TagFetchMode.All,
                    },
                    MergeOptions = new MergeOptions { FastForwardStrategy = FastForwardStrategy.FastForwardOnly, FailOnConflict = true },
                });
            return true;
        }

        /// <summary>
        /// Clones only the configured branch and checks it out; progress lines appear only with
        /// Verbose.
        /// </summary>
        private static void GitClone(string checkoutPath, string repoUrl, string branchName)
        {
            Debug.WriteLine("git clone " + repoUrl + " to " + checkoutPath);
            var repoPath = Repository.Clone(
                repoUrl,
                checkoutPath,
                new CloneOptions
                {
                    BranchName = branchName,
                    Checkout = true,
                    FetchOptions = { CredentialsProvider = GetDefaultCredentialsProvider() },
                    OnCheckoutProgress = (path, steps, totalSteps) =>
                    {
                        if(Verbose)
                            Debug.WriteLine($"checkout {Path.Combine(checkoutPath, path)} {steps}/{totalSteps}");
                    }
                });
        }

        /// <summary>
        /// Commits only tracked project files that are modified; other changes, including untracked
        /// files, are not staged. Returns false when the tree is clean or no project file changed.
        /// The commit uses the same signature as author and committer, and the current branch is
        /// pushed to the first remote. On any failure the working copy is hard-reset, dropping the
        /// written edits, and the exception is rethrown.
        /// </summary>
        private static bool CommitAndPushChangedProjects(string gitPath, string commitMessage = null)
        {
            commitMessage ??= "autoupdate";

            using var repo = new Repository(gitPath);
            RepositoryStatus status = repo.RetrieveStatus();
            if (!status.IsDirty)
            {
                Debug.WriteLine("nothing to do on " + gitPath);
                return false;
            }

            try
            {
                var modifications = status.Modified.Select(mods => mods.FilePath).ToArray();
                var projectChanges = modifications.Where(ProjectInfo.IsProjectFile).ToArray();
                if (projectChanges.Length == 0)
                {
                    Debug.WriteLine("no project file to commit in " + gitPath);
                    return false;
                }
                foreach (var mod in projectChanges)
                {
                    Debug.WriteLine("staging " + gitPath + " " + mod);
                    Commands.Stage(repo, mod);
                }
                var signature = GetDefaultSignature();
                repo.Commit(commitMessage, signature, signature);
                var remote = repo.Network.Remotes.FirstOrDefault();
                var pushRefSpec = repo.Head.CanonicalName;
                Debug.WriteLine("git push to " + remote.Url);
                repo.Network.Push(
                    remote,
                    pushRefSpec,
                    new PushOptions
                    {
                        CredentialsProvider = (_url, _user, _cred) => GetDefaultCredential(),
                    });
                return true;
            }
            catch (Exception x)
            {
                Debug.WriteLine($"error committing project changes for {repo}, resetting local: {x}");
                ResetRepository(repo);
                throw;
            }
        }

        /// <summary>
        /// Creates an annotated tag at HEAD with the default signature and pushes only that tag's
        /// ref to the first remote; failures reset the working copy and are rethrown.
        /// </summary>
        private static void CreateAndPushTag(string path, string tag)
        {
            using var repo = new Repository(path);
            try
            {
                var t = repo.Tags.Add(tag, repo.Head.Tip, GetDefaultSignature(), "bob version bump");
                var remote = repo.Network.Remotes.FirstOrDefault();
                Debug.WriteLine("git tag " + tag + " to " + remote.Url);
                repo.Network.Push(remote, t.CanonicalName, new PushOptions { CredentialsProvider = GetDefaultCredentialsProvider() });
            }
            catch (Exception x)
            {
                Debug.WriteLine($"error pushing tag {tag} for {repo}, resetting local: {x}");
                ResetRepository(repo);
                throw;
            }
        }

        /// <summary>
        /// Lists every file under the release folder, at any depth. The result is saved outside
        /// that folder, so the JSON files are not listed in themselves.
        /// </summary>
        private static void GenerateReleaseInfo(string releaseDir, string releaseInfoFile)
        {
            var entries = new DirectoryInfo(releaseDir).GetFileSystemInfos("*", SearchOption.AllDirectories).OfType<FileInfo>()
                .Select(fi => ReleaseFileInfo.FromFileInfo(fi, releaseDir))
                .ToArray();
            entries.Save(releaseInfoFile, overwrite: true);
        }

        private static UsernamePasswordCredentials GetDefaultCredential()
        {
            var config = Credentials.Instance;
            // A configured password, else the token, is used directly; without either, the
            // credential comes from the "git" secret store for the GitLab URL.
            if ((config.GitLabPassword ?? config.GitLabToken) != null)
                return new UsernamePasswordCredentials { Username = config.GitLabUser, Password = config.GitLabPassword ?? config.GitLabToken };
            else
            {
                var cred = new BasicAuthentication(new SecretStore("git")).GetCredentials(new TargetUri(config.GitLabUrl));
                return new UsernamePasswordCredentials
                {
                    Username = cred.Username,
                    Password = cred.Password
                };
            }
        }

        /// <summary>
        /// The provider ignores the URL and user that git offers and returns the same credential
        /// for every remote.
        /// </summary>
        private static CredentialsHandler GetDefaultCredentialsProvider()
            => (_url, _user, _cred) => GetDefaultCredential();

        /// <summary>
        /// Uses the current time, so each commit, tag and pull gets its own timestamp.
        /// </summary>
        private static Signature GetDefaultSignature()
            => new Signature(Credentials.Instance.AuthorName, Credentials.Instance.AuthorEmail, DateTimeOffset.Now);

        /// <summary>
        /// Orders tags by parsed NuGet version rather than by date, so "1.10.0" ranks above
        /// "1.9.0"; a tag that does not parse as a NuGet version makes the ordering throw, and no
        /// tags give null.
        /// </summary>
        private static Tag GetLatestTag(Repository localRepository)
            => localRepository.Tags.OrderByDescending(VersionFromTag).FirstOrDefault();

        /// <summary>
        /// Returns the file's MD5 digest as 32 lowercase hex characters.
        /// </summary>
        public static string GetMD5Hash(string path)
        {
            using var md5 = System.Security.Cryptography.MD5.Create();
            using var stream = File.OpenRead(path);
            byte[] hash = md5.ComputeHash(stream);
            return string.Concat(Array.ConvertAll(hash, b => b.ToString("x2")));
        }

        public static IEnumerable<ProjectInfo> GetProjectsForRepo(RepositoryInfo repo) => repo.Projects;

        /// <summary>
        /// E.g. ID "42" and path "tool" give "42-tool"; used both under LocalRepositoryPath and
        /// under ReleasePath.
        /// </summary>
        private static string GetRepoDirectoryName(RepositoryInfo repository) => repository.ID + "-" + repository.Path;

        /// <summary>
        /// An "id" request parameter is a manual trigger; otherwise the body is read as a git hook
        /// event that supplies the project id and event name. An empty body gives no id, and an id
        /// with no matching repository is only logged. Either way the response is sent and the loop
        /// is pulsed, so a new cycle starts without waiting.
        /// </summary>
        public static void HandleRequest(HttpHandlerArgs args)
        {
            var req = args.Request;
            try
            {
                var id = req["id"];
                var ev = "manual";
                if (id == null)
                {
                    var bodyText = req.ContentText;
                    if (string.IsNullOrEmpty(bodyText))
                    {
                        ev = null;
                    }
                    else
                    {
                        var body = Newtonsoft.Json.JsonConvert.DeserializeObject<GitHookEvent>(bodyText);
                        id = body.project_id.ToString();
                        ev = body.event_name;
                    }
                }
                if (id != null)
                {
                    var repo = Repositories.FirstOrDefault(r => r.ID == id);
                    if (repo != null)
                    {
                        // Dirty makes RunCycle report changes so that RunBuildCycle runs another
                        // cycle right away.
                        repo.Dirty = true;
                        repo.Status = BuildStatus.Pending;
                    }
                    Debug.WriteLine($"githook #{id} {ev} {repo?.FullName}");
                }
                args.Response = new HttpResponse("ok");
            }
            catch (Exception x)
            {
                Debug.WriteLine($"hook error: {x}");
                args.Response = new HttpResponse(x.ToString());
            }
            lock (UpdateLock)
            {
                Monitor.Pulse(UpdateLock);
            }
        }

        /// <summary>
        /// Takes the highest tag by NuGet order and raises its third part by one, e.g. "1.4.7"
        /// becomes "1.4.8". A two-part tag "1.4" has Build -1 and so becomes "1.4.0"; a tag with a
        /// prerelease suffix cannot be parsed by System.Version.
        /// </summary>
        private static string IncreaseVersion(string path)
        {
            using var repo = new Repository(path);
            Tag latestTag = GetLatestTag(repo);
            var ver = new System.Version(latestTag.FriendlyName);
            var newVersion = $"{ver.Major}.{ver.Minor}.{ver.Build + 1}";
            return newVersion;
        }

        /// <summary>
        /// For each feed package, the matching C# project is the first one marked ExplicitPackage,
        /// else the first with that package name. Links then run the other way: each project and
        /// each of its package references gets the feed package of the same name, or null when the
        /// feed has none. Duplicate package names on the feed make ToDictionary throw.
        /// </summary>
        private static void LinkPackagesAndProjects(PackageInfo[] packages, ProjectInfo[] projects)
        {
            foreach (var package in packages)
            {
                var projectsByName = projects.Where(project => project.IsCSharpProject && project.PackageName == package.Name).ToArray();
                package.Project = projectsByName.FirstOrDefault(p => p.ExplicitPackage) ?? projectsByName.FirstOrDefault();
                if (projectsByName.Length > 1 && ListMultipleProjectsForSamePackage)
                {
                    Debug.WriteLine($"{projectsByName.Length} matching projects for package {package.Name}");
                    Debug.Indent();
                    foreach (var p in projectsByName) Debug.WriteLine(p);
                    Debug.Unindent();
                }
            }
            ListMultipleProjectsForSamePackage = false;
            var packageByName = packages.ToDictionary(p => p.Name);
            PackageInfo ap(string name) => packageByName.TryGetValue(name, out var p) ? p : null;
            foreach (var project in projects)
            {
                project.Package = ap(project.PackageName);
                foreach (var reference in project.PackageReferences)
                {
                    reference.Package = ap(reference.Name);
                }
            }
        }

        /// <summary>
        /// A package project needs building when the feed lacks its package or the feed's package
        /// is not current.
        /// </summary>
        private static bool NeedsPackageBuild(ProjectInfo project) =>
            project.BuildsNugetPackage && (project.Package == null || !project.Package.IsCurrent);

        private static bool RunWithResult(string cmd, params string[] args)
        {
            var pr = new ProcessRunner(cmd, args);
            pr.Run();
            return pr.ExitCode == 0;
        }

        /// <summary>
        /// A hard reset returns the index and tracked files to HEAD; untracked files are left in
        /// place.
        /// </summary>
        private static void ResetRepository(Repository repo) => repo.Reset(ResetMode.Hard);

        /// <summary>
        /// Never returns. Cycles run back to back while RunCycle reports dirty repositories; an
        /// exception is logged and followed by a 3-second pause. The loop then waits until the
        /// timeout or a pulse, e.g. 300 seconds gives a cycle at least every five minutes without
        /// hooks.
        /// </summary>
        public static void RunBuildCycle(int waitTimeInSeconds)
        {
            var waitTime = TimeSpan.FromSeconds(waitTimeInSeconds);
            while (true)
            {
                try
                {
                    while (RunCycle()) ; // immediately re-run after changes
                }
                catch (Exception x)
                {
                    Debug.WriteLine($"error in cycle: {x}");
                    Thread.Sleep(3000);
                }
                lock (UpdateLock)
                {
                    Monitor.Wait(UpdateLock, waitTime);
                }
            }
        }

        // returns whether changes were found for rerun
        private static bool RunCycle()
        {
            // Returns whether any repository is still dirty, which makes RunBuildCycle start the
            // next cycle at once.
            Debug.WriteLine("cycle started");
            // Sorting by FullPath keeps the repository order, and so the dependency walk's tie
            // order, stable between cycles.
            Repositories = RepositoryServer.GetRepositories(Repositories, RepositoryFilter).OrderBy(r => r.FullPath).ToArray();
            // Brings every working copy to its latest commit and refreshes the project lists
            // before linking.
            foreach (var repo in Repositories) Checkout(repo);
            var packages = PackageInfo.GetPackages(NugetRepo).ToArray();
            var projects = Repositories.SelectMany(p => p.Projects).ToArray();
            LinkPackagesAndProjects(packages, projects);
            // Dependencies come before dependents; packages pushed during this walk are on the
            // feed for the next cycle's package list.
            foreach (var repo in WalkRepositoriesInDependencyOrder(Repositories))
            {
                var projectsWithUpdates = repo.Projects.Where(UpdateDependencies).ToArray();
                SaveAndCommitChangedProjects(repo, "autoupdate", projectsWithUpdates);
                // A repository that was already built is skipped in later cycles unless its
                // references were just raised.
                if (projectsWithUpdates.Any()) repo.Checked = false;
                if (repo.Checked) continue;
                repo.Status = BuildStatus.Processing;
                BuildAndPushRepoProjects(repo);
                repo.Status = repo.Error != null ? BuildStatus.Error : BuildStatus.Ok;
                repo.Checked = true;
            }
            bool dirty = Repositories.Any(r => r.Dirty);
            Debug.WriteLine("cycle completed, any dirty " + dirty);
            return dirty;
        }

        /// <summary>
        /// Returns false and writes nothing when no project changed; the result of the commit is
        /// not checked.
        /// </summary>
        private static bool SaveAndCommitChangedProjects(RepositoryInfo repo, string reason, ProjectInfo[] projects)
        {
            if (!projects.Any()) return false;
            var baseDir = GetRepoDir(repo);
            WriteProjectChangesToDisk(baseDir, projects);
            CommitAndPushChangedProjects(baseDir, reason);
            return true;
        }

        /// <summary>
        /// Logs each repository in dependency order, followed by the repositories it depends on,
        /// indented.
        /// </summary>
        private static void ShowRepoDependencies(RepositoryInfo[] repos)
        {
            foreach (var repo in WalkRepositoriesInDependencyOrder(repos))
            {
                Debug.WriteLine(repo);
                Debug.Indent();
                foreach (var parent in repo.Parents)
                    Debug.WriteLine(parent);
                Debug.Unindent();
            }
        }

        /// <summary>
        /// Compares each reference with the feed version as NuGet versions: equal leaves it alone,
        /// a newer feed version is written into the reference only when AutoUpdate is set, and an
        /// older feed version is just logged. E.g. reference 1.2.0 against feed 1.3.0 with
        /// AutoUpdate becomes "1.3.0" and the method returns true. A parse error is stored on the
        /// repository, and the other references are still checked.
        /// </summary>
        private static bool UpdateDependencies(ProjectInfo project)
        {
            bool updated = false;
            foreach (var packageReference in project.PackageReferences)
            {
                try
                {
                    var package = packageReference.Package;
                    if (package == null)
                    {
                        if (Verbose) Debug.WriteLine($"{project}: no package for {packageReference}");
                        continue;
                    }
                    var version = new NuGetVersion(packageReference.Version);
                    var currentVersion = new NuGetVersion(package.Version);
                    if (currentVersion == version)
                    {
                        if(Verbose) Debug.WriteLine($"{project}: ok {packageReference}");
                    }
                    else if (currentVersion > version)
                    {
                        if (packageReference.AutoUpdate)
                        {
                            Debug.WriteLine($"{project}: autoupdate {packageReference} to {currentVersion}");
                            packageReference.Version = currentVersion.ToString();
                            updated = true;
                        }
                        else
                        {
                            if(Verbose) Debug.WriteLine($"{project}: update possible for {packageReference} to {currentVersion}");
                        }
                    }
                    else if (currentVersion < version)
                        Debug.WriteLine($"{project}: {packageReference} newer than latest package {currentVersion}");
                }
                catch (Exception x)
                {
                    var msg = $"{project}: error checking {packageReference}: {x}";
                    Debug.WriteLine(msg);
                    project.Repository.Error = msg;
                }
            }
            return updated;
        }

        /// <summary>
        /// Parses the tag name as a NuGet version; a name that is not a valid version throws.
        /// </summary>
        private static NuGetVersion VersionFromTag(Tag item) => new NuGetVersion(item.FriendlyName);

        /// <summary>
        /// A repository's parents are the other repositories that own the projects producing its
        /// referenced packages. The walk repeatedly yields the first unvisited repository whose
        /// parents were all visited, e.g. when A references a package built in B, B comes before A.
        /// Repositories in a dependency cycle, or depending on one, are never yielded. Being an
        /// iterator, the parents are computed only when enumeration starts.
        /// </summary>
        private static IEnumerable<RepositoryInfo> WalkRepositoriesInDependencyOrder(RepositoryInfo[] repositories)
        {
            // get parents before walk and cache in list, otherwise it would recalculate for each child/parent relation check

            foreach (var repository in repositories)
                repository.Parents = repository.Projects.SelectMany(project => project.PackageReferences)
                    .Select(packageRef => packageRef.Package?.Project?.Repository)
                    .Where(repo => repo != null && repo != repository).Distinct().ToArray();

            var visited = new HashSet<RepositoryInfo>();
            while (true)
            {
                var next = repositories.FirstOrDefault(r => !visited.Contains(r) && r.Parents.All(visited.Contains));
                if (next == null)
                    break;
                visited.Add(next);
                yield return next;
            }
        }

        /// <summary>
        /// Each project writes its own file below the repository's folder; committing is left to
        /// the caller.
        /// </summary>
        private static void WriteProjectChangesToDisk(string baseDir, IEnumerable<ProjectInfo> projects)
        {
            foreach (var project in projects)
            {
                project.Write(baseDir);
                Debug.WriteLine($"modifying {project}");
            }
        }
    }
}
