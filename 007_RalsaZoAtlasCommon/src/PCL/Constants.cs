/*
 * Holds the shared names, formats and regular expressions that other code uses for keys, encoded
 * names, pipe addresses, Excel function names, file extensions and hyperlink text, plus the
 * helpers that build and parse them. The key builders pass their arguments through the format
 * constants. EncodeName and DecodeName are inverse bracket escapes, and FormulaConstants packs a
 * label and a URL into one string that its regex splits apart again. Static initialization has
 * order rules: non-const static fields initialize in textual order, and the Excel constructor
 * derives its names from one another before building the reverse lookup.
 */
using System;
using System.Collections;
using System.Linq;

namespace RalsaZo.Atlas.Common.PCL
{
    public static class Constants
    {
        /// <summary>
        /// LogonCredential uses this as its data contract namespace, so changing it changes the
        /// serialized XML.
        /// </summary>
        public const string XML_NAMESPACE = @"http://www.vendor.example/JetUploader10";

        /// <summary>
        /// Computed once during type initialization. The result still contains a {0} placeholder
        /// for callers to fill with string.Format.
        /// </summary>
        public static string PIPENAME = GenerateWCFPipeNameFormat("ClientService");

        public const char FILTER_FIELD_SEPARATOR = ',';
        
        public const string FIELD_KEY_FORMAT = "{0}.{1}"; // dataSourceKey.fieldName
        public const string DATASOURCE_KEY_FORMAT = "{0}.{1}"; // dataSourceType.dataSourceName
        public const string CHILD_DATASOURCE_KEY_FORMAT = "{0}~{1}.{2}"; // parentFieldKey~dataSourceType.dataSourceName

        /// <summary>
        /// The named group matches a bracketed run whose inner characters are anything but ']' or a
        /// doubled ']]'. For example, "[a]]b]" matches whole, which is the form EncodeName
        /// produces.
        /// </summary>
        public const string ENCODED_NAME_REGEX_PATTERN_MATCH = @"(?<{0}>\[(?:[^\]]|(?:\]\]))+\])"; 
        public const string ENCODED_NAME_FORMAT_PATTERN = "[{0}]";

        public const string TYPE_STRING = @"System.String";
        public const string TYPE_DATETIME = @"System.DateTime";
        public const string TYPE_DOUBLE = @"System.Double";
        public const string TYPE_INT = @"System.Int32";
        public const string TYPE_INT64 = @"System.Int64";
        public const string TYPE_DBNULL = @"System.DBNull";
        
        /// <summary>
        /// A relative path with a backslash separator, where {0} takes the cache name.
        /// </summary>
        public const string CACHE_FILENAME = @"Cache\{0}.cache";

        /// <summary>
        /// Prefix for the aliases built by GetNewDataSourceAlias.
        /// </summary>
        public static readonly string DATASOURCE_ALIAS_PREFIX = "T";
        public const string STR_DPAPI_ENTROPY = "DPAPI_ENTROPY_PLACEHOLDER";

        public static class Url
        {
            public static string Support = "https://help.vendor.example/s/contactsupport";
            public static string Selviza = "https://vendor.example";
        }

        /// <summary>
        /// Concatenates the named-pipe base, the company name from this assembly's
        /// AssemblyCompanyAttribute, a fixed product segment, the major and minor version numbers
        /// with no separator (major 10, minor 2 gives "102"), the service name, and "/_{0}". If the
        /// attribute is missing, CompanyName throws. Because PIPENAME calls this during
        /// initialization, that failure would appear as a TypeInitializationException on first use
        /// of Constants.
        /// </summary>
        public static string GenerateWCFPipeNameFormat(string serviceName)
        {
            return "net.pipe://localhost/" + Constants.ProductInfo.CompanyName + "/Jet Uploader" + AtlasVersion.Current.Major + AtlasVersion.Current.Minor + "/" + serviceName + "/_{0}";
        }

        /// <summary>
        /// Example: dataSourceKey "X.Cust" and field "Name" give "X.Cust.Name". Keys are joined by
        /// dots only, so a dot inside a name makes the key ambiguous to split.
        /// </summary>
        public static string CreateFieldKey(string dataSourceKey, string fieldName)
        {
            return string.Format(FIELD_KEY_FORMAT, dataSourceKey, fieldName);
        }

