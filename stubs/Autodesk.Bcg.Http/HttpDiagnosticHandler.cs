// Stand-in for Autodesk.Bcg.Http (Autodesk's HTTP library, not served here): only the members this client calls.
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Bcg.Net.Http
{
    /// <summary>
    /// Traces each request and its response (method, URI, status, elapsed time) and passes them on.
    /// </summary>
    public class HttpDiagnosticHandler : DelegatingHandler
    {
        private readonly string name;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpDiagnosticHandler"/> class.
        /// </summary>
        /// <param name="name">The name the traces are written under.</param>
        public HttpDiagnosticHandler(string name)
        {
            this.name = name;
        }

        /// <inheritdoc/>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var watch = Stopwatch.StartNew();
            try
            {
                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                Trace.TraceInformation("{0}: {1} {2} -> {3} in {4} ms", this.name, request.Method, request.RequestUri, (int)response.StatusCode, watch.ElapsedMilliseconds);
                return response;
            }
            catch (Exception e)
            {
                Trace.TraceWarning("{0}: {1} {2} failed in {3} ms: {4}", this.name, request.Method, request.RequestUri, watch.ElapsedMilliseconds, e.Message);
                throw;
            }
        }
    }
}
