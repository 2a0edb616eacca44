/*
 * Sends signed HTTP requests through the shared HttpClient with retries, checks the reply status
 * and deserializes JSON bodies. Each verb helper gives SendWithRetryAsync a factory lambda. The
 * lambda builds a fresh HttpRequestMessage, calls signFunc with the URI text and the verb's
 * ActionToSign number, adds the id, version and Authorization headers, and lets
 * VersioningClientFactory.BeforeSendRequest adjust the message. HandleHttpResponseMessage then
 * turns a non-success status into HttpRequestStatusException, and ReadAsAsync maps any read
 * failure to InvalidOperationException. Retry settings are read from
 * VersioningClientFactory.DefaultRetryOptions at call time.
 */
using System;
using System.Net.Http;
using System.Net;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading;
using Autodesk.RevitServer.Versioning.Client.ObjectModel;
using Autodesk.Bcg.Http;

namespace Autodesk.RevitServer.Versioning.Client
{
    /// <summary>
    /// Base class for Versioning client operations.
    /// </summary>
    internal class ServiceClientBase
    {
        /// <summary>
        /// The integer value of each member is what signFunc receives as its second argument: Get
        /// 0, Post 1, Head 2, Put 3, Delete 4. Reordering the members changes what the signer sees.
        /// </summary>
        private enum ActionToSign
        {
            Get,
            Post,
            Head,
            Put,
            Delete
        }

        /// <summary>
        /// Create a task to execute HTTP GET operation using HttpMessageInvoker.SendAsync.
        /// </summary>
        /// <param name="uri">Complete URI for the service</param>
        /// <param name="cancellationToken">Cancellation token to cancel task</param>
        /// <returns>Task that represents HTTP GET operation</returns>
        protected virtual async Task<T> CreateHttpGetTask<T>(Uri uri, Func<string, int, string> signFunc, CancellationToken cancellationToken)
        {
            // A factory lambda is passed rather than a built message because an HttpRequestMessage
            // cannot be sent twice; each attempt gets a new message, a new signature and new
            // request ids.
            var response = await HttpClientHelper.GetHttpClient()
                    .SendWithRetryAsync(() =>
                    {
                        var requestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
                        var signedRequest = signFunc(uri.ToString(), (int)ActionToSign.Get);
                        AddHeaders(requestMessage, signedRequest);

                        // The hook runs after signing, and signFunc's input is only the URI text
                        // and verb number, so headers or content the hook changes are not part of
                        // that input.
                        VersioningClientFactory.BeforeSendRequest?.Invoke(requestMessage);
                        return requestMessage;
                    },
                    VersioningClientFactory.DefaultRetryOptions, cancellationToken)
                .ConfigureAwait(false);

           // The status is judged only once the retry helper has returned its final response.
           HandleHttpResponseMessage(response, cancellationToken);

            return await ReadAsAsync<T>(response, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Create a task to execute HTTP PUT operation using HttpMessageInvoker.SendAsync.
        /// </summary>
        /// <param name="uri">Complete URI for the service.</param>
        /// <param name="cancellationToken">Cancellation token to cancel task.</param>
        /// <param name="value">Object to be inserted as content in HTTP body.</param>
        /// <returns>Task that represents HTTP PUT operation.</returns>
        protected virtual async Task<T> CreateHttpPutTask<S,T>(Uri uri, Func<string, int, string> signFunc, S value, CancellationToken cancellationToken)
        {
            var response = await HttpClientHelper.GetHttpClient()
                    .SendWithRetryAsync(() =>
                    {
                        var requestMessage = new HttpRequestMessage(HttpMethod.Put, uri);
                        var signedRequest = signFunc(uri.ToString(), (int)ActionToSign.Put);
                        AddHeaders(requestMessage, signedRequest);

                        // value is serialized with a plain JsonMediaTypeFormatter, not the one
                        // from GetJsonFormatter, so the default serializer settings used for
                        // responses do not apply to the request body.
                        var content = new ObjectContent<S>(value, new JsonMediaTypeFormatter());
                        requestMessage.Content = content;

                        VersioningClientFactory.BeforeSendRequest?.Invoke(requestMessage);
                        return requestMessage;
                    },
                    VersioningClientFactory.DefaultRetryOptions, cancellationToken)
                .ConfigureAwait(false);

           HandleHttpResponseMessage(response, cancellationToken);

            return await ReadAsAsync<T>(response, cancellationToken).ConfigureAwait(false);
        }

        protected virtual async Task<HttpResponseMessage> CreateHttpDeleteTask(Uri uri, Func<string, int, string> signFunc, CancellationToken cancellationToken)
        {
            var response = await HttpClientHelper.GetHttpClient()
                    .SendWithRetryAsync(() =>
                    {
                        var requestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);
                        var signedRequest = signFunc(uri.ToString(), (int)ActionToSign.Delete);
                        AddHeaders(requestMessage, signedRequest);

                        VersioningClientFactory.BeforeSendRequest?.Invoke(requestMessage);
                        return requestMessage;
                    },
                    VersioningClientFactory.DefaultRetryOptions, cancellationToken)
                .ConfigureAwait(false);

            HandleHttpResponseMessage(response, cancellationToken);

            // Returned after the status check without being read or disposed here, so the caller
            // owns the response.
            return response;
        }

        /// <summary>
        /// Cancellation is checked first, so a cancelled call raises OperationCanceledException
        /// even if the reply succeeded. A failure status such as 404 makes EnsureSuccessStatusCode
        /// throw HttpRequestException, and that is replaced by HttpRequestStatusException carrying
        /// NotFound. Any other exception becomes InvalidOperationException.
        /// </summary>
        protected void HandleHttpResponseMessage(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException)
            {
                throw Exceptions.HttpRequestStatus(response.StatusCode);
            }
            catch (OperationCanceledException)
            {
                // This catch sits before the general one, so cancellation reaches callers
                // unchanged instead of being turned into InvalidOperationException.
                throw;
            }
            catch (Exception)
            {
                throw Exceptions.InvalidOperation("Error with ReadAsync");
            }
        }

