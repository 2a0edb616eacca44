using System;
using System.Net.Http;
using Unity;
using Microsoft.Practices.Unity.Configuration;
using System.Configuration;
using Autodesk.Bcg.Http;

namespace Autodesk.RevitServer.Versioning.Client
{
    /// <summary>
    /// The versioning client factory call can be used to instantiate a version client for use.
    /// </summary>
    public class VersioningClientFactory
    {
        /// <summary>
        ///  callback to modify the http request before sending it.
        /// </summary>
        /// <param name="httpRequest"></param>
        public delegate void BeforeSendRequestMethod(HttpRequestMessage httpRequest);

        /// <summary>
        /// Method to be called before sending http request.
        /// </summary>
        public static BeforeSendRequestMethod BeforeSendRequest;

        private static readonly string UnityConfigSection = "unity-vers-client";

        // Unity container
        private static readonly UnityContainer _container = new UnityContainer();
        /// <summary>
        /// Set by either Configure overload or by the first CreateVersioningClient call; once set,
        /// Configure can no longer run.
        /// </summary>
        private static bool _isConfigured = false;

        /// <summary>
        ///   Gets or sets default retry options for recoverable errors
        /// </summary>
        public static RetryOptions DefaultRetryOptions { get; set; } = RetryOptions.DefaultFixed;

        /// <summary>
        /// Gets or sets the string representation of the API version as a five character string.
        ///
        /// A typical format for this string would be "2.0." followed by the release number, e.g. "2.0.3".
        /// </summary>
        public static string ApiVersion { get; set; } = null;

        /// <summary>
        /// Adds additional product information to versioning client user agent.
        /// </summary>
        /// <param name="name">
        /// Name of the product being added.
        /// </param>
        /// <param name="version">
        /// Version number of the product being added.
        /// </param>
        /// <remarks>
        /// Each of <paramref name="name"/> and <paramref name="version"/> can only contain legal HTTP tokens
        /// (per RFC2616, e.g. "ProductName/1.2.3.4"). In practice, this means that any spaces in the names will
        /// be replaced with '.'. If either <paramref name="name"/> or <paramref name="version"/> contains any
        /// other invalid characters, an <see cref="ArgumentException"/> will be thrown.
        /// </remarks>
        public static void AddProductInformation(string name, string version)
        {
            // Validation runs before token replacement, so null gives ArgumentNullException and
            // empty or whitespace-only input gives ArgumentException.
            Guard.IsNullOrWhiteSpace(name, nameof(name));
            Guard.IsNullOrWhiteSpace(version, nameof(version));

            name = HttpCharacters.ReplaceInvalidTokens(name, '.');
            version = HttpCharacters.ReplaceInvalidTokens(version, '.');

            // The header goes on the single shared HttpClient, so it applies to every versioning
            // client in the process, including ones already created.
            HttpClientHelper.AddProductInformation(name, version);
        }

        /// <summary>
        /// Initializes a new instance of the client using the default config
        /// file.
        /// </summary>
        public static void Configure()
        {
            // Guard.IsTrue throws when the flag is already set: Configure runs at most once per
            // process, and not after a client was created with the default registration.
            Guard.IsTrue(_isConfigured, "Already configured.");

            var unityConfig = (UnityConfigurationSection)ConfigurationManager.GetSection(UnityConfigSection);
            if (unityConfig != null)
            {
                // loading the unity container configuration
                _container.LoadConfiguration(unityConfig);
                _isConfigured = true;
            }
            else
            {
                // Only this overload fails on a missing section.
                throw new InvalidOperationException(string.Concat("Unable to load '", UnityConfigSection, "' section."));
            }
        }

        /// <summary>
        /// Initializes a new instance of the client using the specified config
        /// file.
        /// </summary>
        /// <param name="configFileName">
        /// The name of the config file.
        /// </param>
        public static void Configure(string configFileName)
        {
            Guard.IsTrue(_isConfigured, "Already configured.");

            var execMap = new ExeConfigurationFileMap { ExeConfigFilename = configFileName };
            // ConfigurationUserLevel.None reads only the mapped file, with no per-user settings
            // merged in.
            var config = ConfigurationManager.OpenMappedExeConfiguration(execMap, ConfigurationUserLevel.None);
            var unityConfig  = (UnityConfigurationSection)config.GetSection(UnityConfigSection);
            // When the file lacks the section, nothing is loaded and the flag stays false, so the
            // first CreateVersioningClient registers the default implementation instead.
            if (unityConfig != null)
            {
                // loading the unity container configuration
                _container.LoadConfiguration(unityConfig);
                _isConfigured = true;
            }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="IVersioningClient"/> using the default or specified config file.
        /// </summary>
        /// <returns>
        /// Returns an <see cref="IVersioningClient"/> instance.
        /// </returns>
        public IVersioningClient CreateVersioningClient()
        {
            // Must come before Resolve, because resolving an interface with no mapping in the
            // container fails.
            CheckConfiguration();
            return _container.Resolve<IVersioningClient>();
        }

        private static void CheckConfiguration()
        {
            if (!_isConfigured)
            {
                // Registered with no lifetime manager, so each CreateVersioningClient call returns
                // a new VersioningServiceClient.
                _container.RegisterType<IVersioningClient, VersioningServiceClient>();
                _isConfigured = true;
            }
        }
    }
}
