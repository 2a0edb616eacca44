using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.RevitServer.Versioning.Client.ObjectModel;

#pragma warning disable SA1405

namespace Autodesk.RevitServer.Versioning.Client
{
    /// <summary>
    /// Interface for versioning service operations
    /// </summary>
    public interface IVersioningClient
    {
        /// <summary>
        /// Get the list of changes.
        /// </summary>
        /// <param name="projectId">
        /// Project identity.<seealso cref="System.Guid"/>.
        /// </param>
        /// <param name="modelId">
        /// Model identity.<seealso cref="System.Guid"/>.
        /// </param>
        /// <param name="criteria">Query criteria.</param>
        /// <param name="cancellationToken"><seealso cref="System.Threading.CancellationToken"/>.</param>
        /// <returns>Model history items.<seealso cref="System.Threading.Tasks.Task{ModelHistoryQueryResult}"/></returns>
        Task<ModelHistoryQueryResult> GetModelVersionsAsync(Guid projectId, Guid modelId, ModelHistoryQueryCriteria criteria, Func<string, int, string> signFunc, 
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Restore the model to the given version.
        /// </summary>
        /// <param name="projectId">
        /// Project identity.<seealso cref="System.Guid"/>.
        /// </param>
        /// <param name="modelId">
        /// Model identity.<seealso cref="System.Guid"/>.
        /// </param>
        /// <param name="restoreToVer">Restore to version.</param>
        /// <param name="cancellationToken"><seealso cref="System.Threading.CancellationToken"/>.</param>
        /// <returns></returns>
        Task<HttpResponseMessage> RestoreModelVerion(Guid projectId, Guid modelId, int restoreToVer, Func<string, int, string> signFunc, 
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Publish the model's latest version.
        /// </summary>
        /// <param name="projectId">
        /// Project identity.<seealso cref="System.Guid"/>.
        /// </param>
        /// <param name="modelId">
        /// Model identity.<seealso cref="System.Guid"/>.
        /// </param>
        /// <param name="cancellationToken"><seealso cref="System.Threading.CancellationToken"/>.</param>
        /// <returns>
        /// RevitModel version instance.<seealso cref="System.Threading.Tasks.Task{ModelVersionPublishResult}"/>
        /// </returns>
        Task<ModelVersionPublishResult> PublishModelLatestVersionAsync(Guid projectId, Guid modelId, Func<string, int, string> signFunc, 
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Get the publish status of all models in the project.
        /// </summary>
        /// <param name="projectId">
        /// Project identity.<seealso cref="System.Guid"/>.
        /// </param>
        /// <param name="cancellationToken"><seealso cref="System.Threading.CancellationToken"/>.</param>
        /// <returns>
        /// RevitModel. <seealso cref="System.Threading.Tasks.Task{ModelVersionPublishResult}"/>.
        /// </returns>
        Task<IDictionary<Guid, ModelVersionPublishResult>> GetAllPublicModelStatusAsync(Guid projectId, Func<string, int, string> signFunc, 
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Get specific published model.
        /// </summary>
        /// <param name="projectId">
        /// Project identity.<seealso cref="System.Guid"/>.
        /// </param>
        /// <param name="modelId">
        /// Model identity.<seealso cref="System.Guid"/>.
        /// </param>
        /// <param name="version">Version number to find</param>
        /// <param name="cancellationToken"><seealso cref="System.Threading.CancellationToken"/>.</param>
        /// <returns>
        /// RevitModel. <seealso cref="System.Threading.Tasks.Task{ModelVersionPublishResult}"/>.
        /// </returns>
        Task<ModelVersionPublishResult> GetSpecificPublishedModelVersionInfo(Guid projectId, Guid modelId, int version, Func<string, int, string> signFunc, 
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
