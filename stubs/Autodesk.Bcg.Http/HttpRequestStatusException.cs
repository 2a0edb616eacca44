// Stand-in for Autodesk.Bcg.Http (Autodesk's HTTP library, not served here): only the members this client calls.
using System;
using System.Net;

namespace Autodesk.Bcg.Http
{
    /// <summary>
    /// Thrown when a service answers with a status code that is not a success.
    /// </summary>
    public class HttpRequestStatusException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HttpRequestStatusException"/> class.
        /// </summary>
        /// <param name="statusCode">The status code the service answered with.</param>
        public HttpRequestStatusException(HttpStatusCode statusCode)
            : base(string.Format("The request failed with status {0} ({1}).", (int)statusCode, statusCode))
        {
            this.StatusCode = statusCode;
        }

        /// <summary>
        /// Gets the status code the service answered with.
        /// </summary>
        public HttpStatusCode StatusCode { get; }
    }
}
