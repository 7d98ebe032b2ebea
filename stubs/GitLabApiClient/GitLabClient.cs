// Stand-in for the GitLabApiClient package (not served here): only the members Bob calls,
// talking to the GitLab REST API v4 with HttpClient and Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GitLabApiClient.Internal.Paths;
using GitLabApiClient.Models.Commits.Requests;
using GitLabApiClient.Models.Commits.Responses;
using GitLabApiClient.Models.Projects.Requests;
using GitLabApiClient.Models.Projects.Responses;
using GitLabApiClient.Models.Tags.Requests;
using GitLabApiClient.Models.Tags.Responses;
using GitLabApiClient.Models.Webhooks.Requests;
using GitLabApiClient.Models.Webhooks.Responses;
using Newtonsoft.Json;

namespace GitLabApiClient
{
    /// <summary>
    /// Entry point: all requests go to hostUrl/api/v4/ with the PRIVATE-TOKEN header.
    /// </summary>
    public class GitLabClient
    {
        public GitLabClient(string hostUrl, string authenticationToken)
        {
            var http = new HttpClient { BaseAddress = new Uri(hostUrl.TrimEnd('/') + "/api/v4/") };
            http.DefaultRequestHeaders.Add("PRIVATE-TOKEN", authenticationToken);
            var api = new GitLabHttp(http);
            Projects = new ProjectsClient(api);
            Commits = new CommitsClient(api);
            Tags = new TagsClient(api);
            Webhooks = new WebhooksClient(api);
        }

        public ProjectsClient Projects { get; }
        public CommitsClient Commits { get; }
        public TagsClient Tags { get; }
        public WebhooksClient Webhooks { get; }
    }

    public class ProjectsClient
    {
        private readonly GitLabHttp api;
        internal ProjectsClient(GitLabHttp api) => this.api = api;

        /// <summary>
        /// GET projects, all pages. No query options are supported; the callback is only invoked.
        /// </summary>
        public Task<IList<Project>> GetAsync(Action<ProjectQueryOptions> options = null)
        {
            options?.Invoke(new ProjectQueryOptions());
            return api.GetAllPagesAsync<Project>("projects");
        }
    }

    public class CommitsClient
    {
        private readonly GitLabHttp api;
        internal CommitsClient(GitLabHttp api) => this.api = api;

        /// <summary>
        /// GET projects/:id/repository/commits, all pages, newest first.
        /// </summary>
        public Task<IList<Commit>> GetAsync(ProjectId projectId, Action<CommitQueryOptions> options = null)
        {
            var query = new CommitQueryOptions();
            options?.Invoke(query);
            string path = $"projects/{projectId}/repository/commits";
            if (query.RefName != null)
                path += "?ref_name=" + Uri.EscapeDataString(query.RefName);
            return api.GetAllPagesAsync<Commit>(path);
        }
    }

    public class TagsClient
    {
        private readonly GitLabHttp api;
        internal TagsClient(GitLabHttp api) => this.api = api;

        /// <summary>
        /// GET projects/:id/repository/tags with order_by and sort, all pages.
        /// </summary>
        public Task<IList<Tag>> GetAsync(ProjectId projectId, Action<TagQueryOptions> options = null)
        {
            // Only TagOrder.UPDATED and TagSort.DESCENDING are accepted; other values throw here,
            // while the library sends them as query parameters.
            var query = new TagQueryOptions();
            options?.Invoke(query);
            string orderBy = query.OrderBy switch
            {
                TagOrder.UPDATED => "updated",
                _ => throw new ArgumentOutOfRangeException(nameof(options), query.OrderBy, null)
            };
            string sort = query.Sort switch
            {
                TagSort.DESCENDING => "desc",
                _ => throw new ArgumentOutOfRangeException(nameof(options), query.Sort, null)
            };
            return api.GetAllPagesAsync<Tag>($"projects/{projectId}/repository/tags?order_by={orderBy}&sort={sort}");
        }
    }

    public class WebhooksClient
    {
        private readonly GitLabHttp api;
        internal WebhooksClient(GitLabHttp api) => this.api = api;

        /// <summary>
        /// GET projects/:id/hooks, all pages.
        /// </summary>
        public Task<IList<Webhook>> GetAsync(ProjectId projectId)
            => api.GetAllPagesAsync<Webhook>($"projects/{projectId}/hooks");

        /// <summary>
        /// POST projects/:id/hooks; returns the created hook.
        /// </summary>
        public Task<Webhook> CreateAsync(ProjectId projectId, CreateWebhookRequest request)
            => api.PostAsync<Webhook>($"projects/{projectId}/hooks", request);

        /// <summary>
        /// DELETE projects/:id/hooks/:hook_id.
        /// </summary>
        public Task DeleteAsync(ProjectId projectId, int hookId)
            => api.DeleteAsync($"projects/{projectId}/hooks/{hookId}");
    }

    /// <summary>
    /// JSON over HttpClient; non-success status codes throw HttpRequestException.
    /// </summary>
    internal class GitLabHttp
    {
        private readonly HttpClient http;
        internal GitLabHttp(HttpClient http) => this.http = http;

        /// <summary>
        /// Reads pages of 100 until a page is empty or the X-Next-Page header is present but blank.
        /// </summary>
        internal async Task<IList<T>> GetAllPagesAsync<T>(string path)
        {
            var all = new List<T>();
            string separator = path.Contains('?') ? "&" : "?";
            int page = 1;
            while (true)
            {
                using HttpResponseMessage response = await http.GetAsync($"{path}{separator}per_page=100&page={page}");
                response.EnsureSuccessStatusCode();
                var items = JsonConvert.DeserializeObject<List<T>>(await response.Content.ReadAsStringAsync());
                if (items == null || items.Count == 0)
                    break;
                all.AddRange(items);

                if (response.Headers.TryGetValues("X-Next-Page", out var next))
                {
                    if (!int.TryParse(string.Join("", next), out page))
                        break;
                }
                else
                    page++;
            }
            return all;
        }

        internal async Task<T> PostAsync<T>(string path, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            using HttpResponseMessage response = await http.PostAsync(path, content);
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }

        internal async Task DeleteAsync(string path)
        {
            using HttpResponseMessage response = await http.DeleteAsync(path);
            response.EnsureSuccessStatusCode();
        }
    }
}