        public static string CreateChildDataSourceKey(string parentFieldKey, DataSourceType dataSourceType, string dsName)
        {
            // The enum value is rendered by string.Format as its name. The parent key comes before
            // "~", so the full parent path stays in the child key.
            return string.Format(CHILD_DATASOURCE_KEY_FORMAT, parentFieldKey, dataSourceType, dsName);
        }
        
        public static string CreateDataSourceKey(DataSourceType dataSourceType, string dsName)
        {
            return string.Format(DATASOURCE_KEY_FORMAT, dataSourceType, dsName);
        }

        public static string GetEncodedNamePatternMatchFormat(string groupName)
        {
            return string.Format(ENCODED_NAME_REGEX_PATTERN_MATCH, groupName);
        }

        public static string EncodeName(string name)
        {
            // Names of two characters or fewer pass through unchanged. Every longer name gets
            // brackets, so an encoded name is at least five characters long.
            if (name.Length <= 2)
            {
                return name;
            }
            // Doubling ']' keeps the closing bracket unambiguous. Example: "a]b" becomes "[a]]b]".
            string newName = name.Replace("]", "]]");
            return string.Format(ENCODED_NAME_FORMAT_PATTERN, newName);
        }

        public static string DecodeName(string name)
        {
            // Mirrors the length rule in EncodeName, so names of up to two characters round-trip
            // unchanged.
            if (name.Length <= 2)
            {
                return name;
            }
            // Removes the first and last characters whatever they are, so callers must pass an
            // encoded name. Example: "[a]]b]" becomes "a]]b", and the Replace below turns it into
            // "a]b".
            var newName = name.Substring(1, name.Length - 2);
            return newName.Replace("]]", "]");
        }
        
        public static class SupportedTypes
        {
            public const string REAL = "Real";
            public const string ENUM = "Enum";
            public const string INT16 = "Int16";
            public const string INT64 = "Int64";
            public const string DATE = "Date";
            public const string STRING = "String";
            public const string INTEGER = "Integer";
            public const string DATETIME = "DateTime";
            public const string TIME = "Time";
            public const string VARSTRING = "VarString";
            public const string GUID = "Guid";
            
        }

        public static string GetNewDataSourceAlias(IDictionary aliasToDsMap)
        {
            // Numbers the new alias one past the current entry count. A map with two entries gives
            // "T3".
            return string.Format("{0}{1}", DATASOURCE_ALIAS_PREFIX, (aliasToDsMap.Count + 1));
        }

        public static class ProductInfo
        {
            public const string SUPPORT = "Support";
            public const string PRODUCT_NAME = "Jet Uploader";
            public const string HELP_DESK = "help.vendor.example/s/contactsupport";
            public const string SELVIZA_DOT_COM = "vendor.example";
            public const string PHONE_USA = "USA & Canada 800.555.0100";
            public const string PHONE_INTERNATIONAL = "+44.20.7946.0000";
            public const string THIRD_PARTY_NOTICES = "Third Party Notices";

            public static string CompanyName
            {
                get
                {
                    // Reads the attribute from the executing assembly on every access, not from a
                    // cached value.
                    return ((System.Reflection.AssemblyCompanyAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyCompanyAttribute), false)).Company;
                }
            }
        }

        public static class DataConnectionAttribute
        {
            public const string REFERS_TO = "RefersTo";
            public const string LOCAL_PATH = "LocalPath";
            public const string SHARED_PATH = "SharedPath";
        }

        public static class ClientQueryComplexAttributeName
        {
            public const string FILTER_GENERATION_TEMPLATE = "FilterTemplate";
        }

        /// <summary>
        /// Common attributes and elements.
        /// </summary>
        public static class CommonAttributeName
        {
            public const string RAW_LABEL = "RawLabel";
            public const string RAW_HELP_TEXT = "RawHelpText";
        }

        public static class GroupName
        {
            public const string AUTO_REPORT = "AutoReport";
        }

