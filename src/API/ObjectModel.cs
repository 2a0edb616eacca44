using System;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Versioning.Client.ObjectModel
{
    #region ModelVersionPublishResult

    /// <summary>
    /// Model publish result.
    /// </summary>
    public class ModelVersionPublishResult
    {
        /// <summary>
        /// Gets or sets the public model guid.
        /// </summary>
        public Guid ModelGuid { get; set; }

        /// <summary>
        /// Gets or sets the public model version.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Publisher
        /// </summary>
        public string Publisher { get; set; }

        /// <summary>
        /// Public time
        /// </summary>
        public DateTime Time { get; set; }
    }
    #endregion ModelVersionPublishResult

    #region ModelHistoryQueryCriteria

    /// <summary>
    /// Model history (version/change) query criteria.
    /// </summary>
    public class ModelHistoryQueryCriteria
    {
        /// <summary>
        /// Defaults to newest version first, with an offset and limit of -1.
        /// </summary>
        public ModelHistoryQueryCriteria()
        {
            // VersionDescending is the first enum member, so default(ModelHistoryOrder) equals
            // this default as well.
            this.Order = ModelHistoryOrder.VersionDescending;
            this.Offset = -1;
            this.Limit = -1;
        }

        /// <summary>
        /// Stores the values as given, with no range check, so callers wanting the defaults must
        /// pass -1 themselves.
        /// </summary>
        public ModelHistoryQueryCriteria(ModelHistoryOrder order, int offset, int limit)
        {
            this.Order = order;
            this.Offset = offset;
            this.Limit = limit;
        }

        /// <summary>
        /// Order of results
        /// </summary>
        public ModelHistoryOrder Order { get; set; }

        /// <summary>
        /// Start version (offset)
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// Limit results
        /// </summary>
        public int Limit { get; set; }
    }
    #endregion ModelHistoryQueryCriteria

    #region ModelHistory

    /// <summary>
    /// Model item.
    /// </summary>
    public class ModelHistoryItem
    {
        /// <summary>
        /// Model version
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Timestamp (UTC)
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// User
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Comment
        /// </summary>
        public string Comment { get; set; }
    }
    #endregion ModelHistory

    #region ModelHistoryQueryResult

    /// <summary>
    /// Model history (version/change) query result.
    /// </summary>
    public class ModelHistoryQueryResult
    {
        /// <summary>
        /// First model version (to be used as an offset in the next query)
        /// </summary>
        public int FirstModelVersion { get; set; }

        /// <summary>
        /// Latest model version
        /// </summary>
        public int LatestModelVersion { get; set; }

        /// <summary>
        /// Query criteria executed on the backend
        /// </summary>
        public ModelHistoryQueryCriteria Criteria { get; set; }

        /// <summary>
        /// History
        /// </summary>
        public IEnumerable<ModelHistoryItem> Result { get; set; }
    }
    #endregion ModelHistoryQueryResult

    /// <summary>
    /// Order of returned model change/version history.
    /// </summary>
    public enum ModelHistoryOrder
    {
        /// <summary>
        /// Version from the high to low
        /// </summary>
        VersionDescending,

        /// <summary>
        /// Version from the low to high
        /// </summary>
        VersionAscending,

        /// <summary>
        /// User from the high to low
        /// </summary>
        UserDescending,

        /// <summary>
        /// User from the low to high
        /// </summary>
        UserAscending,
    }
}
