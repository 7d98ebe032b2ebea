/*
 * Builds RepositoryInfo records for GitLab projects, using the server URL and token from
 * Credentials.Instance. GetRepositories is a lazy iterator, so projects are fetched and filtered
 * only as the caller enumerates, and every API call blocks on its task. A cached entry that is not
 * dirty is returned with no further requests. Any other project has its default-branch commits and
 * tags read, its webhook brought in line with configuration, and its commits walked back to the
 * latest tag before its record is updated or created.
 */
using GitLabApiClient;
using GitLabApiClient.Internal.Paths;
using GitLabApiClient.Models.Commits.Requests;
using GitLabApiClient.Models.Commits.Responses;
using GitLabApiClient.Models.Projects.Requests;
using GitLabApiClient.Models.Projects.Responses;
using GitLabApiClient.Models.Tags.Requests;
using GitLabApiClient.Models.Tags.Responses;
using GitLabApiClient.Models.Webhooks.Requests;
using GitLabApiClient.Models.Webhooks.Responses;
using System.Diagnostics;

namespace Bob {
	class RepositoryServer {
		/// <summary>
		/// condition receives the project ID as a string. Cached entries matched by that ID are
		/// changed in place and yielded.
		/// </summary>
		public static IEnumerable<RepositoryInfo> GetRepositories(RepositoryInfo[]? cachedRepositories = null, Func<string, bool>? condition = null) {
			condition ??= _ => true;

			GitLabClient client = GetClient();

			DateTime start = DateTime.UtcNow;
			IList<Project> repositories = client.Projects.GetAsync(options => { }).Result;
			Debug.WriteLine($"found repos [{repositories.Count}] in {DateTime.UtcNow - start}s");

			foreach (Project repository in repositories) {
				// A project is skipped when any group or the project name starts with '_', so both
				// "_old / tools" and "team / _draft" are left out.
				var parts = repository.NameWithNamespace.Split(" / ");
				if (parts.Any(p => p.StartsWith('_')))
					// ignore repositories starting with '_'
					continue;


				if (repository.Archived)
					continue;

				string id = repository.Id.ToString();
				if (!condition(id))
					continue;

				// no further actions wihout any change on GitLab

				var repoInfo = cachedRepositories?.FirstOrDefault(r => r.ID == id);
				if (repoInfo is not null && !repoInfo.Dirty) { 
					yield return repoInfo; 
					continue; 
				}

				// The first commit returned is taken as the head of the default branch.
				IList<Commit> commits = client.Commits.GetAsync(repository.Id, options => { options.RefName = repository.DefaultBranch; }).Result;
				Commit latestCommit = commits.FirstOrDefault();
				if (latestCommit == null) {
					Debug.WriteLine($"no commits on {repository.Id}");
					if (repoInfo is not null) yield return repoInfo;
					continue;
				}

				// Ordered by update time, so latestTag is the most recently updated tag.
				IList<Tag> tags = client.Tags.GetAsync(repository.Id, options => { options.OrderBy = TagOrder.UPDATED; options.Sort = TagSort.DESCENDING; }).Result;
				Tag latestTag = tags.FirstOrDefault();
				// Non-null only when that tag points at the branch head itself.
				Tag? tagOfLatestCommit = latestTag?.Commit?.Id == latestCommit.Id ? latestTag : null;

				if (repoInfo is not null) {
					if (!repoInfo.Dirty && repoInfo.LatestCommit.Id == latestCommit.Id && repoInfo.TagOfLatestCommit == tagOfLatestCommit?.Name) { 
						yield return repoInfo; 
						continue; 
					}
					// Cleared so the next call with this cache returns the entry from the earlier
					// dirty check.
					repoInfo.Dirty = false;
				}

				EnsureHookOnGitLabRepository(client, repository);

				// These defaults hold when there is no tag or the head is already tagged: only the
				// head is relevant and there is no version bump.
				var relevantCommits = new[] { latestCommit };
				bool canBumpVersion = false;
				Commit? taggedCommit = tagOfLatestCommit != null ? latestCommit : null;

				if (latestTag != null && latestTag != tagOfLatestCommit) {
					// get all commits until tagged commit
					Commit[] allCommitsTilTag = WalkCommitsUntil(commits, latestCommit, latestTag.Commit.Id).ToArray();
					// True only when every commit from the head back to the tag (the tag excluded)
					// has the configured author name. The list always holds at least the head,
					// because the head is not the tagged commit here.
					canBumpVersion = allCommitsTilTag.All(c => c.AuthorName == Credentials.Instance.AuthorName);
					// When the tagged commit is not in the fetched list, relevantCommits keeps
					// only the head.
					taggedCommit = commits.FirstOrDefault(c => c.Id == latestTag.Commit.Id);

					if (taggedCommit == null)
						Debug.WriteLine($"cannot find {latestTag.Commit.Id} in {repository}");
					else
						// add only if taggedCommit exits
						relevantCommits = allCommitsTilTag.Append(taggedCommit).ToArray();
				}

				if (repoInfo is null) // wasn't in cache
					repoInfo = new RepositoryInfo {
						ID = id,
						Url = repository.HttpUrlToRepo,
						Branch = repository.DefaultBranch,

						Name = repository.Name,
						FullName = repository.NameWithNamespace,
						Path = repository.Path,
						FullPath = repository.PathWithNamespace
					};

				repoInfo.Commits = relevantCommits;
				repoInfo.LatestCommit = latestCommit;
				repoInfo.TaggedCommit = taggedCommit;
				repoInfo.LatestTag = latestTag?.Name;
				repoInfo.TagOfLatestCommit = tagOfLatestCommit?.Name;
				repoInfo.CanBumpVersion = canBumpVersion;
				repoInfo.Checked = false;
				Debug.WriteLine($"changed repository {repoInfo}");
				yield return repoInfo;
			}

			TimeSpan elapsed = DateTime.UtcNow - start;
			Debug.WriteLine($"repository info loaded in {elapsed.TotalSeconds}s");
		}

