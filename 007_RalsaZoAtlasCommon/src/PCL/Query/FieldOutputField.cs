/*
 * Represents a query output column that adds aggregation, sort order, label, system type,
 * inversion, rounding and a number sequence condition to Field. Instances come only from the
 * static Create overloads, which call the private constructor and then set the optional settings.
 * The base constructor copies the data source's key and name, so Key and DsName follow the source
 * given at creation until the DataSource setter refreshes them. Aggregation and SortOrder override
 * base members that otherwise throw.
 */
namespace RalsaZo.Atlas.Common.PCL.Query
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    [DataContract(IsReference = true, Namespace = "http://www.vendor.example/JetUploader10")]
    [Serializable]
    public class FieldOutputField : Field
    {
        public static FieldOutputField Create(
            string name,
            Aggregation aggreation,
            bool invert,
            string type,
            DataSource dataSource)
        {
            // No value is passed here, so Value stays null; only the overload taking an object
            // value sets one.
            FieldOutputField field = new FieldOutputField(name, type, dataSource, null);
            field.Aggregation = aggreation;
            field.Invert = invert;
            return field;
        }
        public static FieldOutputField Create(DataSource dataSource, string name, string label, string type)
        {
            FieldOutputField field = new FieldOutputField(name, type, dataSource, null);
            field.Label = label;
            return field;
        }

        public static FieldOutputField Create(
            string name,
            Aggregation aggreation,
            bool invert,
            string type,
            string label,
            DataSource dataSource)
        {
            FieldOutputField field = new FieldOutputField(name, type, dataSource, null);
            field.Aggregation = aggreation;
            field.Invert = invert;
            field.Label = label;
            return field;
        }

        /// <summary>
        /// Aggregation keeps its default None here, so the data source's HasAggregation ignores
        /// fields made this way unless it is set later.
        /// </summary>
        public static FieldOutputField Create(string name, SortOrder sortOrder, DataSource dataSource, string type)
        {
            FieldOutputField field = new FieldOutputField(name, type, dataSource, null);
            field.SortOrder = sortOrder;
            return field;
        }

        public static FieldOutputField Create(object value, string name, string label, DataSource dataSource, string type)
        {
            FieldOutputField field = new FieldOutputField(name, type, dataSource, value);
            field.Label = label;
            return field;
        }

        /// <summary>
        /// These defaults apply to any overload that does not set the member: no aggregation, no
        /// sort, not inverted, and OnceOnly for the number sequence.
        /// </summary>
        [DataMember]
        private Aggregation _aggregation = Aggregation.None;
        [DataMember]
        private string _type = string.Empty;
        [DataMember]
        private string _label = string.Empty;
        [DataMember]
        private bool _invert;
        [DataMember]
        private SortOrder _sortOrder = SortOrder.None;
        [DataMember]
        private DataSource _dataSource;
        [DataMember]
        private NumberSequenceCondition _numSeqCondition = NumberSequenceCondition.OnceOnly;
        [DataMember]
        public DataRoundingType DataRounding { get; set; }

        /// <summary>
        /// The base constructor runs first and reads dataSource.Key and Name, so a null data source
        /// fails there before the type check; a null type is rejected, but an empty one is
        /// accepted.
        /// </summary>
        private FieldOutputField(string name, string type, DataSource dataSource, object value)
            : base(value, dataSource, name)
        {
            if (type == null)
            {
                throw new Exception("Type cannot be null");
            }
            _type = type;
            _dataSource = dataSource;
            DataRounding = DataRoundingType.None;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public override Aggregation Aggregation
        {
            get
            {
                return _aggregation;
            }
            set
            {
                _aggregation = value;
            }
        }


        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public override SortOrder SortOrder
        {
            get
            {
                return _sortOrder;
            }
            set
            {
                _sortOrder = value;
            }
        }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>The label.</value>
        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
            }
        }

        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// Passes the stored type, aggregation and rounding to TypeUtil, so changing any of the
        /// three can change the result.
        /// </summary>
        public string GetComputedType()
        {
            return TypeUtil.ComputeType(Type, Aggregation, DataRounding);
        }

        public bool Invert
        {
            get
            {
                return _invert;
            }
            set
            {
                _invert = value;
            }
        }

        /// <summary>
        /// The answer comes from TypeUtil and the stored Type alone; aggregation and rounding play
        /// no part.
        /// </summary>
        public bool IsSystemTypeNumeric()
        {
            return TypeUtil.IsNumeric(Type);
        }

        /// <summary>
        /// Indicates that the output field's value should be derived by executing the associated table's method
        /// </summary>
        public bool IsMethodCall { get; set; }
        /// <summary>
        /// Set if output fields are made selected through excel manager.
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// Compute ax type for output fields.  e.g data grid view use available properties to retrieve 
        /// corresponding ax field parent data source
        /// </summary>
        public DataSource DataSource
        {
            get
            {
                return _dataSource;
            }

            // After the new source is stored, OnDataSourceRenamed copies its Key and Name into the
            // base fields, so Key and DsName move with it; assigning null throws there.
            set
            {
                _dataSource = value;
                this.OnDataSourceRenamed(this.DataSource);
            }
        }

        public NumberSequenceCondition NumSeqCondition
        {
            get { return _numSeqCondition; }
            set { _numSeqCondition = value; }
        }

        /// <summary>
        /// Unlike the base class, which returns the value, this returns the field key built from
        /// the data source key and the name.
        /// </summary>
        public override string ToString()
        {
            return Key;
        }
    }
}
