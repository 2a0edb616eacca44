/*
 * Holds one HttpClient that every request of the client goes through. It is created once in the
 * static constructor and afterwards changed only by AddProductInformation. Its default headers ask
 * for JSON and carry a User-Agent made of this library's assembly name and version, the entry
 * application's name and version when there is one, and any products added at run time.
 */
using Autodesk.Bcg.Http;
using Autodesk.Bcg.Net.Http;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;

namespace Autodesk.RevitServer.Versioning.Client
{
    internal class HttpClientHelper
    {
        private static HttpClient _httpClient = null;

        public static readonly string HeaderXAdsVersion = "x-ads-version";
        public static readonly string HeaderXAdsCorrelationId = "x-ads-correlation-id";

        static HttpClientHelper()
        {
            _httpClient = HttpClientFactory.Create(new HttpDiagnosticHandler("versioning-service"));
            // int.MaxValue milliseconds, about 24.8 days, in effect removes the client-wide
            // timeout, leaving the cancellation tokens passed with each request to end long calls.
            _httpClient.Timeout = TimeSpan.FromMilliseconds(int.MaxValue);
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var versioningLibrary = Assembly.GetExecutingAssembly();
            if (versioningLibrary != null)
            {
                var libraryName = versioningLibrary.GetName();
                _httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(libraryName.Name, libraryName.Version.ToString()));
            }

            // GetEntryAssembly can return null, for example when the process was started from
            // unmanaged code, so the application product is added only when present.
            var entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
                var generalApplicationName = entryAssembly.GetName();
                _httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(generalApplicationName.Name, generalApplicationName.Version.ToString()));
            }
        }

        public static void AddProductInformation(string name, string version)
        {
            Guard.IsNullOrWhiteSpace(name, nameof(name));
            Guard.IsNullOrWhiteSpace(version, nameof(version));

            var product = new ProductInfoHeaderValue(name, version);

            // Skips a product equal to one already in the header, so repeated calls with the same
            // pair leave a single entry; because the headers are shared, every later request
            // carries the change.
            if (!_httpClient.DefaultRequestHeaders.UserAgent.Contains(product))
            {
                _httpClient.DefaultRequestHeaders.UserAgent.Add(product);
            }
        }

        public static HttpClient GetHttpClient()
        {
            return _httpClient;
        }
    }
}
