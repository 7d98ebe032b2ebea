// Stand-in for the GitLabApiClient package (not served here): only the models, options and ids
// Bob uses, mapped to GitLab's snake_case JSON with Newtonsoft.Json.
using System.Collections.Generic;
using GitLabApiClient.Models.Commits.Responses;
using Newtonsoft.Json;

namespace GitLabApiClient.Internal.Paths
{
    /// <summary>
    /// Numeric project id as used in projects/:id/... paths.
    /// </summary>
    public class ProjectId
    {
        private readonly int id;
        private ProjectId(int id) => this.id = id;

        public static implicit operator ProjectId(int id) => new ProjectId(id);

        public override string ToString() => id.ToString();
    }
}

namespace GitLabApiClient.Models.Projects.Requests
{
    /// <summary>
    /// No options are supported; GET projects is sent without filters.
    /// </summary>
    public class ProjectQueryOptions
    {
    }
}

namespace GitLabApiClient.Models.Projects.Responses
{
    public class Project
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("name_with_namespace")]
        public string NameWithNamespace { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("path_with_namespace")]
        public string PathWithNamespace { get; set; }

        [JsonProperty("default_branch")]
        public string DefaultBranch { get; set; }

        [JsonProperty("http_url_to_repo")]
        public string HttpUrlToRepo { get; set; }

        [JsonProperty("archived")]
        public bool Archived { get; set; }

        public override string ToString() => $"{Id} {PathWithNamespace}";
    }
}

namespace GitLabApiClient.Models.Commits.Requests
{
    public class CommitQueryOptions
    {
        /// <summary>
        /// Branch or tag to list commits of; null means the default branch.
        /// </summary>
        public string RefName { get; set; }
    }
}

namespace GitLabApiClient.Models.Commits.Responses
{
    public class Commit
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("short_id")]
        public string ShortId { get; set; }

        [JsonProperty("author_name")]
        public string AuthorName { get; set; }

        [JsonProperty("parent_ids")]
        public List<string> ParentIds { get; set; }
    }
}

namespace GitLabApiClient.Models.Tags.Requests
{
    /// <summary>
    /// Only the value Bob uses; sent as order_by=updated.
    /// </summary>
    public enum TagOrder
    {
        UPDATED
    }

    /// <summary>
    /// Only the value Bob uses; sent as sort=desc.
    /// </summary>
    public enum TagSort
    {
        DESCENDING
    }

    public class TagQueryOptions
    {
        public TagOrder OrderBy { get; set; }
        public TagSort Sort { get; set; }
    }
}

namespace GitLabApiClient.Models.Tags.Responses
{
    public class Tag
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("commit")]
        public Commit Commit { get; set; }
    }
}

namespace GitLabApiClient.Models.Webhooks.Requests
{
    /// <summary>
    /// Body of POST projects/:id/hooks.
    /// </summary>
    public class CreateWebhookRequest
    {
        public CreateWebhookRequest(string url) => Url = url;

        [JsonProperty("url")]
        public string Url { get; }

        [JsonProperty("push_events")]
        public bool PushEvents { get; set; }

        [JsonProperty("tag_push_events")]
        public bool TagPushEvents { get; set; }
    }
}

namespace GitLabApiClient.Models.Webhooks.Responses
{
    public class Webhook
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
