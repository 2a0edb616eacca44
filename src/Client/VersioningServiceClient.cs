/*
 * Implements each versioning operation in two steps. A UriStringBuilderHelper method builds the
 * endpoint address from the ids and options, and an inherited ServiceClientBase helper sends the
 * signed request with retries and reads the reply. History and publish-status queries use GET,
 * publishing the latest version uses PUT, and restoring uses DELETE. For DELETE the checked
 * response itself is returned rather than a deserialized object. The caller's signFunc is passed
 * through unchanged and produces the Authorization value for every attempt.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.RevitServer.Versioning.Client.ObjectModel;
using Autodesk.Bcg.Http;
using System.Net.Http;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Versioning.Client
{
    /// <summary>
    /// Versioning client that implements the <see cref="IVersioningClient"/> interface.
    /// </summary>
    internal class VersioningServiceClient : ServiceClientBase, IVersioningClient
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VersioningServiceClient"/> class.
        /// </summary>
        public VersioningServiceClient()
        {
        }

        #region async methods
        public async Task<ModelHistoryQueryResult> GetModelVersionsAsync(Guid projectId, Guid modelId, ModelHistoryQueryCriteria criteria, Func<string, int, string> signFunc, 
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var uri = UriStringBuilderHelper.GetUriForModelVersions(projectId, modelId, criteria);
            // criteria must not be null, because its Order is read unconditionally when the query
            // is built; the default criteria ask for descending version order with no offset or
            // limit.
            return await this.CreateHttpGetTask<ModelHistoryQueryResult>(uri, signFunc, cancellationToken).ConfigureAwait(false);
        }

        public async Task<HttpResponseMessage> RestoreModelVerion(Guid projectId, Guid modelId, int restoreToVer, Func<string, int, string> signFunc,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Version and suffix form one path segment, so restoreToVer 5 addresses
            // versions/5-latest; the response is returned only after its status passes the success
            // check.
            var uri = UriStringBuilderHelper.GetUriForRestoreModelVersion(projectId, modelId, restoreToVer);
            return await CreateHttpDeleteTask(uri, signFunc, cancellationToken).ConfigureAwait(false);
        }

        public async Task<ModelVersionPublishResult> PublishModelLatestVersionAsync(Guid projectId, Guid modelId, Func<string, int, string> signFunc,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var uri = UriStringBuilderHelper.GetUriForPublishModelLatestVersion(projectId, modelId);
            // The PUT body is string.Empty serialized by JsonMediaTypeFormatter, which is a quoted
            // empty JSON string; the reply is parsed as ModelVersionPublishResult.
            return await this.CreateHttpPutTask<string, ModelVersionPublishResult>(uri, signFunc, string.Empty, cancellationToken).ConfigureAwait(false);
        }

        public async Task<IDictionary<Guid, ModelVersionPublishResult>> GetAllPublicModelStatusAsync(Guid projectId, Func<string, int, string> signFunc,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var uri = UriStringBuilderHelper.GetUriForGetAllModelPublishStatus(projectId);
            // The reply is read as a dictionary keyed by model Guid, with one publish result per
            // model.
            return await this.CreateHttpGetTask<IDictionary<Guid, ModelVersionPublishResult>>(uri, signFunc, cancellationToken).ConfigureAwait(false);
        }

        public async Task<ModelVersionPublishResult> GetSpecificPublishedModelVersionInfo(Guid projectId, Guid modelId, int version, Func<string, int, string> signFunc,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var uri = UriStringBuilderHelper.GetUriForSpecificPublishedModelVersion(projectId, modelId, version);
            return await this.CreateHttpGetTask<ModelVersionPublishResult>(uri, signFunc, cancellationToken).ConfigureAwait(false);
        }

        #endregion async methods
    }
}
