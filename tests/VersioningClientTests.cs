/*
 * Runs the versioning client against a local service, one model per test. ServiceFixture starts
 * that service on the loopback address with one project holding three models, configures the
 * static VersioningClientFactory once and creates one client, which every test shares through the
 * "service" collection. xUnit runs the tests of one collection one at a time. That matters because
 * some tests change the factory's static BeforeSendRequest and ApiVersion, and each of them resets
 * both in a finally block. Tests that change data (restore, publish) use their own model, so the
 * expected history of the others stays fixed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Bcg.Http;
using Autodesk.RevitServer.Versioning.Client;
using Autodesk.RevitServer.Versioning.Client.ObjectModel;
using Autodesk.RevitServer.Versioning.Service;
using Newtonsoft.Json;
using Xunit;

namespace Autodesk.RevitServer.Versioning.Client.Tests
{
    /// <summary>
    /// Configures the factory once from the tests' config file and serves data made here on 127.0.0.1 (App.config's port).
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        /// <summary>
        /// New ids on each run; they key both the data file and every call the tests make.
        /// </summary>
        public static readonly Guid Project = Guid.NewGuid();
        public static readonly Guid HistoryModel = Guid.NewGuid();
        public static readonly Guid RestoreModel = Guid.NewGuid();
        public static readonly Guid PublishModel = Guid.NewGuid();

        private readonly VersioningService service;

        public ServiceFixture()
        {
            var users = new[] { "dan", "anna", "carla", "anna" };
            // Each model gets its own list of versions 1 to 4, by dan, anna, carla and anna in
            // that order. So model 2, for example, is anna's version 2.
            var models = new[] { HistoryModel, RestoreModel, PublishModel }.ToDictionary(m => m, m => users.Select((user, i) =>
                new ModelHistoryItem { Version = i + 1, User = user, Time = new DateTime(2026, 11, i + 1, 0, 0, 0, DateTimeKind.Utc) }).ToList());
            var dataFile = Path.GetTempFileName();
            File.WriteAllText(dataFile, JsonConvert.SerializeObject(new Dictionary<Guid, object> { [Project] = models }));
            // The port has to be the one the client reads from the tests' config file, or every
            // call misses the service.
            this.service = new VersioningService("http://127.0.0.1:5090/versioningApi/", dataFile);

            // This is the first configuration in the process. The second call right after it is
            // the one expected to fail, and its exception is kept for
            // Configure_FromFileMapsTheClientAndRefusesASecondConfiguration to check.
            VersioningClientFactory.Configure(Path.Combine(AppContext.BaseDirectory, "testhost.dll.config"));
            this.SecondConfiguration = Record.Exception(() => VersioningClientFactory.Configure());
            this.Client = new VersioningClientFactory().CreateVersioningClient();
        }

        public IVersioningClient Client { get; }

        public Exception SecondConfiguration { get; }

        public void Dispose()
        {
            this.service.Dispose();
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    [Collection("service")]
    public class VersioningClientTests
    {
        /// <summary>
        /// Ignores the URI and action it is given. The service takes the header's parameter,
        /// "anna", as the user.
        /// </summary>
        private static readonly Func<string, int, string> SignAsAnna = (uri, action) => "Bearer anna";
        private readonly ServiceFixture fixture;
        private readonly IVersioningClient client;

        public VersioningClientTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
            this.client = fixture.Client;
        }

        [Fact]
        public void Configure_FromFileMapsTheClientAndRefusesASecondConfiguration()
        {
            // The concrete type comes from the mapping in the config file, not from code.
            Assert.Equal("VersioningServiceClient", this.client.GetType().Name);
            var error = Assert.IsType<InvalidOperationException>(this.fixture.SecondConfiguration);
            Assert.Equal("Already configured.", error.Message);
        }

        [Fact]
        public void AddProductInformation_TakesSpacesAndRefusesBlankOrIllegalNames()
        {
            // Spaces in the product name are allowed, while "/" is an HTTP separator and so not
            // legal in a token.
            VersioningClientFactory.AddProductInformation("Revit Server Tests", "1.0");
            Assert.Throws<ArgumentException>(() => VersioningClientFactory.AddProductInformation(" ", "1.0"));
            Assert.Throws<ArgumentException>(() => VersioningClientFactory.AddProductInformation("Tests/1.0", "1.0"));
        }

        [Fact]
        public async Task GetModelVersions_SendsOrderOffsetAndLimit()
        {
            // Arguments are order, offset, limit. Ascending from version 2 gives 2, 3, 4, and the
            // limit of 2 keeps 2 and 3, by anna and carla.
            var criteria = new ModelHistoryQueryCriteria(ModelHistoryOrder.VersionAscending, 2, 2);
            var history = await this.client.GetModelVersionsAsync(ServiceFixture.Project, ServiceFixture.HistoryModel, criteria, SignAsAnna);

            Assert.Equal(new[] { 2, 3 }, history.Result.Select(v => v.Version));
            Assert.Equal(new[] { "anna", "carla" }, history.Result.Select(v => v.User));
            // The first and latest versions describe the whole history, not the page that came
            // back.
            Assert.Equal((1, 4), (history.FirstModelVersion, history.LatestModelVersion));
        }

        [Fact]
        public async Task RestoreModelVersion_MakesThatVersionTheLatest()
        {
            // Restoring version 2 drops versions 3 and 4. The default criteria then list what is
            // left newest first, as 2, 1.
            var response = await this.client.RestoreModelVerion(ServiceFixture.Project, ServiceFixture.RestoreModel, 2, SignAsAnna);
            var history = await this.client.GetModelVersionsAsync(ServiceFixture.Project, ServiceFixture.RestoreModel, new ModelHistoryQueryCriteria(), SignAsAnna);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(new[] { 2, 1 }, history.Result.Select(v => v.Version));
        }

        [Fact]
        public async Task PublishModelLatestVersion_IsReadBackAsPublishedBySigner()
        {
            Func<string, int, string> signAsBen = (uri, action) => "Bearer ben";
            // PublishModel is untouched by the other tests, so its latest version is still 4. The
            // publisher is whoever signed the publish ("ben"), not who reads it back.
            var published = await this.client.PublishModelLatestVersionAsync(ServiceFixture.Project, ServiceFixture.PublishModel, signAsBen);
            var specific = await this.client.GetSpecificPublishedModelVersionInfo(ServiceFixture.Project, ServiceFixture.PublishModel, 4, SignAsAnna);
            var all = await this.client.GetAllPublicModelStatusAsync(ServiceFixture.Project, SignAsAnna);

            Assert.Equal((ServiceFixture.PublishModel, 4, "ben"), (published.ModelGuid, published.Version, published.Publisher));
            // The time must match what the publish returned, so it has to survive the round trip
            // through JSON.
            Assert.Equal((4, "ben", published.Time), (specific.Version, specific.Publisher, specific.Time));
            Assert.Equal((4, "ben"), (all[ServiceFixture.PublishModel].Version, all[ServiceFixture.PublishModel].Publisher));
        }

        [Fact]
        public async Task UnknownModel_ThrowsWithTheStatusCode()
        {
            // A random model is not in the project, so the service answers 404. 404 is not
            // retried, and the client throws with that code.
            var error = await Assert.ThrowsAsync<HttpRequestStatusException>(() =>
                this.client.GetModelVersionsAsync(ServiceFixture.Project, Guid.NewGuid(), new ModelHistoryQueryCriteria(), SignAsAnna));

            Assert.Equal(HttpStatusCode.NotFound, error.StatusCode);
        }

        [Fact]
        public async Task Requests_AreSignedAndCarryTheApiVersionOnlyWhenSet()
        {
            var signed = new List<(string Uri, int Action)>();
            var sent = new List<HttpRequestMessage>();
            Func<string, int, string> sign = (uri, action) =>
            {
                signed.Add((uri, action));
                return "Bearer anna";
            };
            // The hook sees each request just before it is sent, so it can check headers the
            // signer and the factory added.
            VersioningClientFactory.BeforeSendRequest = sent.Add;
            try
            {
                VersioningClientFactory.ApiVersion = "2.0.3";
                await this.client.GetAllPublicModelStatusAsync(ServiceFixture.Project, sign);
                VersioningClientFactory.ApiVersion = null;
                await this.client.GetAllPublicModelStatusAsync(ServiceFixture.Project, sign);
            }
            finally
            {
                VersioningClientFactory.ApiVersion = null;
                VersioningClientFactory.BeforeSendRequest = null;
            }

            // Each request is signed once, with action 0 for this call. It is signed for exactly
            // the URI it is sent to.
            Assert.Equal(new[] { 0, 0 }, signed.Select(s => s.Action));
            Assert.Equal(sent.Select(r => r.RequestUri.ToString()), signed.Select(s => s.Uri));
            Assert.All(sent, r => Assert.Equal("Bearer anna", r.Headers.Authorization.ToString()));
            Assert.Equal(new[] { "2.0.3" }, sent[0].Headers.GetValues("x-ads-version"));
            // Setting ApiVersion back to null must drop the header from later requests.
            Assert.False(sent[1].Headers.Contains("x-ads-version"));
        }

        [Fact]
        public async Task ConnectionFailure_IsRetriedWithAFreshRequest()
        {
            var sent = new List<HttpRequestMessage>();
            VersioningClientFactory.BeforeSendRequest = request =>
            {
                // The first try goes to a closed port on this machine; the retry to the service.
                if (sent.Count == 0)
                {
                    // Port 1 on the loopback address is expected to refuse the connection. That
                    // gives an HttpRequestException, which the retry logic catches.
                    request.RequestUri = new Uri("http://127.0.0.1:1/");
                }

                // Counting requests here relies on the hook running once per try. That is why the
                // first call alone is redirected.
                sent.Add(request);
            };
            try
            {
                var all = await this.client.GetAllPublicModelStatusAsync(ServiceFixture.Project, SignAsAnna);
                Assert.NotNull(all);
            }
            finally
            {
                VersioningClientFactory.BeforeSendRequest = null;
            }

            Assert.Equal(2, sent.Count);
            // Each try builds a new request message rather than sending the same one again.
            Assert.NotSame(sent[0], sent[1]);
        }
    }
}
