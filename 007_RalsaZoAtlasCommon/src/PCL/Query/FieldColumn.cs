/*
 * Column backed by a query output field. Its name, label, data type and computed type come from
 * that field, and its sort order is pushed to it. The obsolete DataRounding member stays readable
 * for old serialized data, and OnDeserialized moves that value onto the field.
 */
using System;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.Query
{
    [DataContract(Namespace = "http://schemas.example/JetUploader10", IsReference = true)]
    public class FieldColumn : Column
    {
        [DataMember]
        private string _fieldKey = string.Empty;

        private DataRoundingType? _dataRounding;

        /// <summary>
        /// The field must not be null, because its Name and Label are read at once.
        /// </summary>
        public FieldColumn(FieldOutputField field)
            :base(ColumnType.AXField, string.Empty)
        {
            Field = field;
            Name = field.Name;
            Label = field.Label;
            ColumnType = ColumnType.AXField;
        }
        
        public Guid IdMasterQuery { get; set; }

        [DataMember]
        public FieldOutputField Field { get; set; }

        public string FieldKey
        {
            get
            {
                // The key is refreshed from Field.Key on every read. The serialized field
                // therefore holds the key from the last read, or an empty string if it was never
                // read.
                _fieldKey = Field.Key;
                return _fieldKey;
            }
        }

        public override SortOrder SortOrder
        {
            get => _sortOrder;
            set
            {
                _sortOrder = value;
                // The order is mirrored onto the field, so the column and its field report the
                // same sort order.
                Field.SortOrder = _sortOrder;
            }
        }

        public override string GetAtlasSupportedType()
        {
            return Field.Type;
        }

        /// <summary>
        /// Only do this once. Otherwise our rounding type will be overwritten with a default type.
        /// </summary>
        [DataMember]
        [Obsolete("Use FieldOutputField.DataRounding property instead.")]
        public DataRoundingType? DataRounding
        {
            get { return _dataRounding; }
            set
            {
                _dataRounding = value;
                if(value.HasValue && Field != null)
                    Field.DataRounding = value.Value;
            }
        }

        [DataMember]
        public IServerQuery ServerQuery { get; set; }
        
        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            // The serializer orders members alphabetically by default, so DataRounding can be set
            // while Field is still null. This hook applies the stored value once Field exists,
            // then clears it so later saves carry null.
            if (_dataRounding == null) return;

            if (Field != null)
                Field.DataRounding = _dataRounding.Value;
            _dataRounding = null;
        }

        public override string GetComputedType()
        {
            return Field.GetComputedType();
        }

        public static FieldColumn Create(IServerQuery serverQuery, FieldOutputField field, int order)
        {
            FieldColumn clm = new FieldColumn(field)
            {
                ServerQuery = serverQuery,
                SortOrder = field.SortOrder
            };
            return clm;
        }
    }
}
