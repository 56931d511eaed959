/*
 * Wraps a time of day, held as a serialized TimeSpan. It can be built from seconds, a parsed
 * string or a DateTime, and converts implicitly to and from whole seconds. Any date part of the
 * input is dropped, and sub-second parts are truncated. Formatting projects the TimeSpan onto
 * DateTime ticks, that is, onto the first day of year 1, so only the clock fields carry meaning.
 * Comparisons use the TimeSpan or, against strings, the difference in seconds.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.AtlasType
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class Time : IComparable<string>, IComparable<Time>, IComparable, IFormattable
    {
        /// <summary>
        /// The only serialized state; every conversion, comparison and format reads it.
        /// </summary>
        [DataMember]
        public TimeSpan _time { get; set; }

        public Time()
        {
        }

        public static implicit operator int(Time time)
        {
            // Truncates to whole seconds, e.g. 01:01:40 gives 3700.
            return (int)time._time.TotalSeconds;
        }

        public static implicit operator uint(Time time)
        {
            return (uint)time._time.TotalSeconds;
        }

        /// <summary>
        /// Although it doesn't make a difference internally, this was included for QueryProcessor' sUintField_Type used for AX Legacy.
        /// This conversion between Time ands long is used as this type is a 32-bit signed int in AX
        /// </summary>
        /// <param name="time"><see cref="Time"/></param>
        /// <returns><see cref="Time._time.TotalSeconds"/></returns>
        public static implicit operator long(Time time)
        {
            return (long)time._time.TotalSeconds;
        }

        public Time(int seconds)
        {
            // Seconds above 59 carry into minutes and hours, so 3700 becomes 01:01:40.
            _time = new TimeSpan(0, 0, seconds);
        }

        public Time(string dateTimeString)
        {
            try
            {
                DateTime dt = DateTime.Parse(dateTimeString);
                // Only the clock part of the parsed value is kept, so a date in the string is
                // discarded and a date-only string yields 00:00:00.
                _time = new TimeSpan(dt.Hour, dt.Minute, dt.Second);
            }
            catch (Exception ex)
            {
                // Any parse failure, including a null input, is rethrown with the offending text
                // in the message and the original as the inner exception.
                throw new Exception($"Failed to construct Time from '{dateTimeString}'", ex);
            }
        }

        public Time(DateTime dateTime)
        {
            _time = new TimeSpan(dateTime.Hour, dateTime.Minute, dateTime.Second);
        }

        public string ToString(CultureInfo culture)
        {
            // The DateTime built from the ticks falls on the first day of year 1, so the short
            // time pattern shows only the clock part.
            return new DateTime(_time.Ticks).ToString(culture.DateTimeFormat.ShortTimePattern);
        }

        /// <summary>
        /// Returns this value minus the parsed string, in seconds, so 10:00:30 against "10:00"
        /// gives 30; an unparsable string throws from the Time constructor.
        /// </summary>
        public int CompareTo(string timeString) => (int)this - new Time(timeString);

        #region Extensions

        public override string ToString()
        {
            return new DateTime(_time.Ticks).ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            DateTime dateTime = new DateTime(_time.Ticks);

            // A null or empty format falls back to the current culture's short time pattern and
            // ignores formatProvider.
            if (String.IsNullOrEmpty(format))
                return ToString();

            return dateTime.ToString(format, formatProvider);
        }

        public DateTime ToDateTime()
        {
            return new DateTime(_time.Ticks);
        }

        public override int GetHashCode()
        {
            // Equal TimeSpans have equal TotalSeconds, so the hash stays consistent with Equals.
            return _time.TotalSeconds.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Time))
                return false;

            return ((Time)obj)._time.Equals(_time);
        }

        public static implicit operator Time(int val)
        {
            return new Time(val);
        }

        #endregion

        #region IComparable Members

        public int CompareTo(Time other)
        {
            return _time.CompareTo(other._time);
        }

        public int CompareTo(object obj)
        {
            // Any other type, including null, compares as equal (0) rather than throwing.
            return obj is Time ? CompareTo((Time)obj) : (obj is string ? CompareTo((string)obj) : 0);
        }


        #endregion
    }
}