		static GitLabClient GetClient() {
			Credentials creds = Credentials.Instance;
			return new GitLabClient(creds.GitLabUrl, creds.GitLabToken);
		}

		/// <summary>
		/// Creates a hook for push and tag-push events when active and none has the configured URL.
		/// Deletes the matching hook when inactive.
		/// </summary>
		static void EnsureHookOnGitLabRepository(GitLabClient client, Project repository) {
			int repositoryID = repository.Id;
			string repoInfo = $"{repositoryID} {repository.PathWithNamespace} {repository.NameWithNamespace}";

			// configure webhook if not exists
			string? uri = Credentials.Instance.WebHookURL;
			bool active = Credentials.Instance.WebHookActive;

			// don't create webhooks if url is unset
			if (uri is null)
				return;

			IList<Webhook> hooks = client.Webhooks.GetAsync(repositoryID).Result;

			Webhook? hook = hooks.FirstOrDefault(h => h.Url == uri);
			// This reads as (hook is not null) == active. For example, active with a matching hook
			// returns, so the delete branch is reached only with a non-null hook.
			if (hook is not null == active)
				// is or is not configured, no action necessary
				return;

			if (hooks.Count > 0) {
				Debug.WriteLine($"current hooks for {repoInfo} [{hooks.Count}]");
				foreach (var h in hooks)
					Debug.WriteLine(h.Url);
			}

			if (active) {
				Debug.WriteLine("create webhook for " + repoInfo);
				client.Webhooks.CreateAsync(repositoryID, new CreateWebhookRequest(uri) { PushEvents = true, TagPushEvents = true }).GetAwaiter().GetResult();
			}
			else {
				Debug.WriteLine($"delete webhook {hook.Id} for {repoInfo}");
				client.Webhooks.DeleteAsync(repositoryID, hook.Id).GetAwaiter().GetResult();
			}
		}

		/// <summary>
		/// Depth-first walk from commit through its parents, yielding commits up to but not
		/// including the one with the given id. Every parent reached must be present in commits,
		/// because First throws otherwise.
		/// </summary>
		static IEnumerable<Commit> WalkCommitsUntil(IList<Commit> commits, Commit commit, string id) {
			if (commit.Id == id)
				yield break;

			yield return commit;

			var parents = commit.ParentIds.Select(pid => commits.First(c => c.Id == pid));
			foreach (Commit parent in parents) {
				// recurse in parent
				foreach (Commit depthCommit in WalkCommitsUntil(commits, parent, id))
					yield return depthCommit;
			}
		}
	}
}