        public static class FieldAttributeName
        {
            public const string EXTENDED_DATA_TYPE = "ExtendedDataType";
            public const string HELP_TEXT = "HelpText";
            public const string LABEL = "Label";
            public const string NAME = "Name";
            public const string TYPE = "Type";
            public const string STRING_SIZE = "StringSize";
            public const string CONFIGURATION_KEY = "ConfigurationKey";
            public const string VISIBLE = "Visible";
            public const string ENUM_TYPE = "EnumType";
            public const string DATA_SOURCE = "DataSource";
            public const string DATA_SOURCE_ID = "DataSourceId";
            public const string DATA_SOURCE_KEY = "DataSourceKey";
            public const string DATA_FIELD = "DataField";
            public const string ENUM_VALUE = "EnumValue";
            public const string ALLOW_EDIT_ON_CREATE = "AllowEditOnCreate";            
            public const string ALLOW_EDIT = "AllowEdit";
            public const string HELP = "Help";
            public const string ID = "Id";
            public const string ARRAY_LENGTH = "ArrayLength";
            public const string EXTENDS = "Extends";
            public const string REFERS_TO = "RefersTo";

            public const string KEY = "Key";
            public const string ARRAY_INDEX = "ArrayIndex";

            public const string MOD_DATETIME = "ModifiedDateTime";
            public const string MOD_BY = "ModifiedBy";
            public const string MOD_TRANS_ID = "ModifiedTransactionId";

            public const string CREATE_DATETIME = "CreatedDateTime";
            public const string CREATE_BY = "CreatedBy";

            public const string MOD_DATE = "ModifiedDate";
            public const string MOD_TIME = "ModifiedTime";
            
            public const string CREATE_DATE = "CreatedDate";
            public const string CREATE_TIME = "CreatedTime";

            public const string EDM_TYPE = "EdmType";
            public const string NUMBER_SEQUENCE = "NumberSequence";
            public const string METHOD_CALL = "MethodCall";
            public const string UNIQUE_FIELD = "UniqueField";
            public const string DEFAULT_VALUE = "DefaultValue";
            public const string DEFAULT_VALUE_FROM_PARENT = "DefaultValueFromParent";
            public const string DEFAULT_VALUE_FROM_CHILD = "DefaultValueFromChild";
            public const string POSITIVE_FIELD_KEY = "PositiveFieldKey";
            public const string NEGATIVE_FIELD_KEY = "NegativeFieldKey";
            public const string OFFSET_ACCOUNT_KEY = "OffsetAccountKey";
            public const string METHOD_NAME = "MethodName";
            public const string DISABLE_FIELD_VALIDATION = "DisableFieldValidation";
            public const string MANDATORY_FIELD = "Mandatory";

            public const string IS_LEDGER_DIMENSION_FIELD = "IsLedgerDimensionField";
            public const string IS_DEFAULT_DIMENSION_FIELD = "IsDefaultDimensionField";
            public const string DIMENSION_FINANCIAL_TAG_CATEGORY = "DimensionFinancialTagCategory";
            public const string LOOKUP_SOURCE = "LookupSource";
            public const string IS_DIMENSION = "IsDimension";
            public const string DIMENSION_RELATION = "DimensionRelation";
            public const string IS_DYNAMIC_DIMENSION = "IsDynamicDimension";
            public const string DIMENSION_LEGAL_ENTITY = "DimensionLegalEntityProperty";
            public const string DIMENSION_TYPE = "DimensionTypeProperty";
        }

        public static class RelationAttributeName
        {
            public const string TABLE = "Table";
            public const string RELATED_FIELD = "RelatedField";
            public const string VALUE = "Value";
            public const string NAME = "Name";
            public const string FIELD = "Field";
            public const string DIMENSION_FIELD_NAME = "DimensionFieldName";
        }

        // used for the generation of random tempate, iteration & column aliases
        public static class SQLite
        {
            public const string TABLE_PREFIX = "T";
            public const string FIELD_PREFIX = "f";
            public const string PARAM_PREFIX = "p";
            public const string COLUMN_PREFIX = "c";
            public const string ATTACH_ERROR_WRONG_PASSWORD_CORRUPTED = "Wrong password or corrupted/not a SQLite database file.";
        }

