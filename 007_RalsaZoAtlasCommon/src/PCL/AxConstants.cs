using System;

namespace RalsaZo.Atlas.Common.PCL
{
    /// <summary>
    /// Holds the constants for relating to all objects relating to a specific AX object.
    /// E.g. AxTable contains all constants relevant to dealing with a AX Table object
    /// </summary>
    public static class AxConstants
    {
        /// <summary>
        /// DataAreaId field of every AX Table. This is a constant 'DataAreaId' 
        /// </summary>
        public const string DATA_AREA_ID = "DataAreaId";
        /// <summary>
        /// AX DataArea Table Key
        /// </summary>
        public const string DATA_AREA_TABLE = "DataArea";

        public const string REC_ID = "RecId";

        /// <summary>
        /// This class holds all the constants relevant to dealing with a AX NumberSequence object
        /// </summary>
        public static class NumberSequence
        {
            /// <summary>
            /// These table and field names are passed to AX as strings, so a misspelling shows up
            /// only at run time.
            /// </summary>
            public const string AX_NUMBER_SEQUENCE_TABLE = "NumberSequenceTable";

            public const string AX_SHARED_DATAAREA_ID = "Shared";

            /// <summary>
            /// Holds the same text as DATA_AREA_TABLE, but the two are separate constants and can
            /// change independently.
            /// </summary>
            public const string DATA_AREA_FIELD = "DataArea";

            public const string NUMBERSEQUENCE_FIELD = "NumberSequence";

            public const string AX_NUMBER_SEQUENCE_TABLE_SCOPE = "NumberSequenceScope";

            /// <summary>
            /// Holds the same text as AX_NUMBER_SEQUENCE_TABLE_SCOPE, but the two are kept
            /// separate.
            /// </summary>
            public const string NUMBERSEQUENCE_SCOPE_FIELD = "NumberSequenceScope";

            /// <summary>
            /// Static method call connecting to AX to get the next number sequence
            /// </summary>
            public const string NEW_GET_NUM_FROM_ID = "newGetNumFromId";

            /// <summary>
            /// Method param name, found by doing GetNum and viewing the Parm [in/out] intef
            /// </summary>
            public const string NUM = "num";

        }

        /// <summary>
        /// The _LABEL values are not field names and are not used in any of the keys built below.
        /// </summary>
        public static class AxDateInterval
        {
            /// <summary>Main date interval used on financial reports.</summary>
            public const string LEDGER_PERIOD_CODE = "LedgerPeriodCode";

            /// <summary>This is the main code, can only be selected this from a few of the fins reports!?</summary>
            public const string CODE_FIELD_NAME = "Code";
            public const string TXT_FIELD_NAME = "Txt";
            public const string FROM_DATE_FIELD_NAME = "FromDate";
            public const string FROM_DATE_LABEL = "From Date";
            public const string TO_DATE_FIELD_NAME = "ToDate";
            public const string TO_DATE_LABEL = "To Date";

            /// <summary>
            /// Assigned once in the static constructor, before the class is first used;
            /// CreateDataSourceKey and CreateFieldKey must already work at that point.
            /// </summary>
            public static readonly string CODE_FIELD_KEY;
            public static readonly string FROM_DATE_KEY;
            public static readonly string TO_DATE_KEY;
            public static readonly string TXT_KEY;

            static AxDateInterval()
            {
                // Built first because every field key below is derived from it.
                string tableKey = Constants.CreateDataSourceKey(DataSourceType.Table, LEDGER_PERIOD_CODE);
                CODE_FIELD_KEY = Constants.CreateFieldKey(tableKey, CODE_FIELD_NAME);
                FROM_DATE_KEY = Constants.CreateFieldKey(tableKey, FROM_DATE_FIELD_NAME);
                TO_DATE_KEY = Constants.CreateFieldKey(tableKey, TO_DATE_FIELD_NAME);
                TXT_KEY = Constants.CreateFieldKey(tableKey, TXT_FIELD_NAME);
            }
        }

        /// <summary>
        /// Holds constants for the LedgerCalendar table 
        /// </summary>
        public static class AxLedgerPeriod
        {
            /// <summary>
            /// Member order is the column order of Labels. Adding a member means adding a column at
            /// that same position in both rows.
            /// </summary>
            private enum LedgerLabels { LedgerPeriod, PeriodStart, PeriodEnd, Commentaries, PeriodCode, PeriodCodeNormal, PeriodStartKey, PeriodEndKey, CommentariesKey, }

            /// <summary>
            /// A string of the ledger 
            /// </summary>
            public const string LEDGER_PERIOD_AX4_2009 = "LedgerPeriod";

