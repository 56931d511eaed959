/*
 * Describes one column of an upload template: the output field it fills, the value to upload, an
 * optional calculation query and column options. Options live in two string dictionaries:
 * column-level ones in Attributes, keyed by ColumnAttributes, and field-level ones in
 * Field.Attributes, keyed by plain names, so Field must be set before those properties are used.
 * Most boolean setters store a key only for the non-default value and remove it otherwise, so a
 * missing key means the default. A calculation query given as a ClientQuery is folded into an
 * AtlasSnippet the first time the snippet is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;
using System.Resources;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query
{
    [DataContract(Namespace = "http://www.uploader.example/JetUploader10",
        IsReference = true)]
    public class UploadColumn
    {
        [DataMember]
        protected Dictionary<ColumnAttributes, string> _attributes = new Dictionary<ColumnAttributes, string>();

        [DataMember]
        AtlasSnippet _calculationQuerySnippet;

        public Dictionary<ColumnAttributes, string> Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        [DataMember]
        private string _icon = string.Empty;


        [DataMember]
        public ColumnType ColumnType { get; set; }

        /// <summary>
        /// Takes the icon from the field's Type and marks the column as an AXField column.
        /// </summary>
        public UploadColumn(FieldOutputField field, int order)
        {
            _icon = field.Type;
            Field = field;
            ColumnType = ColumnType.AXField;
        }

        public string FieldKey
        {
            get { return Field.Key; }
        }

        [DataMember]
        public FieldOutputField Field { get; set; }

        public string Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        string _uploadValue;
        [DataMember]
        public string UploadValue
        {
            get { return _uploadValue; }
            set { _uploadValue = value; }
        }

        /// <summary>
        /// Serialized only until CalculationQuerySnippet is first read, because that read clears
        /// it.
        /// </summary>
        [DataMember] public ClientQuery CalculationQuery { get; set; }

        public AtlasSnippet CalculationQuerySnippet
        {
            get
            {
                // The conversion happens once. After CalculationQuery is wrapped and cleared,
                // later reads return the cached snippet, and a serialized column then carries only
                // the snippet.
                if (_calculationQuerySnippet == null && CalculationQuery != null)
                {
                    _calculationQuerySnippet = AtlasSnippet.Create(new[] { CalculationQuery });
                    CalculationQuery = null; // null this because it is no longer required.
                } 

                return _calculationQuerySnippet;
            }
            set{ _calculationQuerySnippet = value; }
        } 

        public ClientQuery GetCalculationQuery()
        {
            // Reading CalculationQuerySnippet here can itself trigger the conversion. The result
            // is the first ClientQuery in the snippet, or null when there is no snippet or none of
            // its queries is a ClientQuery.
            ClientQuery result = null;
            if (CalculationQuerySnippet != null)
                result = CalculationQuerySnippet.Queries.OfType<ClientQuery>().FirstOrDefault();
               
            return result;
        }

        public bool Incremental
        {
            get
            {
                string value = null;
                var result = false;

                // bool.Parse throws FormatException when the stored value is not a boolean string.
                // IsMandatory and IsSkipZero behave differently and fall back to false.
                if (Attributes.TryGetValue(ColumnAttributes.Incremental, out value))
                    result = bool.Parse(value);

                return result;
            }
            set
            {
                // Clearing the flag removes the key, so false is never stored.
                Attributes.Remove(ColumnAttributes.Incremental);
                if (value)
                    Attributes[ColumnAttributes.Incremental] = true.ToString();
            }
        }

        public bool IsMandatory
        {
            get
            {
                var result = false;
                string value;
                if (Attributes.TryGetValue(ColumnAttributes.Mandatory, out value))
                {
                    // A stored value that is not a boolean string leaves the result false, the
                    // same as a missing key.
                    bool.TryParse(value, out result);
                }
                return result;  // the default is false
            }
            set
            {
                Attributes.Remove(ColumnAttributes.Mandatory);
                if (value)
                    Attributes[ColumnAttributes.Mandatory] = bool.TrueString;
            }
        }

        public string Instructions
        {
            get
            {
                Attributes.TryGetValue(ColumnAttributes.Instructions, out var result);
                return result ?? string.Empty;
            }
            // Stores the value as given, even null, and the getter then reports null as empty.
            set { Attributes[ColumnAttributes.Instructions] = value; }
        }

        public bool IsSkipZero
        {
            get
            {
                var result = false;
                string value;
                if (Attributes.TryGetValue(ColumnAttributes.SkipZero, out value))
                {
                    bool.TryParse(value, out result);
                }
                return result;  // the default is false
            }
            set
            {
                Attributes.Remove(ColumnAttributes.SkipZero);
                if (value)
                    Attributes[ColumnAttributes.SkipZero] = bool.TrueString;
            }
        }

        public bool IsNumberSequence
        {
            // True only when the field attribute exists and parses as true; a non-boolean value
            // throws.
            get { return Field.Attributes.ContainsKey("NumberSequence") && bool.Parse(Field.Attributes["NumberSequence"]); }
        }

        public NumberSequenceCondition NumberSequenceCondition
        {
            get { return Field.NumSeqCondition; }
        }

        /// <summary>
        /// Marks the field as a number sequence and puts the sequence code in the field's Value.
        /// IsNumberSequence and NumberSequenceCondition then reflect these settings.
        /// </summary>
        public void SetNumberSequence(NumberSequenceCondition condition, string sequenceCode)
        {
            Field.Attributes["NumberSequence"] = bool.TrueString;
            Field.NumSeqCondition = condition;
            Field.Value = sequenceCode;
        }

        public bool HasParentFieldName
        {
            get { return !string.IsNullOrEmpty(ParentFieldName); }
        }

        public string ParentFieldName
        {
            get
            {
                // Returns null when the key is absent, and HasParentFieldName treats null and
                // empty alike.
                Field.Attributes.TryGetValue("DefaultValueFromParent", out var result);
                return result;
            }
            set { Field.Attributes["DefaultValueFromParent"] = value; }
        }

        public bool HasChildFieldKey
        {
            get { return !string.IsNullOrEmpty(ChildFieldKey); }
        }

        public string ChildFieldKey
        {
            get
            {
                Field.Attributes.TryGetValue("DefaultValueFromChild", out var result);
                return result;
            }
            // Stores even a null or empty value, and HasChildFieldKey then reports it as false.
            set { Field.Attributes["DefaultValueFromChild"] = value; }
        }

        public string MethodName
        {
            get
            {
                Field.Attributes.TryGetValue("MethodName", out var result);
                return result;
            }
            set
            {
                // A null or empty value removes the entry, so the getter then returns null rather
                // than an empty string.
                Field.Attributes.Remove("MethodName");
                if (!string.IsNullOrEmpty(value))
                    Field.Attributes["MethodName"] = value;
            }
        }
        
        public bool IsVisible
        {
            get
            {
                var result = true;
                string value;

                // Visible defaults to true, and the setter stores only "False", so the key exists
                // just for hidden columns.
                if (Field.Attributes.TryGetValue("Visible", out value))
                    result = bool.Parse(value);

                return result;
            }
            set
            {
                Field.Attributes.Remove("Visible");
                if (!value)
                    Field.Attributes["Visible"] = false.ToString();
            }
        }

        public bool IsUnique
        {
            get
            {
                var result = false;
                string value;

                // Same scheme as Incremental, but kept in the field's attributes: only true is
                // stored.
                if (Field.Attributes.TryGetValue("UniqueField", out value))
                    result = bool.Parse(value);

                return result;
            }
            set
            {
                Field.Attributes.Remove("UniqueField");
                if (value)
                    Field.Attributes["UniqueField"] = true.ToString();
            }
        }

        public bool IsCalculation
        {
            get { return ColumnType == ColumnType.CalculatedField; }
        }

        public override string ToString()
        {
            // Formats the field key and the upload value, for example "ACCOUNT: 1000".
            return $"{FieldKey}: {UploadValue}";
        }

        [DataMember]
        public MetaData MetaData { get; set; }

        public MultiColumnPeriod Period
        {
            get
            {
                var period = MultiColumnPeriod.Day;
                // Defaults to Day. A stored name that is not a MultiColumnPeriod member makes
                // Enum.Parse throw.
                if (Attributes.TryGetValue(ColumnAttributes.Period, out var result))
                {
                    period = (MultiColumnPeriod) Enum.Parse(typeof(MultiColumnPeriod), result);
                }
                return period;
            }
            set { Attributes[ColumnAttributes.Period] = value.ToString(); }
        }

        public int PeriodCount
        {
            get
            {
                var periodCount = 0;
                if (Attributes.TryGetValue(ColumnAttributes.PeriodCount, out var result))
                {
                    // A value that fails to parse leaves periodCount at 0.
                    int.TryParse(result, out periodCount);
                }
                return periodCount;
            }
            set { Attributes[ColumnAttributes.PeriodCount] = value.ToString(); }
        }

        public string StartDateFieldKey
        {
            get
            {
                Attributes.TryGetValue(ColumnAttributes.StartDateFieldKey, out var result);
                return result;
            }
            set
            {
                // Setting null or empty removes the key, so the getter then returns null.
                Attributes.Remove(ColumnAttributes.StartDateFieldKey);
                if (!string.IsNullOrEmpty(value))
                    Attributes[ColumnAttributes.StartDateFieldKey] = value;
            }
        }

        public bool MultiColumn
        {
            get
            {
                bool result = false; // default is false, no column split
                if (Attributes.TryGetValue(ColumnAttributes.MultiColumn, out var value))
                    result = bool.Parse(value);

                return result;
            }
            set
            {
                Attributes.Remove(ColumnAttributes.MultiColumn);
                if (value)
                    Attributes[ColumnAttributes.MultiColumn] = bool.TrueString;
            }
        }

        public bool IsNumColumnsSet
        {
            get { return Attributes.ContainsKey(ColumnAttributes.NumColumns); }
        }

        public int NumColumns
        {
            get
            {
                var result = 1;
                // The stored count is used only when MultiColumn is true; otherwise 1 is returned
                // even if a number is stored. So SetMultiColumns(3) gives 3, but setting
                // MultiColumn to false afterwards gives 1.
                if (MultiColumn)
                {
                    if (Attributes.ContainsKey(ColumnAttributes.NumColumns))
                        result = int.Parse(Attributes[ColumnAttributes.NumColumns]);
                    else
                        result = 1;
                }
                return result;
            }
            // Does not turn MultiColumn on, so setting only this leaves the getter at 1 while
            // IsNumColumnsSet becomes true.
            set { Attributes[ColumnAttributes.NumColumns] = value.ToString(); }
        }

        public void SetMultiColumns(int numColumns)
        {
            // Leaves MultiColumn stored as "True" and NumColumns as the given number's string, for
            // example "3".
            MultiColumn = true;
            Attributes.Remove(ColumnAttributes.NumColumns);
            NumColumns = numColumns;
        }
    }
}
