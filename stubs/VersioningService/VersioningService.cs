// Stand-in for the Revit Server versioning service, which can't be had here: an HttpListener server on the
// routes that the client builds, over projects, models and version histories loaded from a JSON file and kept
// in memory while it runs. Usage: VersioningService <prefix, e.g. http://127.0.0.1:5080/versioningApi/> <data.json>
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.RevitServer.Versioning.Client.ObjectModel;
using Newtonsoft.Json;

namespace Autodesk.RevitServer.Versioning.Service
{
    /// <summary>
    /// In-memory versioning service: the histories of each project's models, and what was published of them.
    /// </summary>
    public class VersioningService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly int rootSegments;
        private readonly Dictionary<Guid, Dictionary<Guid, List<ModelHistoryItem>>> projects;
        private readonly List<(Guid Project, ModelVersionPublishResult Result)> publishes = new List<(Guid, ModelVersionPublishResult)>();

        /// <summary>
        /// Loads the projects from <paramref name="dataFile"/> (project guid to model guid to history) and serves <paramref name="prefix"/>.
        /// </summary>
        public VersioningService(string prefix, string dataFile)
        {
            this.projects = JsonConvert.DeserializeObject<Dictionary<Guid, Dictionary<Guid, List<ModelHistoryItem>>>>(File.ReadAllText(dataFile));
            this.rootSegments = new Uri(prefix).Segments.Length;
            this.listener.Prefixes.Add(prefix);
            this.listener.Start();
            Task.Run(this.ServeAsync);
        }

        /// <summary>
        /// Serves the prefix and data file named on the command line until the process is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            using (new VersioningService(args[0], args[1]))
            {
                Console.WriteLine("Serving {0} from {1}; Ctrl+C stops.", args[0], args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.listener.Close();
        }

        private async Task ServeAsync()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await this.listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!this.listener.IsListening)
                {
                    return;
                }

                this.Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            object body = null;
            int status;
            try
            {
                var authorization = request.Headers["Authorization"];
                var segments = request.Url.Segments.Skip(this.rootSegments).Select(s => Uri.UnescapeDataString(s.TrimEnd('/'))).ToArray();
                status = authorization == null ? 401
                    : this.Route(request.HttpMethod, segments, request.QueryString, AuthenticationHeaderValue.Parse(authorization).Parameter, out body);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                status = 400;
            }

            Console.WriteLine("{0} {1} {2} {3}", request.HttpMethod, request.Url.PathAndQuery, status, request.UserAgent);
            context.Response.StatusCode = status;
            if (body != null)
            {
                var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(json, 0, json.Length);
            }

            context.Response.Close();
        }

        private int Route(string method, string[] s, NameValueCollection query, string user, out object body)
        {
            body = null;
            if (s.Length < 5 || s[0] != "projects" || s[2] != "models" || !Guid.TryParse(s[1], out var project)
                || !this.projects.TryGetValue(project, out var models))
            {
                return 404;
            }

            var route = method + " " + string.Join("/", s.Skip(4));
            if (s[3] == "all" && route == "GET public")
            {
                body = this.publishes.Where(p => p.Project == project).GroupBy(p => p.Result.ModelGuid).ToDictionary(g => g.Key, g => g.Last().Result);
                return 200;
            }

            if (!Guid.TryParse(s[3], out var model) || !models.TryGetValue(model, out var history))
            {
                return 404;
            }

            var latest = history.Max(v => v.Version);
            if (route == "GET history")
            {
                var criteria = new ModelHistoryQueryCriteria(
                    (ModelHistoryOrder)Enum.Parse(typeof(ModelHistoryOrder), query["orderBy"] ?? nameof(ModelHistoryOrder.VersionDescending)),
                    int.Parse(query["offset"] ?? "-1"),
                    int.Parse(query["limit"] ?? "-1"));
                var descending = criteria.Order == ModelHistoryOrder.VersionDescending || criteria.Order == ModelHistoryOrder.UserDescending;
                var byUser = criteria.Order == ModelHistoryOrder.UserDescending || criteria.Order == ModelHistoryOrder.UserAscending;
                var items = history.Where(v => criteria.Offset == -1 || (descending ? v.Version <= criteria.Offset : v.Version >= criteria.Offset));
                items = descending
                    ? items.OrderByDescending(v => byUser ? v.User : string.Empty).ThenByDescending(v => v.Version)
                    : items.OrderBy(v => byUser ? v.User : string.Empty).ThenBy(v => v.Version);
                body = new ModelHistoryQueryResult
                {
                    FirstModelVersion = history.Min(v => v.Version),
                    LatestModelVersion = latest,
                    Criteria = criteria,
                    Result = (criteria.Limit == -1 ? items : items.Take(criteria.Limit)).ToList(),
                };
                return 200;
            }

            if (method == "DELETE" && s.Length == 6 && s[4] == "versions" && s[5].EndsWith("-latest"))
            {
                var version = int.Parse(s[5].Substring(0, s[5].Length - "-latest".Length));
                if (!history.Any(v => v.Version == version))
                {
                    return 404;
                }

                history.RemoveAll(v => v.Version > version);
                return 200;
            }

            if (route == "PUT versions/latest/public")
            {
                var result = new ModelVersionPublishResult { ModelGuid = model, Version = latest, Publisher = user, Time = DateTime.UtcNow };
                this.publishes.Add((project, result));
                body = result;
                return 200;
            }

            if (method == "GET" && s.Length == 7 && s[4] == "versions" && s[6] == "public")
            {
                var version = int.Parse(s[5]);
                body = this.publishes.LastOrDefault(p => p.Project == project && p.Result.ModelGuid == model && p.Result.Version == version).Result;
                return body == null ? 404 : 200;
            }

            return 404;
        }
    }
}
