using System;
using System.Threading;

namespace RalsaZo.Atlas.CommonClient.AddIn.Common
{
    /// <summary>
    /// Options for refreshing everything; the cache mode is fixed to Auto.
    /// </summary>
    public class RefreshAllParameter
    {
        public RefreshAllParameter(CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
            CacheRunMode = CacheRunMode.Auto;
        }

        public bool IsForceRefresh { get; set; }

        public CacheRunMode CacheRunMode { get; }

        /// <summary>
        /// Get or set the report callback of the status while refreshing.
        /// </summary>
        public Action<string> ReportStatus { get; set; }
        public CancellationToken CancellationToken { get; }
    }
}
