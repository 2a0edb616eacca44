/*
 * Fixed path segments and query parameter names from which service addresses are assembled.
 */
namespace Autodesk.RevitServer.Versioning.Client
{
    internal static class UriNames
    {
        public const string ProjectsPath = "projects";
        public const string ModelsPath = "models";
        public const string History = "history";
        public const string Submitters = "submitters";
        public const string StartTime = "startTime";
        public const string EndTime = "endTime";
        public const string OrderBy = "orderBy";
        public const string Offset = "offset";
        public const string Limit = "limit";
        public const string Versions = "versions";
        /// <summary>
        /// ToLatest starts with a hyphen because it is appended to a version number to form one
        /// segment, so 7 gives "7-latest"; Latest is a segment on its own.
        /// </summary>
        public const string ToLatest = "-latest";
        public const string Latest = "latest";
        public const string Public = "public";
        public const string All = "all";
    }
}