        public static class TableAttributeName
        {
            public const string NAME = "Name";
            public const string PRIMARY_INDEX = "PrimaryIndex";
            public const string SECURITY_KEY = "SecurityKey";
            public const string LABEL = "Label";
            public const string TABLE_GROUP = "TableGroup";
            public const string TITLE_FIELD1 = "TitleField1";
            public const string TITLE_FIELD2 = "TitleField2";
            public const string RELATED_FIELD = "RelatedField";
            public const string ARRAY_INDEX_RELATED_FIELD = "ArrayIndexRelatedField";
            public const string DEVELOPER_DOCUMENTATION = "DeveloperDocumentation";

            public const string MOD_DATETIME = "ModifiedDateTime";

            public const string MOD_DATE = "ModifiedDate";
            public const string MOD_TIME = "ModifiedTime";

            public const string MOD_BY = "ModifiedBy";
            public const string MOD_TRANS_ID = "ModifiedTransactionId";

            public const string CREATE_DATETIME = "CreatedDateTime";
            public const string CREATE_DATE = "CreatedDate";
            public const string CREATE_TIME = "CreatedTime";
            public const string CREATE_BY = "CreatedBy";

            public const string SAVE_DATA_PER_COMPANY = "SaveDataPerCompany";
        }

        /// <summary>
        /// Constants used for upload operations.
        /// </summary>
        public static class Upload
        {
            public const string UNIQUE_FIELD_REQUIRED = @"At least one unique field is required.";
        }

        /// <summary>
        /// Constants used for XLL to UDF function resolution.
        /// </summary>
        public static class Excel
        {
            /// <summary>
            /// These fields are assigned in the static constructor below, where the order of
            /// assignments matters because later names are built from earlier ones.
            /// </summary>
            public static readonly string ENCODED_EXCEL_NAME_PREFIX;

            public static readonly string ATLAS_FUNCTION_CLASSNAME_FULL;
            public static readonly string ATLAS_FUNCTION_NAME_FULL_PREFIX;
            public static readonly string ATLAS_FUNCTION_XLL_NAME_FULL_PREFIX;

            public static readonly string ATLAS_FUNCTION_XLL_NAME_SUFFIX;

            public static readonly string ATLAS_FORMULA_PREFIX;

            public static readonly string ATLAS_FUNCTION_NAME;
            public static string ATLAS_LABEL_FUNCTION_NAME;
            public static string ATLAS_LOOKUP_FUNCTION_NAME;
            public static readonly string ATLAS_FUNCTION_XLL_NAME;
            public static readonly string ATLAS_CACHE_FUNCTION_NAME;

            public static readonly string NATIVE_FORMULA_PREFIX;

            public static string XLL_FUNCTION_PROJECT_NAME;

            /// <summary>
            /// The full names are concatenated on each read. They therefore reflect the current
            /// values of the label and lookup name fields, which are not readonly.
            /// </summary>
            public static string ATLAS_FUNCTION_NAME_FULL { get { return ATLAS_FUNCTION_NAME_FULL_PREFIX + ATLAS_FUNCTION_NAME; } }
            public static string ATLAS_LABEL_FUNCTION_NAME_FULL { get { return ATLAS_FUNCTION_NAME_FULL_PREFIX + ATLAS_LABEL_FUNCTION_NAME; } }
            public static string ATLAS_LOOKUP_FUNCTION_NAME_FULL { get { return ATLAS_FUNCTION_NAME_FULL_PREFIX + ATLAS_LOOKUP_FUNCTION_NAME; } }
            public static string ATLAS_CACHE_FUNCTION_NAME_FULL { get { return ATLAS_FUNCTION_NAME_FULL_PREFIX + ATLAS_CACHE_FUNCTION_NAME; } }

            /// <summary>
            /// The property initializer runs before the static constructor body, so the dictionary
            /// exists when the constructor adds to it. Lookups ignore case under the invariant
            /// culture.
            /// </summary>
            public static System.Collections.Generic.Dictionary<string, string> UDF_TO_XLL_NAME_LOOKUP { get; } = new System.Collections.Generic.Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            public static System.Collections.Generic.Dictionary<string, string> XLL_TO_UDF_NAME_LOOKUP { get; }

