// Stand-in for Autodesk.Bcg.Http (Autodesk's HTTP library, not served here): only the members this client calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Bcg.Http
{
    /// <summary>
    /// Builds a URI from its scheme, host, port, path segments and query parameters, escaping each.
    /// </summary>
    public class UriStringBuilder
    {
        /// <summary>
        /// Gets or sets the scheme, such as "https".
        /// </summary>
        public string Scheme { get; set; }

        /// <summary>
        /// Gets or sets the host.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Gets or sets the port; -1 is the scheme's default.
        /// </summary>
        public int Port { get; set; } = -1;

        /// <summary>
        /// Gets the path segments, each escaped as one segment.
        /// </summary>
        public IList<string> PathComponents { get; } = new List<string>();

        /// <summary>
        /// Gets the query parameters by name, each name and value escaped.
        /// </summary>
        public IDictionary<string, string> QueryComponents { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Returns the URI that the parts make.
        /// </summary>
        public Uri ToUri()
        {
            var uri = string.Concat(this.Scheme, "://", this.Host, this.Port == -1 ? string.Empty : ":" + this.Port, "/",
                string.Join("/", this.PathComponents.Select(Uri.EscapeDataString)));
            if (this.QueryComponents.Count > 0)
            {
                uri += "?" + string.Join("&", this.QueryComponents.Select(q => Uri.EscapeDataString(q.Key) + "=" + Uri.EscapeDataString(q.Value)));
            }

            return new Uri(uri);
        }
    }
}