            /// <summary>
            /// The row is the platform's numeric value and the column is the label. Any platform
            /// value other than 0 or 1 throws IndexOutOfRangeException.
            /// </summary>
            public static string LedgerPeriod(DataPlatform dataPlatform) => Labels[(int)dataPlatform, (int)LedgerLabels.LedgerPeriod];
            private static string LEDGER_PERIOD_AX2012 = "FiscalCalendarPeriod";

            public const string PERIOD_START_AX4_2009 = "PeriodStart";
            public const string PERIOD_END_AX4_2009 = "PeriodEnd";
            public const string COMMENTARIES_AX4_2009 = "Commentaries";

            /// <summary>
            /// Uses the same lookup: Periodstart(p) reads Labels[p, 1], so row 1 gives "StartDate".
            /// </summary>
            public static string Periodstart (DataPlatform dataPlatform) => Labels[(int)dataPlatform, (int)LedgerLabels.PeriodStart];
            public static string PeriodEnd (DataPlatform dataPlatform) => Labels[(int)dataPlatform, (int)LedgerLabels.PeriodEnd];
            public static string Commentaries (DataPlatform dataPlatform) => Labels[(int)dataPlatform, (int)LedgerLabels.Commentaries];
            private static string PERIOD_START_AX2012 = "StartDate";
            private static string PERIOD_END_AX2012 = "EndDate";
            private static string COMMENTARIES_AX2012 = "Description";
            /// <summary>
            /// These keys are the same strings that fill row 0, columns 6 to 8, of Labels.
            /// </summary>
            public static readonly string PERIOD_START_KEY_AX4_2009 = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, LEDGER_PERIOD_AX4_2009), PERIOD_START_AX4_2009);
            public static readonly string PERIOD_END_KEY_AX4_2009 = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, LEDGER_PERIOD_AX4_2009), PERIOD_END_AX4_2009);
            public static readonly string COMMENTARIES_KEY_AX4_2009 = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, LEDGER_PERIOD_AX4_2009), COMMENTARIES_AX4_2009);

            /// <summary>
            /// An enum of the types of ledger period
            /// </summary>
            public const string PERIOD_CODE_AX4_2009 = "PeriodCode";

            /// <summary>
            /// 99.99999999% of the time, the selection will be 'Normal'
            /// </summary>
            public const string PERIOD_CODE_NORMAL_AX4_2009 = "Normal";

            public static string PeriodCode (DataPlatform dataPlatform) => Labels[(int)dataPlatform, (int)LedgerLabels.PeriodCode];
            public static string PeriodCodeNormal (DataPlatform dataPlatform) => Labels[(int)dataPlatform, (int)LedgerLabels.PeriodCodeNormal];
            public static string PeriodStartKey (DataPlatform dataPlatform) => Labels[(int)dataPlatform, (int)LedgerLabels.PeriodStartKey];
            public static string PeriodEndKey (DataPlatform dataPlatform) => Labels[(int)dataPlatform, (int)LedgerLabels.PeriodEndKey];
            public static string CommentariesKey (DataPlatform dataPlatform) => Labels[(int)dataPlatform, (int)LedgerLabels.CommentariesKey];
            private static string PERIOD_CODE_AX2012 = "Type";
            private static string PERIOD_CODE_NORMAL_AX2012 = "Operating";
            /// <summary>
            /// These depend on LEDGER_PERIOD_AX2012 and the 2012 field names. Static initialization
            /// has already set those because they come earlier in the file.
            /// </summary>
            private static readonly string PERIOD_START_KEY_AX2012 = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, LEDGER_PERIOD_AX2012), PERIOD_START_AX2012);
            private static readonly string PERIOD_END_KEY_AX2012 = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, LEDGER_PERIOD_AX2012), PERIOD_END_AX2012);
            private static readonly string COMMENTARIES_KEY_AX2012 = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, LEDGER_PERIOD_AX2012), COMMENTARIES_AX2012);

            /// <summary>
            /// Must stay below every non-const field it lists, because static fields initialize in
            /// textual order; moved higher, the 2012 entries and all the keys would be null. Row 0
            /// holds the AX4/2009 names and row 1 the AX2012 names, each in LedgerLabels order.
            /// </summary>
            private static readonly String[,] Labels =
            {
                {
                    LEDGER_PERIOD_AX4_2009,
                    PERIOD_START_AX4_2009,
                    PERIOD_END_AX4_2009,
                    COMMENTARIES_AX4_2009,
                    PERIOD_CODE_AX4_2009,
                    PERIOD_CODE_NORMAL_AX4_2009,
                    PERIOD_START_KEY_AX4_2009,
                    PERIOD_END_KEY_AX4_2009,
                    COMMENTARIES_KEY_AX4_2009,
                },
                {
                    LEDGER_PERIOD_AX2012,
                    PERIOD_START_AX2012,
                    PERIOD_END_AX2012,
                    COMMENTARIES_AX2012,
                    PERIOD_CODE_AX2012,
                    PERIOD_CODE_NORMAL_AX2012,
                    PERIOD_START_KEY_AX2012,
                    PERIOD_END_KEY_AX2012,
                    COMMENTARIES_KEY_AX2012,
                },
            };
        }

        /// <summary>
        /// Mostly used for creating usable typed AOT query objects from the AxHelper, reverse APIs and AxRpc services.
        /// Used where there is a need to call XPO AOT methods and need to pass in the Method Names as a string 
        /// The query system needs handles these methods in different ways, use the method name as they will be directly invoked from the AXAOT
        /// </summary>
        public static class AxMethodNameConstants
        {
            /// <summary>
            /// These values are sent as member names, so keep each one exactly as given,
            /// capitalisation included ("Name", "Next", "AddRange").
            /// </summary>
            public const string ENUM_NAME = "enumName";
            public const string TYPE_NAME = "typeName";
            public const string ALLOW_EDIT_ON_CREATE = "allowEditOnCreate";
            public const string ALLOW_EDIT = "allowEdit";
            public const string MANDATORY = "mandatory";
            /// <summary>Strings of named constants following the 'patten' Ax;as;get_Visible()</summary>
            public const string VISIBLE = "visible";
            public const string BASE_TYPE = "baseType";
            public const string ID = "id";
            public const string CURRENT = "current";
            public const string MOVE_NEXT = "moveNext";
            public const string IS_EXTENDED_FROM = "isExtendedFrom";
            public const string GET_ENUMERATOR = "getEnumerator";
            public const string FIND_NODE = "findNode";
            public const string AOT_GET_PROPERTIES = "AOTgetProperties";
            public const string TREE_NODE_NAME = "treeNodeName";

            public const string ADD_SORT_FIELD = "addSortField";
            /// <summary>
            /// The value is "addOrderByField", which differs from the constant's name.
            /// </summary>
            public const string ADD_ORDERED_BY_FIELD = "addOrderByField";
            public const string ADD_GROUP_BY_FIELD = "addGroupByField";

            public const string JOIN_MODE = "joinMode";
            public const string FETCH_MODE = "fetchMode";
            /// <summary>X++ Method name for getting the 'relations' node dictionary from DictTable, DictView and DictIndex</summary>
            public const string RELATIONS = "relations";
            /// <summary>X++ Method name for adding a relation/link, used for DictRelation's, must be called in the following order; AddLink(from, to): addLink(Tablenum(Ledger), fieldnum(Ledger, &lt;FK FieldName&gt;))</summary>
            public const string ADD_LINK = "AddLink";
            public const string AOT_GET_PROPERTY = "AOTgetProperty";
            public const string AOT_FIND_CHILD = "AOTfindChild";
            public const string AOT_CHILD_NODE_COUNT = "AOTChildNodeCount";
            public const string AOT_FIRST_CHILD = "AOTFirstChild";
            public const string APPL_OBJECT_ID = "applObjectId";
            public const string AOT_NEXT_SIBLING = "AOTnextSibling";
            public const string FIELD_NAME_TO_ID = "fieldName2Id";
            public const string ENUM_NAME_2_ID = "enumName2Id";
            public const string TABLE_NAME_TO_ID = "tableName2Id";
            public const string TABLE_NAME = "tableName";
            public const string TYPE_NAME_TO_ID = "typeName2Id";
            public const string SYMBOL_TO_VALUE = "symbol2Value";
            public const string VALUE_TO_NAME = "value2Name";
            public const string LABEL = "label";
            public const string HELP = "help";

            public const string EXTRACT_STRING = "extractString";
            public const string TABLE_NEXT = "tableNext";
            public const string IS_VIEW = "isView";
            public const string IS_MAP = "isMap";
            public const string NAME = "Name";
            public const string SEARCH_LABEL = "searchLabel";
            public const string ADD_DATA_SOURCE = "AddDataSource";
            public const string ADD_RANGE = "AddRange";

            public const string VALUE = "value";
            public const string ADD_FIELD = "addField";
            public const string ORDER_MODE = "orderMode";
            public const string FIELDS = "Fields";
            /// <summary>Type ID, a strange integer ID</summary>
            public const string TYPE_ID = "typeId";
            public const string EXTEND = "extend";
            /// <summary>EnumID, typically a string text value</summary>
            public const string ENUM_ID = "enumId";
            /// <summary>The is the PK to SysLabels table for the LabelLabel, an integer Id.</summary>
            public const string HELP_LABEL_ID = "helpLabelId";
            public const string LABEL_LABEL = "labelLabel";
            public const string LABEL_LABEL_ID = "labelLabelId";
            public const string GET = "get";
            public const string NEXT = "Next";
            public const string RESET = "reset";
            public const string SET_DEFAULT_COMPANY = "setDefaultCompany";
            public const string AOT_NAME = "AOTname";
            public const string CONFIGURATION_KEY_ID = "configurationKeyId";
            public const string CONFIGURATION_KEY_NAME = "configurationKeyName";
            public const string VALUES = "values";
            public const string INDEX_TO_NAME = "index2Name";
            public const string INDEX_TO_SYMBOL = "index2Symbol";
            public const string INDEX_TO_VALUE = "index2Value";
            public const string INDEX_TO_LABEL = "index2Label";
            public const string INDEX_TO_LABEL_ID = "index2LabelId";
            public const string INDEX_TO_CONFIGURATION_KEY = "index2ConfigurationKey";
            public const string ENUM_OBJECT = "enumObject";
            public const string PARM_NUMBER_SEQUENCE_CODE = "parmNumberSequenceCode";
            /// <summary>
            /// Same text as NumberSequence.NUM, but kept as a separate constant.
            /// </summary>
            public const string NUM = "num";
            public const string TEXT = "text";
            public const string CLEAR = "Clear";
            public const string ENABLE_POSITION_PAGING = "enablePositionPaging";
            public const string ADD_PAGE_RANGE = "addPageRange";
            public const string RIGHTS = "rights";
            public const string CHECK_ACCESSIBLE = "checkAccessible";
            public const string ALLOW_CROSS_COMPANY = "allowCrossCompany";
            public const string ADD_COMPANY_RANGE = "addCompanyRange";
            public const string LOAD_NAME_RELATION = "loadNameRelation";
            public const string ADD_RELATION = "addRelation";
            /// <summary>
            /// The value's word order, "isTypeTime", differs from the constant's name.
            /// </summary>
            public const string IS_TIME_TYPE = "isTypeTime";

            public const string FIELD_SIZE = "fieldSize";
            public const string NEW_TREE_NODE = "newTreeNode";

            public const string PRIMARY_INDEX = "primaryIndex";
            public const string INDEX_NAME = "indexName";

        }

        /// <summary>
        /// Holds all the constants for any AX custom types. E.g. AxDate
        /// </summary>
        public static class AxClassNameConstants
        {
            /// <summary>
            /// Class names passed as strings, so a misspelling fails only at run time.
            /// </summary>
            public const string DATE_2_STR = "date2str";
            public const string DICT_TABLE = "DictTable";
            public const string DICTIONARY = "Dictionary";
            public const string TREE_NODE = "TreeNode";
            public const string LABEL = "Label";
            public const string DICT_VIEW = "DictView";
            public const string DICT_FIELD = "DictField";
            public const string SYS_DICT_TABLE = "SysDictTable";
            public const string SYS_DICT_FIELD = "SysDictField";
            /// <summary>For AX4, SysDictType is just a 'DictType' for AX2009</summary>
            public const string SYS_DICT_TYPE = "SysDictType";
            /// <summary>For AX4, SysDictEnum is just a 'DictEnum' for AX2009</summary>
            public const string SYS_DICT_ENUM = "SysDictEnum";
            public const string DICT_ENUM = "DictEnum";
            public const string DICT_TYPE = "DictType";
            public const string LABEL_SEARCH = "Atlas40LabelSearch";
            public const string QUERY = "Query";
            public const string QUERY_RUN = "QueryRun";
            public const string NUMBER_SEQ = "NumberSeq";
            public const string INFO_LOG = "infoLog";
            public const string X_DATAAREA = "xDataArea";
            public const string GLOBAL = "Global";
            public const string DICT_RELATION = "DictRelation";
        }

        /// <summary>
        /// Holds the constants for all AX Tables that have the ValidTimeState properties.
        /// Used where legacy code is using the QueryProcessor class where we can't (easily) use the AX query system for non Ledger
        /// </summary>
        public static class AxTableOptionalFields
        {
            /// <summary>
            /// Table object ModifiedDateTime field name
            /// </summary>
            public const String MOD_DATETIME = "ModifiedDateTime";

            /// <summary>
            /// Table object ModifiedBy field name
            /// </summary>
            public const String MOD_BY = "ModifiedBy";

            /// <summary>
            /// Table object ModifiedTransactionId field name
            /// </summary>
            public const String MOD_TRANS_ID = "ModifiedTransactionId";

            /// <summary>
            /// Table object CreatedDateTime field name
            /// </summary>
            public const String CREATE_DATETIME = "CreatedDateTime";

            /// <summary>
            /// Table object CreatedBy field name
            /// </summary>
            public const String CREATE_BY = "CreatedBy";
        }
    }
}