            static Excel()
            {
                ENCODED_EXCEL_NAME_PREFIX = "atlas_";

                ATLAS_FUNCTION_CLASSNAME_FULL = "RalsaZo.Atlas.Functions";
                ATLAS_FUNCTION_NAME_FULL_PREFIX = ATLAS_FUNCTION_CLASSNAME_FULL + ".";
                ATLAS_FUNCTION_XLL_NAME_FULL_PREFIX = "";

                ATLAS_FUNCTION_XLL_NAME_SUFFIX = "MT";
                ATLAS_FORMULA_PREFIX = "AtlasXL";

                ATLAS_FUNCTION_NAME = ATLAS_FORMULA_PREFIX;
                ATLAS_LABEL_FUNCTION_NAME = ATLAS_FORMULA_PREFIX + "Label";
                ATLAS_LOOKUP_FUNCTION_NAME = ATLAS_FORMULA_PREFIX + "Lookup";
                ATLAS_FUNCTION_XLL_NAME = ATLAS_FORMULA_PREFIX + ATLAS_FUNCTION_XLL_NAME_SUFFIX;
                ATLAS_CACHE_FUNCTION_NAME = ATLAS_FORMULA_PREFIX + "Cache";

                NATIVE_FORMULA_PREFIX = "IFERROR(NOT(CONCATENATE";

                XLL_FUNCTION_PROJECT_NAME = "AddIn.Excel.FunctionsMT";

                // The map holds one entry, from "AtlasXL" to "AtlasXLMT".
                UDF_TO_XLL_NAME_LOOKUP[ATLAS_FUNCTION_NAME] = ATLAS_FUNCTION_XLL_NAME;

                // The inverse map is a snapshot taken here, so entries added to
                // UDF_TO_XLL_NAME_LOOKUP afterwards do not appear in it. ToDictionary would throw
                // if two entries shared an XLL name.
                XLL_TO_UDF_NAME_LOOKUP = UDF_TO_XLL_NAME_LOOKUP.ToDictionary(pair => pair.Value, pair => pair.Key, StringComparer.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Common Excel connection names.
        /// </summary>
        public static class Connections
        {
            public const string DOCUMENT_CONNECTION_NAME = "LocalDocument";
            public const string FILE_CACHE_CONNECTION_NAME = "FileCache";
            public const string LABEL_LOCAL_CONNECTION_NAME = "ClientLabels";

            public static bool IsLocalLabelConnection(string connectionName)
            {
                // The comparison is ordinal and ignores case. A null name returns false.
                return StringComparer.OrdinalIgnoreCase.Equals(LABEL_LOCAL_CONNECTION_NAME, connectionName);
            }
        }

        /// <summary>
        /// Constants used for licensing
        /// </summary>
        public static class ManagementServiceLicense
        {
            public const string ManagementServiceLicenseUserName = "JetUpLoaderManagementService";
        }
        
        public static class IO
        {
            /// <summary>
            /// Jet Uploader installation folder structure part.
            /// </summary>
            public const string PRODUCT_FOLDER_NAME = "JetUploader";
            public const string COMPANY_FOLDER_NAME = "selviza";

            private const string EXTENSION_PREFIX = "atlas";

            /// <summary>
            /// These are compile-time concatenations, so this value is "atlastables", with no
            /// leading dot.
            /// </summary>
            public const string DATA_SOURCE_LIST_EXTENSION = EXTENSION_PREFIX + "tables";
            public const string SNIPPET_EXTENSION = EXTENSION_PREFIX + "snippet";
            public const string PROJECT_EXTENSION = EXTENSION_PREFIX + "presentaton";
            public const string DB_DESIGNER_EXTENSION = EXTENSION_PREFIX + "dbproj";
        }

        /// <summary>
        /// License configuration for license pool
        /// </summary>
        public static class LicensePool
        {
            public const string LICENSE_POOL_NODE = "LicensePool";
            public const string DESIGNER_NAMED_USER_NODE = "DesignerNamedUser";
            public const string DESIGNER_CONCURRENT_NODE = "DesignerConcurrent";
            public const string STANDARD_NAMED_USER_NODE = "StandardNamedUser";
            public const string STANDARD_CONCURRENT_NODE = "StandardConcurrent";
            public const string DYNAMICS_AX_NODE = "DynamicsAx";
            public const string ODATA_NODE = "OData";
            public const string CONCURRENT_LIMIT = "ConcurrentLimit";
            public const string LICENSE_NODE = "License";
            public const string LICENSE_KEY_ATTRIBUTE = "Key";
            public const string LICENSE_TYPE_ATTRIBUTE = "LicenseType";
            public const string DISABLE_UPLOAD_ATTRIBUTE = "DisableUpload";
            public const string DISABLE_AUTOMATION_ATTRIBUTE = "DisableAutomation";
        }
    }

    /// <summary>
    /// Constants for regex patterns and formats
    /// </summary>
    public static class FormulaConstants
    {
        /// <summary>
        /// The group names are declared before the patterns that embed them, because static fields
        /// initialize in textual order. If a pattern came first, it would be formatted with a null
        /// group name.
        /// </summary>
        public static string COLUMN_REGEX_GROUP = "index";
        /// <summary>
        /// Matches a column reference such as "[C12]" and captures "12" in the "index" group.
        /// COLUMN_FORMAT writes the same form.
        /// </summary>
        public static string COLUMN_REGEX_PATTERN = String.Format(@"\[C(?<{0}>\d+)\]", COLUMN_REGEX_GROUP);
        public static string COLUMN_FORMAT = "[C{0}]";

        public static string HYPERLINK_LABEL_REGEX_GROUP = "label";
        public static string HYPERLINK_URL_REGEX_GROUP = "urls";
        /// <summary>
        /// The lazy label group stops at the first "%%%", and the URL takes the rest of the string.
        /// For example, "a%%%b%%%c" gives label "a" and URL "b%%%c". Since "." does not match a
        /// line break, a line break inside either part prevents a match.
        /// </summary>
        public static string HYPERLINK_REGEX_PATTERN = String.Format(@"^(?<{0}>.*?)%%%(?<{1}>.*?)$", HYPERLINK_LABEL_REGEX_GROUP,HYPERLINK_URL_REGEX_GROUP);

        private static System.Text.RegularExpressions.Regex HyperlinkRegex = new System.Text.RegularExpressions.Regex(HYPERLINK_REGEX_PATTERN, System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace);

        public static bool IsHyperlink(string text)
        {
            // A null text is checked as an empty string, which contains no "%%%" and so returns
            // false.
            return HyperlinkRegex.IsMatch(text ?? String.Empty);
        }

        public static HyperlinkData MatchHyperlink(string text)
        {
            // Stays HyperlinkData.Empty for null or non-matching text. A match such as plain "%%%"
            // yields empty Label and Url but still reports IsEmpty false.
            HyperlinkData hyperlinkData = HyperlinkData.Empty;
            if (text != null)
            {
                var match = HyperlinkRegex.Match(text);
                if (match.Success)
                {
                    hyperlinkData = new HyperlinkData
                    {
                        Label = match.Groups[HYPERLINK_LABEL_REGEX_GROUP].Value,
                        Url = match.Groups[HYPERLINK_URL_REGEX_GROUP].Value
                    };
                }
            }

            return hyperlinkData;
        }

        public static string GetHyperlinkLabel(string text)
        {
            if (text != null)
            {
                var match= HyperlinkRegex.Match(text);
                if (match.Success)
                {
                    return match.Groups[HYPERLINK_LABEL_REGEX_GROUP].Value;
                }
            }

            // Text that is null or not a hyperlink is returned unchanged, so this method also
            // works on plain labels.
            return text;
        }

        public static bool IsHyperlinkFormatColumn(Common.PCL.Query.Column column)
        {
            // Any column that is not a FormatColumn, including null, gives false here.
            var formatColumn = column as Common.PCL.Query.FormatColumn;
            return formatColumn != null && IsHyperlink(formatColumn.Formula);
        }

        public static string GenerateHyperlinkData(object label, string url)
        {
            // This is the inverse of MatchHyperlink only when the label contains no "%%%". A null
            // label becomes an empty string. Example: label 5 and URL "x" give "5%%%x".
            return label + "%%%" + url;
        }
    }

    public struct HyperlinkData
    {
        public string Label { get; set; }
        public string Url { get; set; }

        private bool _isEmpty;

        public bool IsEmpty => _isEmpty;

        /// <summary>
        /// Only this instance has _isEmpty set. A default(HyperlinkData) or any newly built value
        /// reports IsEmpty false, so test IsEmpty, not the field contents.
        /// </summary>
        public static HyperlinkData Empty = new HyperlinkData { _isEmpty = true };
    }
}
