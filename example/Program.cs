/*
 * Exercises the versioning client against one project and model given on the command line. It
 * lists the model's version history, restores one version, publishes the latest version and reads
 * it back, then lists every published model in the project. Each call is awaited in turn, and all
 * of them share one client and one signing function.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.RevitServer.Versioning.Client;
using Autodesk.RevitServer.Versioning.Client.ObjectModel;

namespace Autodesk.RevitServer.Versioning.Example
{
    /// <summary>
    /// Runs each call of the versioning client for one model. Usage: VersioningClientExample &lt;project id&gt; &lt;model id&gt; [user]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Entry point.
        /// </summary>
        public static async Task Main(string[] args)
        {
            // A missing argument throws IndexOutOfRangeException, and a malformed id makes
            // Guid.Parse throw, before any request is made.
            var projectId = Guid.Parse(args[0]);
            var modelId = Guid.Parse(args[1]);
            var user = args.Length > 2 ? args[2] : "example-user";
            // The uri and action are ignored, so every call gets the same header built only from
            // the user name.
            Func<string, int, string> signFunc = (uri, action) => "Bearer " + user;

            VersioningClientFactory.ApiVersion = "2.0.3";
            VersioningClientFactory.Configure();
            VersioningClientFactory.AddProductInformation("Versioning Client Example", "1.0");
            var client = new VersioningClientFactory().CreateVersioningClient();

            var history = await client.GetModelVersionsAsync(projectId, modelId, new ModelHistoryQueryCriteria(), signFunc);
            Console.WriteLine("History: versions {0} to {1}", history.FirstModelVersion, history.LatestModelVersion);
            foreach (var item in history.Result)
            {
                Console.WriteLine("  {0} {1:u} {2}: {3}", item.Version, item.Time, item.User, item.Comment);
            }

            // This picks the second history entry. With fewer than two entries it falls back to
            // LatestModelVersion.
            var restoreTo = history.Result.Skip(1).FirstOrDefault()?.Version ?? history.LatestModelVersion;
            var restore = await client.RestoreModelVerion(projectId, modelId, restoreTo, signFunc);
            // The cast prints the numeric status code rather than its name.
            Console.WriteLine("Restore to version {0}: {1}", restoreTo, (int)restore.StatusCode);

            var published = await client.PublishModelLatestVersionAsync(projectId, modelId, signFunc);
            Print("Published", published);
            // This reads back the version number the publish call just returned.
            Print("Published version", await client.GetSpecificPublishedModelVersionInfo(projectId, modelId, published.Version, signFunc));

            foreach (var status in await client.GetAllPublicModelStatusAsync(projectId, signFunc))
            {
                Print("Project's published model " + status.Key, status.Value);
            }
        }

        private static void Print(string title, ModelVersionPublishResult result)
        {
            Console.WriteLine("{0}: model {1} version {2} by {3} at {4:u}", title, result.ModelGuid, result.Version, result.Publisher, result.Time);
        }
    }
}
