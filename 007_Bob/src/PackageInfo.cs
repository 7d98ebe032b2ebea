/*
 * Wraps NuGet client calls that list packages, look up versions and push packages on a feed chosen
 * from NuGet.config. GetNugetRepo picks the first enabled source that has credentials. GetPackages
 * lists every package on that feed, reduced to its highest version, and GetLatestVersionFromNuget
 * asks the feed for all versions of one id. PushAsync uploads a .nupkg and can poll until the feed
 * reports that version. The synchronous wrappers block on the async calls through .Result or
 * GetAwaiter().GetResult().
 */
using NuGet.Common;
using NuGet.Configuration;
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Protocol;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;
using System.Diagnostics;
using static NuGet.Protocol.Core.Types.Repository;

namespace Bob
{
    // package information loaded from a nuget package
    public class PackageInfo
    {
        // package can exist without a project reference
        public ProjectInfo Project;
        public string Name;
        public string Version;

        // does this package reflect the source code
        public bool IsCurrent => Version == Project?.Repository?.TagOfLatestCommit;
        public override string ToString() => Name + " " + Version;

        /// <summary>
        /// get the nuget packages 
        /// </summary>
        public static IEnumerable<PackageInfo> GetPackages(SourceRepository repo) =>
            ListPackages(repo).Result
                // A local folder feed can list a package once for each of its versions.
                .GroupBy(p => p.Identity.Id, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.OrderByDescending(p => p.Identity.Version).First())
                .Select(p => new PackageInfo { Name = p.Identity.Id, Version = p.Identity.Version.ToString() });

        /// <summary>
        /// A null search term with skip 0 and take int.MaxValue asks the feed for all packages in
        /// one call. GetPackages then groups the results by id, ignoring case, and keeps the
        /// highest version of each.
        /// </summary>
        private static async Task<IEnumerable<IPackageSearchMetadata>> ListPackages(SourceRepository repository)
        {
            ILogger logger = NullLogger.Instance;
            CancellationToken cancellationToken = CancellationToken.None;

            // Prerelease versions are included, so GetPackages can pick a prerelease as the
            // highest version.
            var searchFilter = new SearchFilter(
                includePrerelease: true);

            var searchResource = await repository.GetResourceAsync<PackageSearchResource>();

            IEnumerable<IPackageSearchMetadata> results = await searchResource.SearchAsync(
                null,
                searchFilter,
                skip: 0,
                take: int.MaxValue,
                logger,
                cancellationToken);

            return results;
        }
        /// <summary>
        /// Reads every version of the id through the find-by-id resource. Returns null when the
        /// feed has none, because Max over an empty sequence of reference types yields null.
        /// </summary>
        public static async Task<string> GetLatestVersionFromNuget(string packageId, SourceRepository repo)
        {
            var logger = NullLogger.Instance;
            var cancellationToken = CancellationToken.None;

            // With caching turned off, each poll from PushAsync asks the feed again instead of
            // reusing an earlier answer.
            var cache = new SourceCacheContext
            {
                DirectDownload = true,
                NoCache = true
            };

            FindPackageByIdResource resource = await repo.GetResourceAsync<FindPackageByIdResource>();
            IEnumerable<NuGetVersion> versions = await resource.GetAllVersionsAsync(
                packageId,
                cache,
                logger,
                cancellationToken);

            // Max uses NuGetVersion's semantic ordering, so 1.10.0 beats 1.9.0, where plain text
            // order would not.
            return versions.Max()?.ToString();
        }


        /// <summary>
        /// get nuget repo from NuGet.config in projectdir [ or above]
        /// </summary>
        public static SourceRepository GetNugetRepo(string projectDir)
        {
            // LoadDefaultSettings reads the NuGet.config files from projectDir upward, plus the
            // user and machine-wide configs.
            ISettings settings = NuGet.Configuration.Settings.LoadDefaultSettings(projectDir);
            // Only enabled sources with stored credentials qualify, and the first one in
            // configuration order wins. A config whose sources have no credentials throws below.
            var source = SettingsUtility.GetEnabledSources(settings)
                .FirstOrDefault(s => s.Credentials != null);
            if (source == null)
                throw new Exception("no nuget.config for " + projectDir + " found");

            return Factory.GetCoreV3(source);
        }

        /// <summary>
        /// Blocks the calling thread until the push and any version polling have finished.
        /// </summary>
        public static void Push(SourceRepository nugetRepo, string nupkgPath, bool checkVersion) =>
            PushAsync(nugetRepo, nupkgPath, checkVersion).GetAwaiter().GetResult();

        // https://stackoverflow.com/questions/41317635/programmatically-publish-nuget-package
        public static async Task PushAsync(SourceRepository repository, string nupkgPath, bool checkVersion)
        {
            Debug.WriteLine("push " + nupkgPath);
            var logger = NullLogger.Instance;
            var cancellationToken = CancellationToken.None;

            var resource = await repository.GetResourceAsync<PackageUpdateResource>();
            // skipDuplicate makes pushing an existing version a no-op instead of an error. The key
            // callbacks return null, so no API key is passed.
            await resource.Push(
                new string[] { nupkgPath },
                symbolSource: null, // symbol source URL
                timeoutInSecond: 300,
                disableBuffering: false,
                getApiKey: packageSource => null,
                getSymbolApiKey: packageSource => null,
                noServiceEndpoint: false,
                skipDuplicate: true,
                symbolPackageUpdateResource: null,
                log: logger);

            // check that next new api call will take the latest version
            if (checkVersion)
            {
                // get package info
                PackageInfo info = LoadBasePackageInfoFromFile(nupkgPath);

                // check on api
                while (true)
                {
                    // Polls every 3 seconds until the feed's latest version is the pushed one or
                    // newer, so a following build resolves it; there is no timeout.
                    string latestVersion = await GetLatestVersionFromNuget(info.Name, repository);
                    // TryParse fails on null, so the loop keeps waiting while the feed has no
                    // versions yet. The >= check also accepts a newer version: after pushing
                    // 1.2.0, a reported 1.1.9 waits, while 1.2.0 or 1.3.0 breaks out.
                    if (NuGetVersion.TryParse(latestVersion, out var latest) && latest >= NuGetVersion.Parse(info.Version))
                        break;
                    Debug.WriteLine($"wait for {info} to appear on nuget [{latestVersion}]");
                    await Task.Delay(3000);
                }
            }


        }


        /// <summary>
        /// Reads the id and version from the .nuspec inside the .nupkg without extracting it,
        /// blocking on the async reader.
        /// </summary>
        private static PackageInfo LoadBasePackageInfoFromFile(string packageFile)
        {
            using var packageReader = new PackageArchiveReader(packageFile);
            NuspecReader reader = packageReader.GetNuspecReaderAsync(CancellationToken.None).GetAwaiter().GetResult();
            var id = reader.GetIdentity();

            return new PackageInfo { Name = id.Id, Version = id.Version.ToString() };
        }

    }
}
