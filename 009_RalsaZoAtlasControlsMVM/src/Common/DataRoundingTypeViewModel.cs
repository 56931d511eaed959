/*
 * Pairs each DataRoundingType value with a display label read from AtlasLabel.Instance, and keeps
 * one shared static instance per value for binding as a choice. Two lists of these instances are
 * built anew on every read: Values holds all seven, and DateRoundingValues holds a narrower set.
 * Equality and hashing depend only on the wrapped value, so two instances built for the same value
 * compare equal. GetValue maps a raw value back to its shared instance by scanning Values.
 */
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public class DataRoundingTypeViewModel
    {
        /// <summary>
        /// The shared instances are created once, when the class is first used, and each label
        /// string is read from AtlasLabel.Instance at that moment.
        /// </summary>
        public static DataRoundingTypeViewModel Day = new DataRoundingTypeViewModel(  DataRoundingType.Day, AtlasLabel.Instance.Day);
        public static DataRoundingTypeViewModel LedgerPeriod = new DataRoundingTypeViewModel(  DataRoundingType.LedgerPeriod, AtlasLabel.Instance.LedgerPeriod);
        public static DataRoundingTypeViewModel Month = new DataRoundingTypeViewModel(  DataRoundingType.Month, AtlasLabel.Instance.Month);
        public static DataRoundingTypeViewModel None = new DataRoundingTypeViewModel(  DataRoundingType.None, AtlasLabel.Instance.None);
        public static DataRoundingTypeViewModel Quarter = new DataRoundingTypeViewModel(  DataRoundingType.Quarter, AtlasLabel.Instance.Quarter);
        public static DataRoundingTypeViewModel Week = new DataRoundingTypeViewModel(  DataRoundingType.Week, AtlasLabel.Instance.Week);
        public static DataRoundingTypeViewModel Year = new DataRoundingTypeViewModel(  DataRoundingType.Year, AtlasLabel.Instance.Year);

        public DataRoundingTypeViewModel(RalsaZo.Atlas.Common.PCL.Query.DataRoundingType vlaue ,string label)
        {
            this.Value = vlaue;
            this.Label = label;
        }

        public DataRoundingType Value { get; set; }

        public string Label { get; set; }

        public static List<DataRoundingTypeViewModel> Values
        {
            get
            {
                // A new list is built on every read, so a caller can change the list it receives
                // without affecting other callers.
                return new List<DataRoundingTypeViewModel>(new DataRoundingTypeViewModel[]
                {
                    None, 
                    Day, 
                    LedgerPeriod, 
                    Month, 
                    Quarter, 
                    Week, 
                    Year
                });
            }
        }

        public static List<DataRoundingTypeViewModel> DateRoundingValues
        {
            get
            {
                // The date rounding set leaves out Day and LedgerPeriod, and puts Week before
                // Month.
                return new List<DataRoundingTypeViewModel>(new DataRoundingTypeViewModel[]
                {
                    None, 
                    Week, 
                    Month, 
                    Quarter, 
                    Year
                });
            }
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Equality rests on the hash code alone, which is the hash of Value, so two instances
            // that hold the same value are equal even if their labels differ.
            return obj != null && obj.GetHashCode().Equals(this.GetHashCode());
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static DataRoundingTypeViewModel GetValue(DataRoundingType dataRounding)
        {
            // Searches Values, which holds all seven shared instances. First throws
            // InvalidOperationException for a value that is not in that list.
            return Values.First(val => val.Value.Equals(dataRounding));
        }
    }
}