        protected virtual async Task<T> ReadAsAsync<T>(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            try
            {
                // The body is parsed with the JSON formatter that has the default serializer
                // settings; any read or parse failure is replaced by InvalidOperationException
                // with a fixed message.
                return await response.Content.ReadAsAsync<T>(GetFormatters()).ConfigureAwait(false);
            }
            catch (Exception)
            {
                throw Exceptions.InvalidOperation("Error with ReadAsync");
            }
        }

        /// <summary>
        /// Returns JsonMediaTypeFormatter as default Media Type formatter.
        /// </summary>
        protected IEnumerable<MediaTypeFormatter> GetFormatters()
        {
            // A new list holding a new formatter is built on every call.
            return new List<MediaTypeFormatter>()
            {
                GetJsonFormatter()
            };
        }

        protected MediaTypeFormatter GetJsonFormatter()
        {
            var formatter = new JsonMediaTypeFormatter();
            // Applies the library's default JSON serializer settings to the formatter before it is
            // used for reading.
            Serialization.SetDefaultJsonSerializerSettings(formatter);

            return formatter;
        }

        private void AddHeaders(HttpRequestMessage requestMessage, string signedRequest)
        {
            // One new Guid per attempt serves as both the request id and the correlation id, so
            // each retry carries its own id.
            var requestId = Guid.NewGuid().ToString();

            requestMessage.Headers.Add("x-ads-requestid", requestId);

            requestMessage.Headers.Add(HttpClientHelper.HeaderXAdsCorrelationId, requestId);

            // The version header is sent only after ApiVersion has been set, since it starts as
            // null.
            if (VersioningClientFactory.ApiVersion != null)
            {
                requestMessage.Headers.Add(HttpClientHelper.HeaderXAdsVersion, VersioningClientFactory.ApiVersion);
            }

            // signFunc must return a full Authorization value, a scheme optionally followed by a
            // credential; otherwise Parse throws FormatException inside the request factory.
            requestMessage.Headers.Authorization = AuthenticationHeaderValue.Parse(signedRequest);
        }
    }
}
