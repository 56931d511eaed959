/*
 * Abstract serializable base for query columns. Subclasses fix the column kind and name and
 * override GetAtlasSupportedType. IsNumeric classifies whatever GetComputedType yields, which by
 * default is that supported type.
 */
using System;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.Query
{
    [DataContract(Namespace = "http://schemas.example/JetUploader10", IsReference = true)]
    [KnownType(typeof(ServerQuery))]
    [KnownType(typeof(FormatColumn))]
    [KnownType(typeof(ManagedColumn))]
    [KnownType(typeof(FieldColumn))]
    [KnownType(typeof(RankColumn))]
    [KnownType(typeof(RunningBalanceColumn))]
    [KnownType(typeof(PercentageColumn))]
    public abstract class Column
    {
        private string _customlabel;
        private string _name = string.Empty;
        private string _label = string.Empty;

        /// <summary>
        /// The sort order is serialized through this field, because the SortOrder property is not a
        /// data member, so an override of its setter does not run on deserialization.
        /// </summary>
        [DataMember]
        protected SortOrder _sortOrder = SortOrder.None;

        protected Column(ColumnType columnType, string label)
        {
            Label = label;
            ColumnType = columnType;
        }

        [DataMember]
        public string Name
        {
            // DataContractSerializer skips constructors and field initializers, so a member
            // missing from the data leaves the field null. The getter turns that null into an
            // empty string and stores it, so callers never see null.
            get { return _name ?? (_name = string.Empty); }
            set { _name = value; }
        }

        [DataMember]
        public string Label
        {
            get { return _label ?? (_label = string.Empty); }
            set { _label = value; }
        }

        [DataMember]
        public string CustomLabel
        {
            get { return _customlabel ?? (_customlabel = string.Empty); }
            set { _customlabel = value; }
        }

        [DataMember]
        public ColumnType ColumnType { get; protected set; }

        public override string ToString()
        {
            return Label;
        }

        [DataMember]
        public int ColumnIndex { get; set; }

        public virtual SortOrder SortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }

        /// <summary>
        /// The numeric check is left to TypeUtil, so a subclass changes it by overriding
        /// GetComputedType.
        /// </summary>
        public bool IsNumeric => TypeUtil.IsNumeric(GetComputedType());

        public virtual string GetAtlasSupportedType()
        {
            return "String";
        }

        public virtual string GetComputedType()
        {
            return GetAtlasSupportedType();
        }
    }
}
