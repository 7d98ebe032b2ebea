using GitLabApiClient.Models.Commits.Responses;
using System.Diagnostics;

namespace Bob
{
    public class RepositoryInfo
    {
        // links
        // this is mostly determined in ReadProjects, but can include other projects that are used by this repo
        public ProjectInfo[] Projects;

        // building status


        public BuildStatus Status;
        public TimeSpan LastBuildDuration;
        public DateTimeOffset LastBuildTime;

        // redundant values to use data stand-alone
        public string ID;
        public string Name;

        // path and full path in gitlab
        public string Path;
        public string FullName;
        public string FullPath;

        // latest project tag & latest tag of latest commit
        public string LatestTag; // from server
        public string TagOfLatestCommit;
        public string Branch;
        public string Url; // not really used
        public string Error; // any errors ?

        public bool Checked;
        public bool CanBumpVersion;

        // add latest commit 
        public Commit LatestCommit;
        // commit of tagged version
        public Commit TaggedCommit;
        // last N commits
        public Commit[] Commits;

        public RepositoryInfo[] Parents;

        // thread conditions
        public bool ActionRunning;
        public string ProgressInfo;
        public bool Dirty;

        /// <summary>
        /// Resets check and error state, marks the repository pending and wakes the build cycle.
        /// </summary>
        public void Build()
        {
            Debug.WriteLine($"mark {this} for build");
            Checked = false;
            Error = null;
            Status = BuildStatus.Pending;
            Builder.Pulse();
        }

        public bool IsTagged => TagOfLatestCommit != null;

        /// <summary>
        /// Throws if LatestCommit has not been loaded yet.
        /// </summary>
        public override string ToString() => $"{ID} {Name} @{LatestCommit.ShortId} {TagInfo}";

        /// <summary>
        /// Shows the commit tag, else the latest tag in brackets, else an empty string.
        /// </summary>
        public string TagInfo => TagOfLatestCommit ?? (LatestTag == null ? "" : "[" + LatestTag + "]");

        /// <summary>
        /// Values a repository filter or lookup may match against.
        /// </summary>
        public string[] GetMatchableProperties() => new[] { ID, Name, Path, FullPath };
    }
}
