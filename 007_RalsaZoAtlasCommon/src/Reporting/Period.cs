using System;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.Reporting
{
    /// <summary>
    /// Represents a period of item
    /// </summary>
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class Period
    {
        /// <summary>
        /// The fields are serialized directly, so the readonly values are restored without going
        /// through the constructor.
        /// </summary>
        [DataMember] private readonly DateTime _startDate;
        [DataMember] private readonly DateTime _endDate;
        [DataMember] private readonly String _periodLabel;

        /// <summary>
        /// Default constructor used for serialization.
        /// </summary>
        public Period() { }

        /// <summary>
        /// Creates a new <c>Period</c>.
        /// </summary>
        public Period(DateTime startDate, DateTime endDate, string periodLabel)
        {
            //Periods are always defined in UTC and do not allow the conversion to local time
            _startDate = DateTime.SpecifyKind(startDate, DateTimeKind.Utc);
            _endDate = DateTime.SpecifyKind(endDate, DateTimeKind.Utc);
            _periodLabel = periodLabel;
        }

        public String PeriodLabel
        {
            get { return _periodLabel; }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
        }

        /// <summary>
        /// Gets the startdate..enddate or the period label
        /// </summary>
        public override string ToString()
        {
            string output;

            // Without a label, the period prints as "start..end" using short dates in the current
            // culture.
            if (_periodLabel == null || _periodLabel.Equals(String.Empty))
            {
                output = String.Format("{0}..{1}", StartDate.ToShortDateString(), EndDate.ToShortDateString());
            }
            else
            {
                output = _periodLabel;
            }

            return output;

        }
    }
}
