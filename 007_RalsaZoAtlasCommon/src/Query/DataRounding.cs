using System;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Common.Query
{
    /// <summary>
    /// Rounds a date column of a query result in place: to the start of its day, week, month,
    /// quarter or year, or of its ledger period.
    /// </summary>
    public class DataRounding
    {
        private readonly PeriodResult _periodResult;

        public DataRounding(PeriodResult periodResult)
        {
            _periodResult = periodResult;
        }

        /// <summary>
        /// A date outside every ledger period is left as it is.
        /// </summary>
        public IQueryResult Round(IQueryResult queryResult, string fieldKey, DataRoundingType dataRoundingType)
        {
            queryResult.InitReader();
            while (queryResult.Read())
            {
                if (queryResult.GetValue(fieldKey) is DateTime date)
                {
                    queryResult.Add(fieldKey, dataRoundingType == DataRoundingType.LedgerPeriod
                        ? _periodResult.GetPeriod(date)?.StartDate ?? date
                        : TypeUtil.RoundDate(dataRoundingType, date));
                }
            }
            queryResult.InitReader();
            return queryResult;
        }
    }
}
