using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;

using RalsaZo.Atlas.Common.PCL;
using static RalsaZo.Atlas.Common.PCL.AxConstants;
using RalsaZo.Atlas.Common.Reporting;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Common.Query
{
	/// <summary>
	/// Represents a collection of Periods defined in AX and provides functions to identify the period that a datetime orginates from
	/// </summary>
	[DataContract(Namespace = "http://www.selviza.com/JetUploader10")]
	public class PeriodResult
	{
		private const int NOT_FOUND = -1;

		[DataMember]
		private readonly List<Period> _periodList;

		[DataMember]
		private List<long> _startDateList;
		[DataMember]
		private List<long> _endDateList;

		[DataMember]
		private long _minDate;
		[DataMember]
		private long _maxDate;

		/// <summary>
		/// Creates a query that list the periods defined in AX
		/// </summary>
		/// <returns>
		/// final master query
		/// </returns>
		public static IMasterQuery CreateLedgerQuery(string connectionName, DataPlatform version)
		{
			var serverQuery = LedgerQuery(connectionName, version);

			var masterQuery = new MasterQuery(false);

			masterQuery.AddServerQuery(serverQuery);

			foreach (var query in masterQuery.ServerQueries)
			{
				foreach (var field in query.Fields)
				{
					// Each field in every server query gets its own column, and the column is
					// pointed back at the query that owns it.
					var column = FieldColumn.Create(query, field, 0);
					column.ServerQuery = query;

					masterQuery.Columns.Add(column);
				}
			}

			return masterQuery;
		}

		public static IServerQuery LedgerQuery(string connectionName, DataPlatform version)
		{
			var serverQuery = new ServerQuery();
			((IServerQuery)serverQuery).QueryType = QueryType.Report;
			((IServerQuery)serverQuery).DataConnection = new DataConnection { Name = connectionName };

			DataSource ds = DataSource.Create(DataSourceType.Table, AxLedgerPeriod.LedgerPeriod(version), "", -1);
			((IServerQuery)serverQuery).AddDataSource(ds);

			// field => LedgerPeriod::Periodstart
			var fieldOutputField = FieldOutputField.Create(AxLedgerPeriod.Periodstart(version), Aggregation.None, false, "Date", ds);
			ds.OutputFields.Add(fieldOutputField.Key, fieldOutputField);

			// field => LedgerPeriod::PeriodEnd
			fieldOutputField = FieldOutputField.Create(AxLedgerPeriod.PeriodEnd(version), Aggregation.None, false, "Date", ds);
			ds.OutputFields.Add(fieldOutputField.Key, fieldOutputField);

			// field => LedgerPeriod::Commentaries
			fieldOutputField = FieldOutputField.Create(AxLedgerPeriod.Commentaries(version), Aggregation.None, false, "String", ds);
			ds.OutputFields.Add(fieldOutputField.Key, fieldOutputField);

			// criteria for field => LedgerPeriod::PeriodCode
			Field where = new FieldString(AxLedgerPeriod.PeriodCodeNormal(version), ds, AxLedgerPeriod.PeriodCode(version));
			ds.RangeFields.Add(where.Key, where);

			return serverQuery;
		}

		public PeriodResult()
		{
			_periodList = new List<Period>();
		}

		/// <summary>
		/// Creates a PeriodResult from a list of periods
		/// </summary>
		public PeriodResult(List<Period> periodList)
		{
			_periodList = periodList;
			GenerateLongRepresentaionList(PeriodList);

		}

		/// <summary>
		/// Creates a PeriodResult for a queryResult object
		/// </summary>
		public PeriodResult(IQueryResult queryResult, DataPlatform version)
		{
			_periodList = new List<Period>();

			queryResult.InitReader();
			while (queryResult.Read())
			{
				// Period start and end are cast directly to DateTime, so a null or non-date value
				// in either column throws here.
				_periodList.Add(new Period(
					(DateTime)queryResult.GetValue(AxLedgerPeriod.PeriodStartKey(version)),
					(DateTime)queryResult.GetValue(AxLedgerPeriod.PeriodEndKey(version)),
					queryResult.GetStringValue(AxLedgerPeriod.CommentariesKey(version), Thread.CurrentThread.CurrentCulture, "")));
			}

			GenerateLongRepresentaionList(PeriodList);
		}

		/// <summary>
		/// A list of periods that has been transformed into Periods.
		/// </summary>
		public List<Period> PeriodList
		{
			get { return _periodList; }
		}

		/// <summary>
		/// Creates a light representation - longs - of a the mappings. 
		/// This enables performant mapping of dates
		/// </summary>
		/// <param name="periodList">List of mappings</param>
		private void GenerateLongRepresentaionList(List<Period> periodList)
		{
			// On an empty list the long lists stay null and both bounds stay zero, so the range
			// check in GetPeriod turns most dates away before PeriodIndex can touch the null
			// lists.
			if (periodList.Count > 0)
			{
				_startDateList = new List<long>();
				_endDateList = new List<long>();

				foreach (var period in periodList)
				{
					_startDateList.Add(period.StartDate.ToBinary());
					_endDateList.Add(period.EndDate.ToBinary());
				}

				// The bounds are taken from the first and last entries, not a true min and max, so
				// the list must already be in date order for the range check to be correct.
				_minDate = _startDateList[0];
				_maxDate = _endDateList[_endDateList.Count - 1];
			}
		}

		/// <summary>
		/// Returns a period from a datetime
		/// </summary>
		/// <param name="dateTime">DateTime</param>
		/// <returns>period</returns>
		public Period GetPeriod(DateTime dateTime)
		{
			// ensure that we can compare correctly
			var dateTimeLong = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc).ToBinary();

			Period period = null;

			// Dates outside the span from the first period's start to the last period's end return
			// null without a scan. With no periods both bounds stay zero, so only a value whose
			// binary form is zero passes.
			if (dateTimeLong >= _minDate && dateTimeLong <= _maxDate)
			{
				var index = PeriodIndex(dateTimeLong);

				if (!index.Equals(NOT_FOUND))
				{
					period = PeriodList[index];
				}
			}

			return period;
		}

		/// <summary>
		/// Identifies the index from a dateTimeLong value
		/// </summary>
		/// <param name="dateTimeLong">Binary DateTime to identify</param>
		/// <returns>index from datelist that represents the long</returns>
		private int PeriodIndex(long dateTimeLong)
		{
			var index = 0;
			var isFound = false;

			// This is a linear scan and returns the first period whose start and end both include
			// the value, so with overlapping periods the earlier one in the list wins.
			while (!isFound && index < _periodList.Count)
			{
				// The end date is inclusive, so a date equal to one period's end and the next
				// period's start maps to the earlier period.
				if (dateTimeLong >= _startDateList[index] && dateTimeLong <= _endDateList[index])
				{
					isFound = true;
					break;
				}
				index++;
			}

			if (!isFound)
			{
				return NOT_FOUND;
			}

			return index;
		}
	}
}
