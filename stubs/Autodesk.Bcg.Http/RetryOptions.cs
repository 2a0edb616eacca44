// Stand-in for Autodesk.Bcg.Http (Autodesk's HTTP library, not served here): only the members this client calls.
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Bcg.Http
{
    /// <summary>
    /// How often, and after what delay, a request that failed in a recoverable way is sent again.
    /// </summary>
    public class RetryOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RetryOptions"/> class.
        /// </summary>
        /// <param name="retries">How many times a request is sent again.</param>
        /// <param name="delay">The delay before each retry.</param>
        public RetryOptions(int retries, TimeSpan delay)
        {
            this.Retries = retries;
            this.Delay = delay;
        }

        /// <summary>
        /// Gets the default fixed-delay policy: three retries, 200 ms apart.
        /// </summary>
        public static RetryOptions DefaultFixed { get; } = new RetryOptions(3, TimeSpan.FromMilliseconds(200));

        /// <summary>
        /// Gets how many times a request is sent again.
        /// </summary>
        public int Retries { get; }

        /// <summary>
        /// Gets the delay before each retry.
        /// </summary>
        public TimeSpan Delay { get; }
    }

    /// <summary>
    /// Sending with retries on recoverable errors.
    /// </summary>
    public static class HttpClientRetryExtensions
    {
        /// <summary>
        /// Sends a fresh request from <paramref name="createRequest"/> on every try, and tries again on
        /// <see cref="HttpRequestException"/> and on 408, 429 and 5xx answers as <paramref name="options"/> say.
        /// </summary>
        /// <returns>The first answer that is not to be retried, or the last one when the tries run out.</returns>
        public static async Task<HttpResponseMessage> SendWithRetryAsync(this HttpClient client, Func<HttpRequestMessage> createRequest,
            RetryOptions options, CancellationToken cancellationToken)
        {
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    var response = await client.SendAsync(createRequest(), cancellationToken).ConfigureAwait(false);
                    if (attempt >= options.Retries || !IsRecoverable(response.StatusCode))
                    {
                        return response;
                    }

                    response.Dispose();
                }
                catch (HttpRequestException) when (attempt < options.Retries)
                {
                }

                await Task.Delay(options.Delay, cancellationToken).ConfigureAwait(false);
            }
        }

        private static bool IsRecoverable(HttpStatusCode statusCode)
        {
            var code = (int)statusCode;
            return code == 408 || code == 429 || code >= 500;
        }
    }
}
