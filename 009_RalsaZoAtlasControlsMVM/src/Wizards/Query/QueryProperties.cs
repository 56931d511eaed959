/*
 * Moves wizard query options between this view model and a saved ClientQuery. Build writes the row
 * limit, the refresh flags and the metadata into the query, and Load reads them back. Both do
 * nothing when the query has no UnionQuery. The queries store the limit as a nullable value, while
 * this view model shows it as a flag plus a number, so RecordLimit keeps its last value when the
 * flag is off.
 */
using System.Linq;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
  public class QueryProperties : ViewModelBase, IQueryProperties
  {
    private bool _isLimitRecord;
    /// <summary>
    /// Shown when limiting is first switched on; Load replaces it only when a saved limit exists.
    /// </summary>
    private uint _recordLimit = 10;
    private bool _isManualRefresh;
    private bool _isRefreshOnDocumentOpen;

    public QueryProperties()
    {
      MetaData = new MetaDataViewModel();
    }

    public bool IsLimitRecord
    {
      get { return _isLimitRecord; }
      set { Set(() => IsLimitRecord, ref _isLimitRecord, value); }
    }

    public uint RecordLimit
    {
      get { return _recordLimit; }
      set { Set(() => RecordLimit, ref _recordLimit, value); }
    }

    public static QueryProperties Sample { get { return new QueryProperties(); } }

    public bool IsManualRefresh
    {
      get { return _isManualRefresh; }
      set { Set(() => IsManualRefresh, ref _isManualRefresh, value); }
    }

    public bool IsRefreshOnDocumentOpen
    {
      get { return _isRefreshOnDocumentOpen; }
      set { Set(() => IsRefreshOnDocumentOpen, ref _isRefreshOnDocumentOpen, value); }
    }

    public MetaDataViewModel MetaData { get; set; }

    public void Build(ClientQuery clientQuery)
    {
      var unionQuery = clientQuery.UnionQuery;

      if (unionQuery == null) return;

      // Only the first server query across all master queries gets the limit, but every master
      // query does. When there is no server query at all, no limit is written on either level.
      var serverQuery = unionQuery.MasterQueries.SelectMany(master => master.ServerQueries).FirstOrDefault();

      if (serverQuery != null)
      {
        if (IsLimitRecord)
        {
          serverQuery.RecordLimit = RecordLimit;

          foreach (var masterQuery in unionQuery.MasterQueries)
            masterQuery.RecordLimit = RecordLimit;
        }
        else
        {
          serverQuery.RecordLimit = null;

          foreach (var masterQuery in unionQuery.MasterQueries)
            masterQuery.RecordLimit = null;
        }
      }

      clientQuery.IsManualRefresh = IsManualRefresh;
      clientQuery.IsRefreshOnOpen = IsRefreshOnDocumentOpen;

      // Creates the query's metadata when it is missing, so UpdateModel always has a target.
      var metaData = clientQuery.MetaData ?? (clientQuery.MetaData = new MetaData());
      MetaData.UpdateModel(metaData);
    }

    public void Load(ClientQuery clientQuery)
    {
      var unionQuery = clientQuery.UnionQuery;

      if (unionQuery == null) return;

      // The master query's own limit wins over its first server query's limit, and the flag is
      // cleared when both are null. When the master has no server query, the limit settings keep
      // their current values.
      var masterQuery = unionQuery.PrimaryMasterQuery;
      var serverQuery = masterQuery.ServerQueries.FirstOrDefault();
      if (serverQuery != null)
      {
        if (masterQuery.RecordLimit != null)
        {
          IsLimitRecord = true;
          RecordLimit = masterQuery.RecordLimit.Value;
        }
        else if (serverQuery.RecordLimit != null)
        {
          IsLimitRecord = true;
          RecordLimit = serverQuery.RecordLimit.Value;
        }
        else
        {
          IsLimitRecord = false;
        }
      }

      IsManualRefresh = clientQuery.IsManualRefresh;
      IsRefreshOnDocumentOpen = clientQuery.IsRefreshOnOpen;

      if (clientQuery.MetaData != null)
        MetaData.Load(clientQuery.MetaData);
    }
  }
}
