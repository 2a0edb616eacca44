/*
 * Builds the absolute address for each versioning operation. CreateStringBuilder reads scheme,
 * host, root path and port from appSettings on each call and uses built-in defaults for missing
 * entries. Each Get method then appends projects/{projectId}/models/... segments, plus query
 * parameters for history, and turns the builder into a Uri with ToUri. Every address therefore
 * starts with the configured root segment.
 */
using System;
using System.Configuration;
using Autodesk.RevitServer.Versioning.Client.ObjectModel;
using Autodesk.Bcg.Http;

namespace Autodesk.RevitServer.Versioning.Client
{
    internal class UriStringBuilderHelper
    {
        private static readonly string VersioningServiceScheme = "VersioningServiceScheme";
        private static readonly string VersioningServiceHost = "VersioningServiceHost";
        private static readonly string VersioningServiceRoot = "VersioningServiceRoot";
        private static readonly string VersioningServicePort = "VersioningServicePort";

        private static readonly string DefaultScheme = "https";
        private static readonly string DefaultHost = "versioning-service.example";
        private static readonly string DefaultRoot = "versioningApi";
        private static readonly int DefaultPort = -1;

        public static UriStringBuilder CreateStringBuilder()
        {
            var builder = new UriStringBuilder();
            // Each setting is read again whenever a builder is created; a null, empty or
            // whitespace-only entry falls back to its default.
            var entry = ConfigurationManager.AppSettings[VersioningServiceScheme];
            builder.Scheme = !string.IsNullOrWhiteSpace(entry) ? entry : DefaultScheme;

            entry = ConfigurationManager.AppSettings[VersioningServiceHost];
            builder.Host = !string.IsNullOrWhiteSpace(entry) ? entry : DefaultHost;

            entry = ConfigurationManager.AppSettings[VersioningServiceRoot];
            var path = !string.IsNullOrWhiteSpace(entry) ? entry : DefaultRoot;
            // The root becomes the first path segment, ahead of every segment the Get methods add.
            builder.PathComponents.Add(path);

            entry = ConfigurationManager.AppSettings[VersioningServicePort];
            // A port entry that is not blank but is not a number makes Convert.ToInt32 throw
            // FormatException; a missing or blank entry gives -1.
            builder.Port = !string.IsNullOrWhiteSpace(entry) ? Convert.ToInt32(entry) : DefaultPort;

            return builder;
        }

        public static Uri GetUriForModelVersions(Guid projectId, Guid modelId, ModelHistoryQueryCriteria criteria)
        {
            var builder = CreateStringBuilder();
            builder.PathComponents.Add(UriNames.ProjectsPath);
            builder.PathComponents.Add(projectId.ToString());
            builder.PathComponents.Add(UriNames.ModelsPath);
            builder.PathComponents.Add(modelId.ToString());
            builder.PathComponents.Add(UriNames.History);
            // The order is always sent, by its enum member name, for example
            // orderBy=VersionDescending.
            builder.QueryComponents.Add(UriNames.OrderBy, criteria.Order.ToString());

            // -1, the parameterless constructor's value, means unset and leaves the parameter out.
            // Any other number, 0 and negatives included, is sent, so offset 20 with limit 10 adds
            // offset=20 and limit=10.
            if (criteria.Offset != -1)
            {
                builder.QueryComponents.Add(UriNames.Offset, criteria.Offset.ToString());
            }

            if (criteria.Limit != -1)
            {
                builder.QueryComponents.Add(UriNames.Limit, criteria.Limit.ToString());
            }

            return builder.ToUri();
        }

        public static Uri GetUriForRestoreModelVersion(Guid projectId, Guid modelId, int restoreToVersion)
        {
            var builder = CreateStringBuilder();
            builder.PathComponents.Add(UriNames.ProjectsPath);
            builder.PathComponents.Add(projectId.ToString());
            builder.PathComponents.Add(UriNames.ModelsPath);
            builder.PathComponents.Add(modelId.ToString());
            builder.PathComponents.Add(UriNames.Versions);
            // Version and suffix form one segment: restoreToVersion 12 gives versions/12-latest.
            builder.PathComponents.Add(restoreToVersion + UriNames.ToLatest);

            return builder.ToUri();
        }

        public static Uri GetUriForPublishModelLatestVersion(Guid projectId, Guid modelId)
        {
            var builder = CreateStringBuilder();
            builder.PathComponents.Add(UriNames.ProjectsPath);
            builder.PathComponents.Add(projectId.ToString());
            builder.PathComponents.Add(UriNames.ModelsPath);
            builder.PathComponents.Add(modelId.ToString());
            builder.PathComponents.Add(UriNames.Versions);
            // The path ends models/{modelId}/versions/latest/public.
            builder.PathComponents.Add(UriNames.Latest);
            builder.PathComponents.Add(UriNames.Public);

            return builder.ToUri();
        }

        public static Uri GetUriForGetAllModelPublishStatus(Guid projectId)
        {
            var builder = CreateStringBuilder();
            builder.PathComponents.Add(UriNames.ProjectsPath);
            builder.PathComponents.Add(projectId.ToString());
            builder.PathComponents.Add(UriNames.ModelsPath);
            // "all" takes the place of a model id, giving projects/{projectId}/models/all/public.
            builder.PathComponents.Add(UriNames.All);
            builder.PathComponents.Add(UriNames.Public);

            return builder.ToUri();
        }

        public static Uri GetUriForSpecificPublishedModelVersion(Guid projectId, Guid modelId, int version)
        {
            var builder = CreateStringBuilder();
            builder.PathComponents.Add(UriNames.ProjectsPath);
            builder.PathComponents.Add(projectId.ToString());
            builder.PathComponents.Add(UriNames.ModelsPath);
            builder.PathComponents.Add(modelId.ToString());
            builder.PathComponents.Add(UriNames.Versions);
            // The path ends models/{modelId}/versions/{version}/public, so version 3 gives
            // versions/3/public.
            builder.PathComponents.Add(version.ToString());
            builder.PathComponents.Add(UriNames.Public);

            return builder.ToUri();
        }
    }
}
