/*
 * Holds the user-interface text of the application as one mutable object, exposed through a lazily
 * created shared Instance but also constructible directly. Property initializers first set a few
 * fixed captions, then the constructor runs InitializeLable to give the other properties English
 * defaults. UpdateLabel hands the UILabel key list to a caller-supplied lookup and copies each
 * returned translation into the properties that use that key. Properties whose key is missing keep
 * their current text, and some are reset to fixed English text. It then raises a single
 * PropertyChanged with a null name so bound views reread everything; setting a property directly
 * raises no notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace RalsaZo.Atlas.Common.PCL
{
    /// <summary>
    /// Implements INotifyPropertyChanged only through NotifyUpdated, which fires once per
    /// UpdateLabel call. The auto-properties below have no change logic of their own. A view that
    /// binds to them sees new text only after UpdateLabel has finished, or after it rebinds.
    /// </summary>
    public class AtlasLabel : INotifyPropertyChanged
    {
        private string[] UILabel =  {"@LBL0", "@LBL1", "@LBL2", "@LBL3", "@LBL4", "@LBL5", "@LBL6",
                                     "@LBL7", "@LBL8", "@LBL9", "@LBL10", "@LBL11", "@LBL12", "@LBL13", "@LBL14", "@LBL15", "@LBL16",
                                     "@LBL17", "@LBL18", "@LBL19", "@LBL20", "@LBL21", "@LBL22", "@LBL23", "@LBL24", "@LBL25", "@LBL26",
                                     "@LBL27", "@LBL28", "@LBL31", "@LBL33", "@LBL35", "@LBL36", "@LBL40", "@LBL41", "@LBL42", "@LBL43",
                                     "@LBL44", "@LBL45", "@LBL46", "@LBL47", "@LBL48", "@LBL50", "@LBL51", "@LBL54", "@LBL56", "@LBL56",
                                     "@LBL57", "@LBL62", "@LBL68", "@LBL69", "@LBL71", "@LBL72", "@LBL74", "@LBL87", "@LBL88", "@LBL90",
                                     "@LBL91", "@LBL93", "@LBL95", "@LBL104", "@LBL105", "@LBL107", "@LBL108", "@LBL113", "@LBL114",
                                     "@LBL116", "@LBL117", "@LBL118", "@LBL119", "@LBL120", "@LBL120", "@LBL121", "@LBL123", "@LBL124",
                                     "@LBL125", "@LBL128", "@LBL129", "@LBL130", "@LBL131", "@LBL133", "@LBL134", "@LBL135", "@LBL136",
                                     "@LBL137", "@LBL138", "@LBL139", "@LBL140", "@LBL141", "@LBL142", "@LBL144", "@LBL145", "@LBL146", "@LBL147",
                                     "@LBL148", "@LBL149", "@LBL150", "@LBL151", "@LBL152", "@LBL155", "@LBL156", "@LBL157", "@LBL158",
                                     "@LBL159", "@LBL160", "@LBL161", "@LBL162", "@LBL164", "@LBL165", "@LBL167", "@LBL168", "@LBL169", "@LBL170",
                                     "@LBL171", "@LBL172", "@LBL173", "@LBL174", "@LBL175", "@LBL176", "@LBL177", "@LBL178", "@LBL179",
                                     "@LBL180", "@LBL182", "@LBL185", "@LBL186", "@LBL187", "@LBL188", "@LBL189", "@LBL190", "@LBL191",
                                     "@LBL192", "@LBL194", "@LBL195", "@LBL196", "@LBL197", "@LBL198", "@LBL199", "@LBL200", "@LBL201",
                                     "@LBL202", "@LBL204", "@LBL206", "@LBL207", "@LBL208", "@LBL209", "@LBL210", "@LBL211", "@LBL212",
                                     "@LBL213", "@LBL216", "@LBL217", "@LBL218", "@LBL219", "@LBL220", "@LBL221", "@LBL223", "@LBL224", "@LBL226" };

        /// <summary>
        /// This block of ribbon captions is set only by its property initializers; neither
        /// InitializeLable nor UpdateLabel assigns them. They therefore stay in English through
        /// every label update unless a caller writes to them directly, and such a write raises no
        /// PropertyChanged.
        /// </summary>
        public string RibbonRefreshReportsButton { get; set; } = "Refresh reports";
        public string RibbonRefreshCachesButton { get; set; } = "Refresh caches";
        public string RibbonRefreshFormulasUdfButton { get; set; } = "Refresh UDF formulas";
        public string RibbonRefreshFormulasNativeButton { get; set; } = "Refresh Native formulas";
        public string RibbonRefreshFormulasButton { get; set; } = "Refresh formulas";
        public string RebuildCacheShort { get; set; } = "Rebuild";
        public string RebuildCacheLong { get; set; } = "Rebuild cache";
        public string RibbonNewSnippets { get; set; } = "Snippets";
        public string DefaultFunctionInsertMethod { get; set; } = "Default formula insert method:";
        public string RibbonInspectorGroup { get; set; } = "Inspector";
        /// <summary>
        /// Get-only auto-properties can be given a value only by their initializer or a
        /// constructor, so these four titles are fixed for the life of the object. No lookup result
        /// can replace them.
        /// </summary>
        public string UdfToNativeTitle { get; } = "UDF to Native";
        public string NativeToUdfTitle { get; } = "Native to UDF";
        public string AllToUdfMtTitle { get; } = "All to UDF multithreaded";
        public string AllToUdfNonMtTitle { get; } = "All to UDF non-multithreaded";
        public string RibbonParametersButton { get; set; }
        public string RibbonLabelButton { get; set; } = "Label";
        /// <summary>
        /// These four descriptions are public fields, not properties, and neither label method
        /// assigns them. They keep their initializer text unless a caller overwrites them.
        /// </summary>
        public string UdfToNativeDescription = "Converts UDF to Native format";
        public string NativeToUdfDescription = "Converts Native to UDF format";
        public string AllToUdfMtDescription = "Converts UDF and Native formulas to UDF multithreaded";
        public string AllToUdfNonMtDescription = "Converts UDF and Native formulas to UDF non-multithreaded";

        /// <summary>
        /// Property initializers have already run when this body starts. InitializeLable then sets
        /// the English defaults, so a new object is fully populated before any UpdateLabel call.
        /// Every instance starts from the same English text, whether it comes from Instance or from
        /// a direct new.
        /// </summary>
        public AtlasLabel()
        {
            InitializeLable();
        }

        /// <summary>
        /// Backing store for Instance. It stays null until the first read of Instance, and nothing
        /// in this class resets it afterwards.
        /// </summary>
        private static AtlasLabel _instance;

        /// <summary>
        /// Returns the one object this class caches for shared use. Because the constructor is
        /// public, other code can still create separate AtlasLabel objects. UpdateLabel on such an
        /// object changes only that object, not the one returned here.
        /// </summary>
        public static AtlasLabel Instance
        {
            get
            {

                // The outer and inner tests check the same condition with nothing between them. In
                // effect the object is created on the first read, and every later read returns
                // that same object.
                if (_instance == null)
                {
                    if (_instance == null)
                    {
                        // Construction runs InitializeLable, so the shared object already carries
                        // English defaults the moment it is cached.
                        _instance = new AtlasLabel();
                    }
                }

                return _instance;
            }
        }
        /// <summary>
        /// Base word for the derived strings. UpdateLabel never assigns it; it only reads it to
        /// build Presentations, ThisPresentationOnly, ShareAcrossAllPresentations,
        /// AllPresentations, PresentationType, the two title messages and SelectPresentation. If a
        /// caller sets it to "Deck" before UpdateLabel, AllPresentations becomes "All Decks" and
        /// PresentationType becomes "Deck type".
        /// </summary>
        public string Presentation { get; set; }
        public string Page { get; set; }
        /// <summary>
        /// Plural formed by appending "s" to Presentation in both InitializeLable and UpdateLabel,
        /// for example "Presentation" gives "Presentations". It is not read from the lookup.
        /// </summary>
        public string Presentations { get; set; }
        public string PresentationColon { get; set; }
        public string PresentationeMenu { get; set; }
        public string FileMenu { get; set; }
        public string PageMenu { get; set; }
        public string ViewMenu { get; set; }
        public string HelpMenu { get; set; }
        public string SaveMenu { get; set; }
        public string DuplicatePresentationMenu { get; set; }
        public string PublishMenu { get; set; }
        public string ExitMenu { get; set; }
        public string ShowGridLinesMenu { get; set; }
        public string SnapToGridMenu { get; set; }
        public string ShowItemHeaderMenu { get; set; }
        public string ShowRulerMenu { get; set; }
        public string NewPresentation { get; set; }
        public string LoadPresentation { get; set; }
        public string WorkspaceLabel { get; set; }
        public string ThisPresentationOnly { get; set; }
        public string ShareAcrossAllPresentations { get; set; }
        public string AllPresentations { get; set; }
        public string ViewAllPrresentations { get; set; }
        public string CloseAndSave { get; set; }
        public string CloseAndDiscardChange { get; set; }
        public string CreateToVersion { get; set; }
        public string RevertToVersion { get; set; }
        public string ManageVersions { get; set; }
        public string NewPageCommand { get; set; }
        public string Rename { get; set; }
        public string Delete { get; set; }
        public string Close { get; set; }
        public string CopyTo { get; set; }
        public string ExportPages { get; set; }
        public string DeletePresentation { get; set; }
        public string RenamePresentation { get; set; }
        public string None { get; set; }
        public string PresentationType { get; set; }
        public string DateModified { get; set; }
        public string DateCreated { get; set; }
        /// <summary>
        /// A composite format string with one placeholder that is not filled in this class. For
        /// example string.Format(FileNameContainsInvalidCharactersFormat, "a:b") yields "'a:b'
        /// contains invalid characters".
        /// </summary>
        public string FileNameContainsInvalidCharactersFormat { get; set; }
        public string PresentationTitleCannotByEmpty { get; set; }
        public string PresentationTitleInvalidCharacters { get; set; }
        public string PresentationTitleAlreadyExists { get; set; }
        public string PresentationName { get; set; }
        public string ImportPages { get; set; }
        public string DuplicateEllipsis { get; set; }
        public string ManageDataSourcesMenu { get; set; }
        public string ShowSystemNamesMenu { get; set; }
        public string Open { get; set; }
        public string Save { get; set; }
        public string AllTables { get; set; }
        public string FixDataSource { get; set; }
        public string OneOrMoreInvalidDataSources { get; set; }
        public string ManageDataSources { get; set; }
        public string DataSourcesInDocument { get; set; }
        public string FindFirstDataSources { get; set; }
        public string FirstDataSourcesInDocument { get; set; }
        public string ManageWorkspacesEllipsis { get; set; }
        public string ManageWorkspaces { get; set; }
        public string BrowseEllipsis { get; set; }
        public string Browse { get; set; }
        public string Duplicate { get; set; }
        /// <summary>
        /// Always derived from Delete plus "...", in both label methods. It has no key of its own,
        /// so it follows whatever text Delete holds at the moment it is assigned.
        /// </summary>
        public string DeleteEllipsis { get; set; }
        public string Title { get; set; }
        public string Snippets { get; set; }
        public string NewWorkspace { get; set; }
        public string SelectPresentation { get; set; }
        public string SaveAsMenu { get; set; }
        public string AddATitleAboveYourPageElement { get; set; }
        public string InspectorEllipsis { get; set; }
        public string Refresh { get; set; }
        public string DataInspector { get; set; }
        public string Data { get; set; }
        public string Filter { get; set; }
        public string Filters { get; set; }
        public string Update { get; set; }
        public string Insert { get; set; }
        public string StyleInspector { get; set; }
        public string Style { get; set; }
        public string SaveSnippetToolTip { get; set; }
        public string Replace { get; set; }
        public string Next { get; set; }
        public string ToolBox { get; set; }
        public string NewElement { get; set; }
        public string Table { get; set; }
        public string DataSource { get; set; }
        public string Fields { get; set; }
        public string Cache { get; set; }
        public string Merge { get; set; }
        public string Parameters { get; set; }
        public string RefreshAll { get; set; }
        public string Usages { get; set; }
        public string Import { get; set; }
        public string Cancel { get; set; }
        public string BrowseSnippetButtonToolTip { get; set; }
        public string ImportSnippet { get; set; }
        public string ExistingSnippets { get; set; }
        public string Workspace { get; set; }
        public string SelectAFolder { get; set; }
        public string CreateANewFolder { get; set; }
        public string SnippetName { get; set; }
        public string PassThroughFilter { get; set; }
        public string NoMatrixValueColumnPlaceholder { get; set; }
        public string NoMatrixTopColumnPlaceholder { get; set; }
        public string MatrixAggregatedColumns { get; set; }
        public string MatrixTopColumns { get; set; }
        public string NoMatrixSideColumnPlaceholder { get; set; }
        public string MatrixSideColumns { get; set; }
        public string ReportColumns { get; set; }
        public string GroupBy { get; set; }
        public string NoGroupByPlaceholder { get; set; }
        public string NoOutputColumnPlaceholder { get; set; }
        public string FormatColon { get; set; }
        public string SortColon { get; set; }
        public string AggregationColon { get; set; }
        public string TotalAggregationColon { get; set; }
        public string TotalUpToGroupColon { get; set; }
        public string TotalColumnColon { get; set; }
        public string TotalRowColon { get; set; }
        public string TotalColon { get; set; }
        public string DesignChangesAtRuntime { get; set; }
        public string GroupingOptions { get; set; }
        public string ShowHeaders { get; set; }
        public string Revalidate { get; set; }
        public string PickValuesFromDocument { get; set; }
        public string LookupFieldValuesOnServer { get; set; }
        public string Source { get; set; }
        public string MainTable { get; set; }
        public string Remove { get; set; }
        public string PickMenuEllipsis { get; set; }
        public string MergeData { get; set; }
        public string CalculationColumn { get; set; }
        public string SaveSnippet { get; set; }
        public string AlsoIncludeUploadQueries { get; set; }
        public string Select { get; set; }
        public string SelectAContentToPreviewItsData { get; set; }
        public string InUse { get; set; }
        public string ReplaceExisting { get; set; }
        public string ColumnColon { get; set; }
        public string SelectFromLibrary { get; set; }
        public string Apply { get; set; }
        public string Design { get; set; }
        public string AddNew { get; set; }
        public string SelectUploadTemplate { get; set; }
        public string SplitByColumn { get; set; }
        public string SkipIfNoData { get; set; }
        public string RefreshesTheDocument { get; set; }
        public string MessageToDisplay { get; set; }
        public string ControlName { get; set; }
        public string TextToInsert { get; set; }
        public string AddStep { get; set; }
        public string SetText { get; set; }
        public string Display { get; set; }
        public string ControlNameColon { get; set; }
        public string TextColon { get; set; }
        public string MessageColon { get; set; }
        public string MenuPropertiesEllipsis { get; set; }
        public string MenuInspectEllipsis { get; set; }
        public string BatchTitle { get; set; }
        public object Instruction { get; set; }
        public string Instructions { get; set; }
        public string BatchSequence { get; set; }
        public string RunBatch { get; set; }
        public string Resume { get; set; }
        public string Skip { get; set; }
        public string Reset { get; set; }
        public string Details { get; set; }
        public string WrapText { get; set; }
        public string BatchSeuenceToolTip { get; set; }
        public string BatchTasksTitle { get; set; }
        public string InstructionsForTheBatchTask { get; set; }
        public string InspectBatchTask { get; set; }
        public string ShowMoreDetails { get; set; }
        public string ShowFewerDetails { get; set; }
        public string ExpandCollapseDetails { get; set; }
        public string HidesHorizontalScrollBarAndWrapText { get; set; }
        public string SelectTemplate { get; set; }
        public string UploadProperties { get; set; }
        public string CacheHelpText { get; set; }
        public string NewCache { get; set; }
        public string XAxis { get; set; }
        public string YAxis { get; set; }
        public string ChangeStyle { get; set; }
        public string DocumentCaches { get; set; }
        public string FromAnAtlasDatasource { get; set; }
        public string Local { get; set; }
        public string RemoveFromList { get; set; }
        public string SearchInServer { get; set; }
        public string AddToList { get; set; }
        public string BrowseTableHelpText { get; set; }
        public string ShowAllFields { get; set; }
        public string Relations { get; set; }
        public string Properties { get; set; }
        public string AllowMultipleSelection { get; set; }
        public string Ellipsis { get; set; }
        public string Clear { get; set; }
        public string Order { get; set; }
        public string Aggregation { get; set; }
        public string DateRounding { get; set; }
        public string ColumnName { get; set; }
        public string Create { get; set; }
        public string Calculation { get; set; }
        public string ColumnTitle { get; set; }
        public string Unsupported { get; set; }
        public string RunningBalanceOn { get; set; }
        public string PercentageOn { get; set; }
        public string AddMoreFromEllipsis { get; set; }
        public string CalculatedColumns { get; set; }
        public string PlusAddMoreEllipsis { get; set; }
        public string ColourPalette { get; set; }
        public string Legend { get; set; }
        public string AxisGrid { get; set; }
        public string Formula { get; set; }
        public string NumberOfDecimals { get; set; }
        public string ThousandsSeparator { get; set; }
        public string InvertSign { get; set; }
        public string Columns { get; set; }
        public string Type { get; set; }
        public string AllowUserChanges { get; set; }
        public string Interactive { get; set; }
        public string DataType { get; set; }
        public string ParametersPaneHelpText { get; set; }
        public string AddMissingReferences { get; set; }
        public string NewParameterToolTip { get; set; }
        public string DataRefreshOptions { get; set; }
        public string ExcludeFromRefresh { get; set; }
        public string ManualRefreshOnly { get; set; }
        public string RefreshOnDocumentOpen { get; set; }
        public string Limitrecords { get; set; }
        public string Manualribbonrefresh { get; set; }
        public string Unsupporteduploadtype { get; set; }
        public string NumberSequence { get; set; }
        public string NameColon { get; set; }
        public string Voucher { get; set; }
        public string UploadValueColon { get; set; }
        public string AutoIncrementDate { get; set; }
        public string ByColon { get; set; }
        public string StartValue { get; set; }
        public string NumberOfColumnsColon { get; set; }
        public string DocumentDataSource { get; set; }
        public string RibbonNewButton { get; set; }
        public string RibbonDataInspectorButton { get; set; }
        public string RibbonFilterButton { get; set; }
        public string RibbonStyleInspectorButton { get; set; }
        public string RibbonInsertGroup { get; set; }
        public string RibbonCacheButton { get; set; }
        public string RibbonNavigateButton { get; set; }
        public string RibbonRefreshButton { get; set; }
        public string RibbonToolsButton { get; set; }
        public string RibbonHelpButton { get; set; }
        public string RibbonAboutButton { get; set; }
        public string RibbonShowSystemNameButton { get; set; }
        public string RibbonUploadButton { get; set; }
        public string RibbonBatchButton { get; set; }
        public string RibbonActionGroup { get; set; }
        public string RibbonPropertiesGroup { get; set; }
        public string RibbonHelpGroup { get; set; }
        public string SingleCellValue { get; set; }
        public string SingleCellText { get; set; }
        public string SingleCellLookup { get; set; }
        public string SingleCellField { get; set; }
        public string SingleCellList { get; set; }
        public string SingleCellSummary { get; set; }
        public string Ascending { get; set; }
        public string Descending { get; set; }
        public string SearchFor { get; set; }
        public string Search { get; set; }
        public string Mandatory { get; set; }
        public string Missing { get; set; }
        public string RemoveField { get; set; }
        public string DisableValidation { get; set; }
        public string SkipZero { get; set; }
        public string Unique { get; set; }
        public string Visible { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        public string Elapsed { get; set; }
        public string Average { get; set; }
        public string Count { get; set; }
        public string Database { get; set; }
        public string Maximum { get; set; }
        public string Minimum { get; set; }
        public string MultipleFieldSum { get; set; }
        public string Sum { get; set; }
        public string Day { get; set; }
        public string LedgerPeriod { get; set; }
        public string Month { get; set; }
        public string Quarter { get; set; }
        public string Week { get; set; }
        public string Year { get; set; }
        public string CalculationExpression { get; set; }
        public string Rank { get; set; }
        public string Grid { get; set; }
        public string Tabular { get; set; }
        public string SourceField { get; set; }
        public string TargetTable { get; set; }
        public string TargetField { get; set; }
        public string JoinsTo { get; set; }
        public string Join { get; set; }
        public string Fetch { get; set; }
        /// <summary>
        /// A format with two placeholders, set only by InitializeLable. For example
        /// string.Format(SearchResultsFormat, 3, "tax") gives "3 result(s) matching 'tax'".
        /// </summary>
        public string SearchResultsFormat { get; set; }
        public string RelationName { get; set; }
        public string Upload { get; set; }
        public string BatchProcessing { get; set; }
        public string UploadType { get; set; }
        public string UploadAppend { get; set; }
        public string UploadUpdate { get; set; }
        public string UploadFindNReplace { get; set; }
        public string UploadJournalUpload { get; set; }
        public string UploadBatch { get; set; }
        public string UploadTemplates { get; set; }
        public string JournalHeader { get; set; }
        public string JournalLine { get; set; }
        public string FieldType { get; set; }
        public string Disable { get; set; }
        public string TableMethod { get; set; }
        public string Value { get; set; }
        public string Incremental { get; set; }
        public string Parent { get; set; }
        public string ReferenceField { get; set; }
        public string Child { get; set; }
        public string MultiColumn { get; set; }
        public string Map { get; set; }
        public string ParentFieldList { get; set; }
        public string ChildFieldList { get; set; }
        public string Journal { get; set; }
        public string Append { get; set; }
        public string HeaderField { get; set; }
        public string LineTable { get; set; }
        public string HeaderTable { get; set; }
        public string LinesFields { get; set; }
        public string OnceOnly { get; set; }
        public string PerLine { get; set; }
        public string InConnectionWithBalance { get; set; }
        public string BatchProcressing { get; set; }
        public string SetAsDefaultThumbnail { get; set; }
        public string WorkspaceHomePage { get; set; }
        public string Layout { get; set; }
        public string PageOrientation { get; set; }
        public string NewPage { get; set; }
        public string PageName { get; set; }
        public string Desktop { get; set; }
        public string Phone { get; set; }
        public string Sidebar { get; set; }
        public string Tablet { get; set; }
        public string Portrait { get; set; }
        public string Landscape { get; set; }
        public string Devices { get; set; }
        public string DeviceHelpText { get; set; }
        public string Versions { get; set; }
        public string Export { get; set; }
        public string List { get; set; }
        public string Summary { get; set; }
        public string Matrix { get; set; }
        public string ColumnChart { get; set; }
        public string LineChart { get; set; }
        public string AreaChart { get; set; }
        public string PieChart { get; set; }
        public string ScatterChart { get; set; }
        public string LayoutColon { get; set; }
        public string PageSize { get; set; }
        public string Height { get; set; }
        public string Width { get; set; }
        public string ChartXAxisButtonToolTip { get; set; }
        public string ChartYAxisButtonToolTip { get; set; }
        public string PreviewUploadData { get; set; }
        public string NewEllipsis { get; set; }
        public string BasedOn { get; set; }
        /// <summary>
        /// A one-placeholder format set only by InitializeLable.
        /// string.Format(RelationForQueryFormat, "Q1") gives "Relation for query Q1".
        /// </summary>
        public string RelationForQueryFormat { get; set; }
        public string Files { get; set; }
        public string Image { get; set; }
        public string RichText { get; set; }
        public string PdfDocument { get; set; }
        public string CopySnippet { get; set; }
        public string PasteSnippet { get; set; }
        public string Batch { get; set; }
        public string Hidden { get; set; }
        public string RetainFullFormating { get; set; }
        public string RibbonRefreshSelectionButton { get; set; }
        public string Links { get; set; }
        public string LoadSnippetEllipsis { get; set; }
        public string ManageSnippetsEllipsis { get; set; }
        public string Name { get; set; }
        public string EditOptions { get; set; }
        public string OptionsTitle { get; set; }
        public string RetainsCacheIfExists { get; set; }

        /// <summary>
        /// Calls getLabels once with the UILabel keys and expects back a dictionary from key to
        /// display text. Each property then takes one of three paths. It takes the translation,
        /// sometimes with ":" or "..." appended, when its key is present. It keeps its current
        /// value when the key is missing. Or it is reset to fixed English text whatever the
        /// dictionary holds. A key present with a null value sets the property to null, and the
        /// formatted forms turn that null into an empty string, so the result is ":" or "...".
        /// </summary>
        public void UpdateLabel(Func<IList<string>, Dictionary<string, string>> getLabels)
        {


            // If getLabels throws, nothing has been assigned yet and the object keeps its previous
            // text. If it returns null, Page and Presentations are reassigned, and then the first
            // ContainsKey throws NullReferenceException before any other property changes. That
            // also skips NotifyUpdated. An empty dictionary is valid: conditional properties keep
            // their current text and the fixed ones are reset.
            var _l = getLabels(UILabel);

            // Several assignments in this method ignore the dictionary entirely, for example Page,
            // FileMenu, ExitMenu, CloseAndSave and many of the English-only captions below. Any
            // direct change a caller made to those properties is overwritten on every UpdateLabel
            // call.
            Page = "Page";
            // Uses Presentation as it stands now. Presentation is not updated from the dictionary,
            // so the plural tracks whatever InitializeLable or a caller last stored there.
            Presentations = Presentation + "s";
            // With "@LBL168" mapped to "Deck", the result is "Deck:", with no space after the
            // colon. Without the key, the previous text, "Presentation:" after construction, is
            // kept.
            PresentationColon = _l.ContainsKey("@LBL168") ? string.Format("{0}:", _l["@LBL168"]) : PresentationColon;
            PresentationeMenu = _l.ContainsKey("@LBL167") ? _l["@LBL167"] : PresentationeMenu;
            FileMenu = "_FILE";
            PageMenu = _l.ContainsKey("@LBL165") ? _l["@LBL165"] : PageMenu;
            ViewMenu = _l.ContainsKey("@LBL172") ? _l["@LBL172"] : ViewMenu;
            // "@LBL11" feeds HelpMenu here and also RibbonHelpGroup and RibbonHelpButton further
            // down. One translation therefore sets all three to the same text.
            HelpMenu = _l.ContainsKey("@LBL11") ? _l["@LBL11"] : HelpMenu;
            SaveMenu = _l.ContainsKey("@LBL178") ? _l["@LBL178"] : SaveMenu;
            DuplicatePresentationMenu = _l.ContainsKey("@LBL175") ? _l["@LBL175"] : DuplicatePresentationMenu;
            PublishMenu = _l.ContainsKey("@LBL176") ? _l["@LBL176"] : PublishMenu;
            ExitMenu = "E_xit";
            ShowGridLinesMenu = _l.ContainsKey("@LBL190") ? _l["@LBL190"] : ShowGridLinesMenu;
            SnapToGridMenu = "_Snap to grid";
            ShowItemHeaderMenu = _l.ContainsKey("@LBL191") ? _l["@LBL191"] : ShowItemHeaderMenu;
            ShowRulerMenu = _l.ContainsKey("@LBL182") ? _l["@LBL182"] : ShowRulerMenu;
            NewPresentation = _l.ContainsKey("@LBL173") ? _l["@LBL173"] : NewPresentation;
            LoadPresentation = _l.ContainsKey("@LBL174") ? _l["@LBL174"] : LoadPresentation;
            // Formats the "@LBL164" translation with a trailing colon, for example "Work" becomes
            // "Work:". If the key is missing, the current text stays, which after construction is
            // "Workspace: ".
            WorkspaceLabel = _l.ContainsKey("@LBL164") ? string.Format("{0}:", _l["@LBL164"]) : WorkspaceLabel;
            // These three lines and PresentationType, the two title messages and
            // SelectPresentation rebuild their text from Presentation on every call. They never
            // read the dictionary, so they stay in English except for the inserted word.
            ThisPresentationOnly = string.Format("This {0} only", Presentation);
            ShareAcrossAllPresentations = string.Format("Share across all {0}s", Presentation);
            AllPresentations = string.Format("All {0}s", Presentation);
            ViewAllPrresentations = _l.ContainsKey("@LBL195") ? _l["@LBL195"] : ViewAllPrresentations;
            CloseAndSave = "Save and Close";
            CloseAndDiscardChange = _l.ContainsKey("@LBL180") ? _l["@LBL180"] : CloseAndDiscardChange;
            CreateToVersion = _l.ContainsKey("@LBL185") ? _l["@LBL185"] : CreateToVersion;
            RevertToVersion = "Revert to Version...";
            ManageVersions = "Manage Versions...";
            // Shares "@LBL188" with NewPage further down. This one appends "...", so with the key
            // mapped to "Add page" NewPageCommand becomes "Add page..." and NewPage stays "Add
            // page".
            NewPageCommand = _l.ContainsKey("@LBL188") ? string.Format("{0}...", _l["@LBL188"]) : NewPageCommand;
            Rename = _l.ContainsKey("@LBL68") ? _l["@LBL68"] : Rename;
            // Assigned before DeleteEllipsis further down. That order lets the translated Delete
            // flow into DeleteEllipsis in the same call. If DeleteEllipsis were moved above this
            // line, it would pick up the value from before this call.
            Delete = _l.ContainsKey("@LBL177") ? _l["@LBL177"] : Delete;
            Close = "Close";
            CopyTo = _l.ContainsKey("@LBL189") ? string.Format("{0}...", _l["@LBL189"]) : CopyTo;
            ExportPages = _l.ContainsKey("@LBL186") ? _l["@LBL186"] : ExportPages;
            // Reuses "@LBL177" like Delete, and the next line reuses "@LBL68" like Rename. The
            // menu entries therefore match the plain command text when translated. Before
            // translation, though, RenamePresentation keeps its "Rename..." default.
            DeletePresentation = _l.ContainsKey("@LBL177") ? _l["@LBL177"] : DeletePresentation;
            RenamePresentation = _l.ContainsKey("@LBL68") ? _l["@LBL68"] : RenamePresentation;
            None = _l.ContainsKey("@LBL93") ? _l["@LBL93"] : None;
            PresentationType = string.Format("{0} type", Presentation);
            DateModified = "Date modified";
            DateCreated = _l.ContainsKey("@LBL207") ? _l["@LBL207"] : DateCreated;
            FileNameContainsInvalidCharactersFormat = "'{0}' contains invalid characters";
            PresentationTitleCannotByEmpty = string.Format("New {0} title cannot be empty", Presentation);
            PresentationTitleInvalidCharacters = "Title contains invalid characters";
            PresentationTitleAlreadyExists = string.Format("{0} with same title already exists", Presentation);
            PresentationName = "Presentation name";
            ImportPages = _l.ContainsKey("@LBL187") ? _l["@LBL187"] : ImportPages;
            // The "@LBL175" translation plus "...". Duplicate and DuplicatePresentationMenu read
            // the same key without the suffix, so the three stay consistent.
            DuplicateEllipsis = _l.ContainsKey("@LBL175") ? string.Format("{0}...", _l["@LBL175"]) : DuplicateEllipsis; ;
            ManageDataSourcesMenu = "Manage data sources...";
            ShowSystemNamesMenu = "Show system names";
            Open = _l.ContainsKey("@LBL40") ? _l["@LBL40"] : Open;
            Save = _l.ContainsKey("@LBL41") ? _l["@LBL41"] : Save;
            AllTables = _l.ContainsKey("@LBL47") ? _l["@LBL47"] : AllTables;
            FixDataSource = "Fix data source";
            OneOrMoreInvalidDataSources = "One or more data sources is invalid";
            ManageDataSources = "Manage data sources";
            DataSourcesInDocument = "Data sources in-use within the document";
            FindFirstDataSources = "Find first data source";
            FirstDataSourcesInDocument = "First data source in-use within the document";
            ManageWorkspaces = "Manage workspaces";
            BrowseEllipsis = _l.ContainsKey("@LBL44") ? _l["@LBL44"] : BrowseEllipsis;
            Browse = "Browse";
            Duplicate = _l.ContainsKey("@LBL175") ? _l["@LBL175"] : Duplicate;
            DeleteEllipsis = string.Format("{0}...", Delete);
            Title = _l.ContainsKey("@LBL31") ? _l["@LBL31"] : Title;
            Snippets = "Snippets";
            NewWorkspace = "New workspace: ";
            SelectPresentation = "Select " + Presentation;
            SaveAsMenu = _l.ContainsKey("@LBL179") ? _l["@LBL179"] : SaveAsMenu;
            AddATitleAboveYourPageElement = "Add a title above your page element";
            InspectorEllipsis = "Inspector...";
            // "@LBL8" also feeds RibbonRefreshButton further down, so both refresh captions take
            // the same translation.
            Refresh = _l.ContainsKey("@LBL8") ? _l["@LBL8"] : Refresh;
            DataInspector = "Data Inspector";
            Data = _l.ContainsKey("@LBL1") ? _l["@LBL1"] : Data;
            Filter = _l.ContainsKey("@LBL2") ? _l["@LBL2"] : Filter;
            Filters = _l.ContainsKey("@LBL54") ? _l["@LBL54"] : Filters;
            Update = _l.ContainsKey("@LBL104") ? _l["@LBL104"] : Update;
            Insert = _l.ContainsKey("@LBL4") ? _l["@LBL4"] : Insert;
            // "@LBL3" drives three properties: StyleInspector, Style and
            // RibbonStyleInspectorButton. After construction all three read "Style", and one
            // translation replaces them together.
            StyleInspector = _l.ContainsKey("@LBL3") ? _l["@LBL3"] : StyleInspector;
            Style = _l.ContainsKey("@LBL3") ? _l["@LBL3"] : Style;
            SaveSnippetToolTip = "Save the query as a snippet";
            Replace = "Replace";
            Next = _l.ContainsKey("@LBL28") ? _l["@LBL28"] : Next;
            ToolBox = _l.ContainsKey("@LBL19") ? _l["@LBL19"] : ToolBox;
            NewElement = _l.ContainsKey("@LBL17") ? _l["@LBL17"] : NewElement;
            Table = _l.ContainsKey("@LBL24") ? _l["@LBL24"] : Table;
            DataSource = _l.ContainsKey("@LBL33") ? _l["@LBL33"] : DataSource;
            Fields = _l.ContainsKey("@LBL23") ? _l["@LBL23"] : Fields;
            Cache = _l.ContainsKey("@LBL5") ? _l["@LBL5"] : Cache;
            Merge = "Merge";
            Parameters = _l.ContainsKey("@LBL6") ? _l["@LBL6"] : Parameters;
            RefreshAll = "Refresh all";
            Usages = "Usages";
            Import = "Import";
            Cancel = _l.ContainsKey("@LBL200") ? _l["@LBL200"] : Cancel;
            BrowseSnippetButtonToolTip = "Browse for snippet";
            ImportSnippet = "Import Snippet";
            ExistingSnippets = "Existing snippets";
            Workspace = "Workspace";
            SelectAFolder = "Select a folder";
            CreateANewFolder = "Create a new folder...";
            SnippetName = "Snippet name";
            PassThroughFilter = "Pass through filter as text";
            NoMatrixValueColumnPlaceholder = "No aggregation";
            NoMatrixTopColumnPlaceholder = "No column hierarchies added";
            // "@LBL69" feeds MatrixAggregatedColumns, AggregationColon and Aggregation. Only
            // AggregationColon adds a suffix, so "Sum up" gives "Sum up:" there and plain "Sum up"
            // in the other two.
            MatrixAggregatedColumns = _l.ContainsKey("@LBL69") ? _l["@LBL69"] : MatrixAggregatedColumns;
            MatrixTopColumns = "Column Hierarchy";
            NoMatrixSideColumnPlaceholder = "No row hierarchies added";
            MatrixSideColumns = "Row Hierarchy";
            // "@LBL120" is the source for ReportColumns, with "Report Columns" kept when the key
            // is absent.
            ReportColumns = _l.ContainsKey("@LBL120") ? _l["@LBL120"] : ReportColumns;
            GroupBy = _l.ContainsKey("@LBL119") ? _l["@LBL119"] : GroupBy;
            NoGroupByPlaceholder = "No groupings added";
            NoOutputColumnPlaceholder = "No output columns added";
            FormatColon = "Format: ";
            SortColon = "Sort: ";
            AggregationColon = _l.ContainsKey("@LBL69") ? string.Format("{0}:", _l["@LBL69"]) : AggregationColon;
            TotalAggregationColon = "Total aggregation: ";
            TotalUpToGroupColon = "Total up to group: ";
            TotalColumnColon = "Total column: ";
            TotalRowColon = "Total row: ";
            TotalColon = "Total: ";
            DesignChangesAtRuntime = "Design changes at runtime";
            GroupingOptions = _l.ContainsKey("@LBL124") ? _l["@LBL124"] : GroupingOptions;
            ShowHeaders = "Show headers";
            Revalidate = "Revalidate";
            PickValuesFromDocument = "Pick values from document";
            LookupFieldValuesOnServer = "Lookup field values on server";
            Source = _l.ContainsKey("@LBL72") ? _l["@LBL72"] : Source;
            MainTable = "Main Table";
            Remove = "Remove";
            PickMenuEllipsis = "_Pick...";
            MergeData = "Merge Data";
            CalculationColumn = _l.ContainsKey("@LBL74") ? _l["@LBL74"] : CalculationColumn;
            SaveSnippet = "Save Snippet";
            AlsoIncludeUploadQueries = "Also include upload queries";
            Select = "Select";
            SelectAContentToPreviewItsData = "Select a content to preview its data";
            InUse = "In Use";
            ReplaceExisting = "Replace existing";
            ColumnColon = "Column: ";
            SelectFromLibrary = "Select from library";
            Apply = _l.ContainsKey("@LBL208") ? _l["@LBL208"] : Apply;
            Design = "Design";
            AddNew = "Add New";
            SelectUploadTemplate = "Select Upload Template";
            SplitByColumn = "Split by column";
            SkipIfNoData = "Skip if no data";
            RefreshesTheDocument = "Refreshes the document";
            MessageToDisplay = "Message to display";
            ControlName = "Control name";
            TextToInsert = "Text to insert";
            AddStep = _l.ContainsKey("@LBL162") ? _l["@LBL162"] : AddStep;
            SetText = "Set Text";
            Display = "Display";
            ControlNameColon = "Control name:";
            TextColon = "Text:";
            MessageColon = "Message:";
            MenuPropertiesEllipsis = "_Properties...";
            MenuInspectEllipsis = "_Inspect...";
            BatchTitle = "Batch Title";
            // Fills the object-typed Instruction with the string from "@LBL158" when present.
            // Otherwise it keeps whatever object it already holds.
            Instruction = _l.ContainsKey("@LBL158") ? _l["@LBL158"] : Instruction;
            Instructions = _l.ContainsKey("@LBL159") ? _l["@LBL159"] : Instructions;
            BatchSequence = _l.ContainsKey("@LBL160") ? _l["@LBL160"] : BatchSequence;
            RunBatch = "Run Batch";
            Resume = "Resume";
            Skip = "Skip";
            Reset = "Reset";
            Details = "Details";
            WrapText = "Wrap text";
            // The tooltip for the batch sequence comes from "@LBL161". After construction it reads
            // "Edit" until a translation arrives.
            BatchSeuenceToolTip = _l.ContainsKey("@LBL161") ? _l["@LBL161"] : BatchSeuenceToolTip; ;
            BatchTasksTitle = "Batch task's title";
            InstructionsForTheBatchTask = "Instructions/description for the batch task";
            InspectBatchTask = "Inspect batch task";
            ShowMoreDetails = "Show more details";
            ShowFewerDetails = "Show fewer details";
            ExpandCollapseDetails = "Expand/collapse details";
            HidesHorizontalScrollBarAndWrapText = "Hides the horizontal scroll bar and wrap text";
            SelectTemplate = "Select template";
            UploadProperties = "Upload properties";
            CacheHelpText = "In-memory result sets are used to reduce data traffic between the server and you";
            NewCache = "New cache";
            XAxis = _l.ContainsKey("@LBL221") ? _l["@LBL221"] : XAxis;
            YAxis = _l.ContainsKey("@LBL220") ? _l["@LBL220"] : YAxis;
            ChangeStyle = _l.ContainsKey("@LBL224") ? _l["@LBL224"] : ChangeStyle;
            DocumentCaches = "Document caches";
            FromAnAtlasDatasource = _l.ContainsKey("@LBL35") ? _l["@LBL35"] : FromAnAtlasDatasource;
            Local = "Local";
            RemoveFromList = _l.ContainsKey("@LBL45") ? _l["@LBL45"] : RemoveFromList;
            SearchInServer = "Search in server";
            AddToList = _l.ContainsKey("@LBL46") ? _l["@LBL46"] : AddToList;
            BrowseTableHelpText = "View All / Data Sample";
            ShowAllFields = _l.ContainsKey("@LBL50") ? _l["@LBL50"] : ShowAllFields;
            Relations = _l.ContainsKey("@LBL56") ? _l["@LBL56"] : Relations;
            Properties = _l.ContainsKey("@LBL95") ? _l["@LBL95"] : Properties;
            AllowMultipleSelection = "Allow multiple selection";
            Ellipsis = "...";
            Clear = "Clear";
            Order = _l.ContainsKey("@LBL57") ? _l["@LBL57"] : Order;
            Aggregation = _l.ContainsKey("@LBL69") ? _l["@LBL69"] : Aggregation;
            DateRounding = "Date rounding";
            ColumnName = _l.ContainsKey("@LBL108") ? _l["@LBL108"] : ColumnName;
            Create = _l.ContainsKey("@LBL199") ? _l["@LBL199"] : Create;
            Calculation = _l.ContainsKey("@LBL105") ? _l["@LBL105"] : Calculation;
            ColumnTitle = "Column Title";
            Unsupported = "Unsupported";
            RunningBalanceOn = "Running balance on: ";
            PercentageOn = _l.ContainsKey("@LBL113") ? _l["@LBL113"] : PercentageOn;
            AddMoreFromEllipsis = "Add more from...";
            CalculatedColumns = "Calculated columns";
            PlusAddMoreEllipsis = _l.ContainsKey("@LBL62") ? _l["@LBL62"] : PlusAddMoreEllipsis;
            ColourPalette = "Colour Palette";
            Legend = "Legend";
            AxisGrid = "Axis grid";
            Formula = "Formula";
            NumberOfDecimals = "Number of decimals";
            ThousandsSeparator = "Thousands separator";
            InvertSign = "Invert sign";
            Columns = "Columns";
            Type = _l.ContainsKey("@LBL116") ? _l["@LBL116"] : Type;
            AllowUserChanges = _l.ContainsKey("@LBL121") ? _l["@LBL121"] : AllowUserChanges;
            Interactive = "Interactive";
            DataType = "Data Type";
            ParametersPaneHelpText = "Parameters defined here can be referenced when building report & visualization filters";
            AddMissingReferences = "Add missing references";
            NewParameterToolTip = "Type a new name and hit the Return key to insert a new parameter into the document";
            DataRefreshOptions = "Data refresh options";
            ExcludeFromRefresh = "Exclude from refresh";
            ManualRefreshOnly = "Manual refresh only";
            RefreshOnDocumentOpen = "Refresh on document open";
            Limitrecords = "Limit records";
            Manualribbonrefresh = "Manual ribbon refresh";
            Unsupporteduploadtype = "Unsupported upload type";
            NumberSequence = "Number sequence";
            // "@LBL196" feeds both NameColon, with a colon appended, and PageName without one.
            // Mapping it to "Title" gives "Title:" and "Title".
            NameColon = _l.ContainsKey("@LBL196") ? string.Format("{0}:", _l["@LBL196"]) : NameColon;
            Voucher = _l.ContainsKey("@LBL142") ? _l["@LBL142"] : Voucher;
            UploadValueColon = "Upload value: ";
            AutoIncrementDate = "Auto increment date";
            ByColon = "By:";
            StartValue = _l.ContainsKey("@LBL144") ? _l["@LBL144"] : StartValue;
            // Unlike the other colon labels, this format adds a colon and a space. With "@LBL152"
            // mapped to "Columns", it yields "Columns: ".
            NumberOfColumnsColon = _l.ContainsKey("@LBL152") ? string.Format("{0}: ", _l["@LBL152"]) : NumberOfColumnsColon;
            // This run of ribbon captions mostly reuses keys already read above for the plain
            // properties. For example, "@LBL0" here has no other user, while "@LBL5" also sets
            // Cache.
            RibbonNewButton = _l.ContainsKey("@LBL0") ? _l["@LBL0"] : RibbonNewButton;
            RibbonDataInspectorButton = _l.ContainsKey("@LBL1") ? _l["@LBL1"] : RibbonDataInspectorButton;
            RibbonFilterButton = _l.ContainsKey("@LBL2") ? _l["@LBL2"] : RibbonFilterButton;
            RibbonStyleInspectorButton = _l.ContainsKey("@LBL3") ? _l["@LBL3"] : RibbonStyleInspectorButton;
            RibbonInsertGroup = _l.ContainsKey("@LBL4") ? _l["@LBL4"] : RibbonInsertGroup;
            RibbonHelpGroup = _l.ContainsKey("@LBL11") ? _l["@LBL11"] : RibbonHelpGroup;
            RibbonCacheButton = _l.ContainsKey("@LBL5") ? _l["@LBL5"] : RibbonCacheButton;
            RibbonParametersButton = _l.ContainsKey("@LBL6") ? _l["@LBL6"] : RibbonParametersButton;
            // Reset to "Usages" on every call, whatever the dictionary holds, while
            // InitializeLable starts it as "Navigate". The ribbon caption therefore changes text
            // the first time UpdateLabel runs, even with an empty dictionary.
            RibbonNavigateButton = "Usages";
            RibbonRefreshButton = _l.ContainsKey("@LBL8") ? _l["@LBL8"] : RibbonRefreshButton;
            // Reset to fixed text every call. The next line's "@LBL10" is the only source for
            // RibbonToolsButton.
            RibbonRefreshSelectionButton = "Refresh selection";
            RibbonToolsButton = _l.ContainsKey("@LBL10") ? _l["@LBL10"] : RibbonToolsButton;
            RibbonHelpButton = _l.ContainsKey("@LBL11") ? _l["@LBL11"] : RibbonHelpButton;
            RibbonAboutButton = "About Atlas";
            RibbonShowSystemNameButton = _l.ContainsKey("@LBL13") ? _l["@LBL13"] : RibbonShowSystemNameButton;
            RibbonUploadButton = _l.ContainsKey("@LBL14") ? _l["@LBL14"] : RibbonUploadButton;
            RibbonActionGroup = _l.ContainsKey("@LBL15") ? _l["@LBL15"] : RibbonActionGroup;
            RibbonPropertiesGroup = _l.ContainsKey("@LBL95") ? _l["@LBL95"] : RibbonPropertiesGroup;
            // "@LBL20", "@LBL23", "@LBL25" and "@LBL26" are read again further down for Value,
            // SingleCellField/Fields, List and Summary. A translation for one of these keys lands
            // in both properties.
            SingleCellValue = _l.ContainsKey("@LBL20") ? _l["@LBL20"] : SingleCellValue;
            SingleCellText = _l.ContainsKey("@LBL21") ? _l["@LBL21"] : SingleCellText;
            SingleCellLookup = _l.ContainsKey("@LBL22") ? _l["@LBL22"] : SingleCellLookup;
            SingleCellField = _l.ContainsKey("@LBL23") ? _l["@LBL23"] : SingleCellField;
            SingleCellList = _l.ContainsKey("@LBL25") ? _l["@LBL25"] : SingleCellList;
            SingleCellSummary = _l.ContainsKey("@LBL26") ? _l["@LBL26"] : SingleCellSummary;
            DocumentDataSource = _l.ContainsKey("@LBL36") ? _l["@LBL36"] : DocumentDataSource;
            Ascending = _l.ContainsKey("@LBL42") ? _l["@LBL42"] : Ascending;
            Descending = _l.ContainsKey("@LBL43") ? _l["@LBL43"] : Descending;
            SearchFor = _l.ContainsKey("@LBL48") ? _l["@LBL48"] : SearchFor;
            Search = _l.ContainsKey("@LBL51") ? _l["@LBL51"] : Search;
            Average = "Average";
            Count = "Count";
            Database = "Database";
            Maximum = "Maximum";
            Minimum = "Minimum";
            MultipleFieldSum = "MultipleFieldSum";
            // Only Sum among the aggregate names reads a key ("@LBL71"). Average, Count, Maximum,
            // Minimum and MultipleFieldSum above are reset to English on every call.
            Sum = _l.ContainsKey("@LBL71") ? _l["@LBL71"] : Sum;
            Day = "Day";
            LedgerPeriod = "Ledger period";
            // The date-period names map to separate keys: Week "@LBL87", Month "@LBL88", Year
            // "@LBL90" and Quarter "@LBL91". Day and LedgerPeriod are fixed English text.
            Month = _l.ContainsKey("@LBL88") ? _l["@LBL88"] : Month;
            Quarter = _l.ContainsKey("@LBL91") ? _l["@LBL91"] : Quarter;
            Week = _l.ContainsKey("@LBL87") ? _l["@LBL87"] : Week;
            Year = _l.ContainsKey("@LBL90") ? _l["@LBL90"] : Year;
            CalculationExpression = _l.ContainsKey("@LBL107") ? _l["@LBL107"] : CalculationExpression;
            Rank = _l.ContainsKey("@LBL114") ? _l["@LBL114"] : Rank;
            Grid = _l.ContainsKey("@LBL123") ? _l["@LBL123"] : Grid;
            Tabular = _l.ContainsKey("@LBL117") ? _l["@LBL117"] : Tabular;
            // Shares "@LBL14" with RibbonUploadButton, so the upload caption and the ribbon button
            // read the same translation.
            Upload = _l.ContainsKey("@LBL14") ? _l["@LBL14"] : Upload;
            // "@LBL125" drives BatchProcessing, UploadBatch and BatchProcressing. After
            // construction these hold three different English strings. Once the key is supplied,
            // all three become the same translated text.
            BatchProcessing = _l.ContainsKey("@LBL125") ? _l["@LBL125"] : BatchProcessing;
            UploadType = _l.ContainsKey("@LBL128") ? _l["@LBL128"] : UploadType;
            UploadAppend = _l.ContainsKey("@LBL130") ? _l["@LBL130"] : UploadAppend;
            UploadUpdate = _l.ContainsKey("@LBL131") ? _l["@LBL131"] : UploadUpdate;
            UploadFindNReplace = _l.ContainsKey("@LBL129") ? _l["@LBL129"] : UploadFindNReplace;
            UploadJournalUpload = _l.ContainsKey("@LBL133") ? _l["@LBL133"] : UploadJournalUpload;
            UploadBatch = _l.ContainsKey("@LBL125") ? _l["@LBL125"] : UploadBatch;
            UploadTemplates = "Upload Templates";
            JournalHeader = _l.ContainsKey("@LBL134") ? _l["@LBL134"] : JournalHeader;
            JournalLine = _l.ContainsKey("@LBL135") ? _l["@LBL135"] : JournalLine;
            FieldType = _l.ContainsKey("@LBL136") ? _l["@LBL136"] : FieldType;
            Visible = _l.ContainsKey("@LBL137") ? _l["@LBL137"] : Visible;
            SkipZero = _l.ContainsKey("@LBL138") ? _l["@LBL138"] : SkipZero;
            Unique = _l.ContainsKey("@LBL139") ? _l["@LBL139"] : Unique;
            Mandatory = "Mandatory";
            Disable = _l.ContainsKey("@LBL140") ? _l["@LBL140"] : Disable;
            TableMethod = _l.ContainsKey("@LBL141") ? _l["@LBL141"] : TableMethod;
            // Reads "@LBL20", the same key as SingleCellValue, so both show the same text once
            // translated.
            Value = _l.ContainsKey("@LBL20") ? _l["@LBL20"] : Value;
            Incremental = _l.ContainsKey("@LBL146") ? _l["@LBL146"] : Incremental;
            Parent = _l.ContainsKey("@LBL150") ? _l["@LBL150"] : Parent;
            ReferenceField = _l.ContainsKey("@LBL149") ? _l["@LBL149"] : ReferenceField;
            Child = _l.ContainsKey("@LBL151") ? _l["@LBL151"] : Child;
            // MultiColumn and Matrix both read "@LBL226" and both start as "Matrix", so they stay
            // equal before and after translation.
            MultiColumn = _l.ContainsKey("@LBL226") ? _l["@LBL226"] : MultiColumn;
            ParentFieldList = _l.ContainsKey("@LBL147") ? _l["@LBL147"] : ParentFieldList;
            ChildFieldList = _l.ContainsKey("@LBL148") ? _l["@LBL148"] : ChildFieldList;
            Map = _l.ContainsKey("@LBL145") ? _l["@LBL145"] : Map;
            // Journal reuses UploadJournalUpload's "@LBL133", and Append on the next line reuses
            // UploadAppend's "@LBL130".
            Journal = _l.ContainsKey("@LBL133") ? _l["@LBL133"] : Journal;
            Append = _l.ContainsKey("@LBL130") ? _l["@LBL130"] : Append;
            HeaderField = "Header Field";
            LineTable = "Line Table";
            HeaderTable = "Header Table";
            LinesFields = "Lines Fields";
            OnceOnly = _l.ContainsKey("@LBL155") ? _l["@LBL155"] : OnceOnly;
            InConnectionWithBalance = _l.ContainsKey("@LBL157") ? _l["@LBL157"] : InConnectionWithBalance;
            PerLine = _l.ContainsKey("@LBL156") ? _l["@LBL156"] : PerLine;
            BatchProcressing = _l.ContainsKey("@LBL125") ? _l["@LBL125"] : BatchProcressing;
            NewPage = _l.ContainsKey("@LBL188") ? _l["@LBL188"] : NewPage;
            SetAsDefaultThumbnail = "Thumbnail";
            WorkspaceHomePage = _l.ContainsKey("@LBL194") ? _l["@LBL194"] : WorkspaceHomePage;
            Layout = _l.ContainsKey("@LBL118") ? _l["@LBL118"] : Layout;
            PageOrientation = "Page Orientation";
            PageName = _l.ContainsKey("@LBL196") ? _l["@LBL196"] : PageName;
            Portrait = _l.ContainsKey("@LBL198") ? _l["@LBL198"] : Portrait;
            Landscape = _l.ContainsKey("@LBL197") ? _l["@LBL197"] : Landscape;
            Devices = _l.ContainsKey("@LBL204") ? _l["@LBL204"] : Devices;
            DeviceHelpText = _l.ContainsKey("@LBL201") ? _l["@LBL201"] : DeviceHelpText;
            Desktop = "Desktop";
            Tablet = "Tablet";
            Phone = _l.ContainsKey("@LBL202") ? _l["@LBL202"] : Phone;
            Sidebar = "Sidebar";
            Versions = _l.ContainsKey("@LBL206") ? _l["@LBL206"] : Versions;
            Export = _l.ContainsKey("@LBL209") ? _l["@LBL209"] : Export;
            // List and Summary share "@LBL25" and "@LBL26" with SingleCellList and
            // SingleCellSummary.
            List = _l.ContainsKey("@LBL25") ? _l["@LBL25"] : List;
            Summary = _l.ContainsKey("@LBL26") ? _l["@LBL26"] : Summary;
            Matrix = _l.ContainsKey("@LBL226") ? _l["@LBL226"] : Matrix;
            ColumnChart = _l.ContainsKey("@LBL212") ? _l["@LBL212"] : ColumnChart;
            LineChart = _l.ContainsKey("@LBL213") ? _l["@LBL213"] : LineChart;
            // AreaChart is reset to "Area" each call, while the other chart types read keys
            // "@LBL210" to "@LBL213".
            AreaChart = "Area";
            PieChart = _l.ContainsKey("@LBL210") ? _l["@LBL210"] : PieChart;
            ScatterChart = _l.ContainsKey("@LBL211") ? _l["@LBL211"] : ScatterChart;
            LayoutColon = _l.ContainsKey("@LBL216") ? _l["@LBL216"] : LayoutColon;
            PageSize = _l.ContainsKey("@LBL219") ? _l["@LBL219"] : PageSize;
            Width = _l.ContainsKey("@LBL217") ? _l["@LBL217"] : Width;
            Height = _l.ContainsKey("@LBL218") ? _l["@LBL218"] : Height;
            ChartXAxisButtonToolTip = _l.ContainsKey("@LBL223") ? _l["@LBL223"] : ChartXAxisButtonToolTip;
            ChartYAxisButtonToolTip = "Name of field which is plotted on Y axis";
            // Runs after every assignment, so listeners never see a partly updated set of labels.
            // It does not run if the method throws before this point, for example when getLabels
            // returns null.
            NotifyUpdated();

        }
        /// <summary>
        /// Assigns the English defaults to the localizable properties. The constructor calls it,
        /// and it is public, so it can be called again to return to English. Calling it does not
        /// raise PropertyChanged, so bound views keep showing the old text until something else
        /// triggers NotifyUpdated. Properties only it sets, such as Links, Hidden or
        /// SearchResultsFormat, are never touched by UpdateLabel.
        /// </summary>
        public void InitializeLable()
        {
            // Set first because Presentations, the "This ... only" strings, PresentationType, the
            // title messages and SelectPresentation below are all built from it. With the default,
            // PresentationType becomes "Presentation type".
            Presentation = "Presentation";
            PresentationColon = "Presentation:";
            Page = "Page";
            // Gives "Presentations" with the default. UpdateLabel recomputes it the same way, so
            // it always follows Presentation.
            Presentations = Presentation + "s";
            PresentationeMenu = "_PRESENTATION";
            FileMenu = "_FILE";
            PageMenu = "PAGE";
            ViewMenu = "VIEW";
            HelpMenu = "HELP";
            SaveMenu = "_Save";
            DuplicatePresentationMenu = "Duplicate...";
            PublishMenu = "Publish...";
            ExitMenu = "E_xit";
            ShowGridLinesMenu = "Grid view";
            SnapToGridMenu = "_Snap to grid";
            ShowItemHeaderMenu = "Show item _header";
            ShowRulerMenu = "Show ruler";
            NewPresentation = "New...";
            LoadPresentation = "Import...";
            WorkspaceLabel = "Workspace: ";
            // The derived strings use Presentation as a word inside English sentences. With the
            // default, ShareAcrossAllPresentations becomes "Share across all Presentations".
            ThisPresentationOnly = string.Format("This {0} only", Presentation);
            ShareAcrossAllPresentations = string.Format("Share across all {0}s", Presentation);
            AllPresentations = string.Format("All {0}s", Presentation);
            ViewAllPrresentations = "View all";
            CloseAndSave = "Save and Close";
            CloseAndDiscardChange = "Close and Discard Change";
            CreateToVersion = "New version";
            RevertToVersion = "Revert to Version...";
            ManageVersions = "Manage Version...";
            NewPageCommand = "New page...";
            Rename = "Rename";
            Delete = "Delete";
            Close = "Close";
            CopyTo = "Copy to...";
            ExportPages = "Export to a file";
            DeletePresentation = "Delete";
            RenamePresentation = "Rename...";
            None = "None";
            PresentationType = string.Format("{0} type", Presentation);
            DateModified = "Date modified";
            DateCreated = "Date created";
            FileNameContainsInvalidCharactersFormat = "'{0}' contains invalid characters";
            PresentationTitleCannotByEmpty = string.Format("New {0} title cannot be empty", Presentation);
            PresentationTitleInvalidCharacters = "Title contains invalid characters";
            PresentationTitleAlreadyExists = string.Format("{0} with same title already exists", Presentation);
            PresentationName = "Presentation name";
            ImportPages = "Import from a file";
            DuplicateEllipsis = "Duplicate...";
            ManageDataSourcesMenu = "Manage data sources...";
            ShowSystemNamesMenu = "Show system names";
            Open = "Open...";
            Save = "Save";
            AllTables = "All table";
            FixDataSource = "Fix data source";
            OneOrMoreInvalidDataSources = "One or more data sources is invalid";
            ManageDataSources = "Manage data sources";
            DataSourcesInDocument = "Data sources in-use within the document";
            FindFirstDataSources = "Find first data source";
            FirstDataSourcesInDocument = "First data source in-use within the document";
            ManageWorkspaces = "Manage workspaces";
            // Concatenation at run time gives "Browse...". UpdateLabel replaces it with the raw
            // "@LBL44" translation without appending anything.
            BrowseEllipsis = "Browse" + "...";
            Browse = "Browse";
            Duplicate = "Duplicate";
            // Depends on Delete being assigned a few lines above. If it moved earlier, it would
            // read null on the first call and become just "...".
            DeleteEllipsis = Delete + "...";
            Title = "Title";
            Snippets = "Snippets";
            NewWorkspace = "New workspace: ";
            SelectPresentation = "Select " + Presentation;
            SaveAsMenu = "Save As...";
            AddATitleAboveYourPageElement = "Add a title above your page element";
            InspectorEllipsis = "Inspector...";
            Refresh = "Refresh";
            DataInspector = "Data Inspector";
            Data = "Data";
            Filter = "Filter";
            Filters = "Filters";
            Update = "Update";
            Insert = "Insert";
            StyleInspector = "Style";
            Links = "Links";
            Style = "Style";
            SaveSnippetToolTip = "Save the query as a snippet";
            Replace = "Replace";
            Next = "Next";
            ToolBox = "ToolBox";
            NewElement = "New Object";
            Table = "Table";
            DataSource = "Data source";
            Fields = "Fields";
            Cache = "Cache";
            Merge = "Merge";
            Parameters = "Parameters";
            RefreshAll = "Refresh all";
            Usages = "Usages";
            Import = "Import";
            Cancel = "Cancel";
            BrowseSnippetButtonToolTip = "Browse for snippet";
            ImportSnippet = "Import Snippet";
            ExistingSnippets = "Existing snippets";
            Workspace = "Workspace";
            SelectAFolder = "Select a folder";
            CreateANewFolder = "Create a new folder...";
            SnippetName = "Snippet name";
            PassThroughFilter = "Pass through filter as text";
            NoMatrixValueColumnPlaceholder = "No aggregation";
            NoMatrixTopColumnPlaceholder = "No column hierarchies added";
            MatrixAggregatedColumns = "Aggregation";
            MatrixTopColumns = "Column Hierarchy";
            NoMatrixSideColumnPlaceholder = "No row hierarchies added";
            MatrixSideColumns = "Row Hierarchy";
            ReportColumns = "Report Columns";
            GroupBy = "Group by";
            NoGroupByPlaceholder = "No groupings added";
            NoOutputColumnPlaceholder = "No output columns added";
            FormatColon = "Format: ";
            SortColon = "Sort: ";
            AggregationColon = "Aggregation: ";
            TotalAggregationColon = "Total aggregation: ";
            TotalUpToGroupColon = "Total up to group: ";
            TotalColumnColon = "Total column: ";
            TotalRowColon = "Total row: ";
            TotalColon = "Total: ";
            DesignChangesAtRuntime = "Design changes at runtime";
            GroupingOptions = "Grouping options";
            ShowHeaders = "Show headers";
            Revalidate = "Revalidate";
            PickValuesFromDocument = "Pick values from document";
            LookupFieldValuesOnServer = "Lookup field values on server";
            Source = "Source";
            MainTable = "Main Table";
            Remove = "Remove";
            PickMenuEllipsis = "_Pick...";
            MergeData = "Merge Data";
            CalculationColumn = "Calculation column";
            SaveSnippet = "Save Snippet";
            AlsoIncludeUploadQueries = "Also include upload queries";
            Select = "Select";
            SelectAContentToPreviewItsData = "Select a content to preview its data";
            InUse = "In Use";
            ReplaceExisting = "Replace existing";
            ColumnColon = "Column: ";
            SelectFromLibrary = "Select from library";
            Apply = "Apply";
            Design = "Design";
            AddNew = "Add New";
            SelectUploadTemplate = "Select Upload Template";
            SplitByColumn = "Split by column";
            SkipIfNoData = "Skip if no data";
            RefreshesTheDocument = "Refreshes the document";
            MessageToDisplay = "Message to display";
            ControlName = "Control name";
            TextToInsert = "Text to insert";
            AddStep = "Add Step";
            SetText = "Set Text";
            Display = "Display";
            ControlNameColon = "Control name:";
            TextColon = "Text:";
            MessageColon = "Message:";
            MenuPropertiesEllipsis = "_Properties...";
            MenuInspectEllipsis = "_Inspect...";
            BatchTitle = "Batch Title";
            Instruction = "Instruction";
            Instructions = "Instructions";
            BatchSequence = "Sequence";
            RunBatch = "Run Batch";
            Resume = "Resume";
            Skip = "Skip";
            Reset = "Reset";
            Details = "Details";
            WrapText = "Wrap text";
            BatchSeuenceToolTip = "Edit";
            BatchTasksTitle = "Batch task's title";
            InstructionsForTheBatchTask = "Instructions/description for the batch task";
            InspectBatchTask = "Inspect batch task";
            ShowMoreDetails = "Show more details";
            ShowFewerDetails = "Show fewer details";
            ExpandCollapseDetails = "Expand/collapse details";
            HidesHorizontalScrollBarAndWrapText = "Hides the horizontal scroll bar and wrap text";
            SelectTemplate = "Select template";
            UploadProperties = "Upload properties";
            CacheHelpText = "In-memory result sets are used to reduce data traffic between the server and you";
            NewCache = "New cache";
            // XAxis and YAxis start as "X-Axis" and "Y-Axis". UpdateLabel reads them from
            // "@LBL221" and "@LBL220" respectively.
            XAxis = "X-Axis";
            YAxis = "Y-Axis";
            ChangeStyle = "Change style";
            DocumentCaches = "Document caches";
            FromAnAtlasDatasource = "Source application";
            Local = "Local";
            RemoveFromList = "Remove the select table";
            SearchInServer = "Search in server";
            AddToList = "Add the selected table";
            BrowseTableHelpText = "View All / Data Sample";
            ShowAllFields = "Show all fields";
            Relations = "Relations";
            Properties = "Properties";
            AllowMultipleSelection = "Allow multiple selection";
            Ellipsis = "...";
            Clear = "Clear";
            Order = "Order";
            Aggregation = "Aggregation";
            DateRounding = "Date rounding";
            ColumnName = "Column name";
            Create = "Create";
            Calculation = "Calculation";
            ColumnTitle = "Column Title";
            Unsupported = "Unsupported";
            RunningBalanceOn = "Running balance on: ";
            PercentageOn = "Percentage of total";
            AddMoreFromEllipsis = "Add more from...";
            CalculatedColumns = "Calculated columns";
            PlusAddMoreEllipsis = "+ Add More...";
            ColourPalette = "Colour Palette";
            Legend = "Legend";
            AxisGrid = "Axis grid";
            Formula = "Formula";
            NumberOfDecimals = "Number of decimals";
            ThousandsSeparator = "Thousands separator";
            InvertSign = "Invert sign";
            Columns = "Columns";
            Type = "Type";
            AllowUserChanges = "Allow user changes";
            Interactive = "Interactive";
            DataType = "Data Type";
            ParametersPaneHelpText = "Parameters defined here can be referenced when building report & visualization filters";
            AddMissingReferences = "Add missing references";
            NewParameterToolTip = "Type a new name and hit the Return key to insert a new parameter into the document";
            DataRefreshOptions = "Data refresh options";
            ExcludeFromRefresh = "Exclude from refresh";
            ManualRefreshOnly = "Manual refresh only";
            RefreshOnDocumentOpen = "Refresh on document open";
            Limitrecords = "Limit records";
            Manualribbonrefresh = "Manual ribbon refresh";
            Unsupporteduploadtype = "Unsupported upload type";
            NumberSequence = "Number sequence";
            NameColon = "Name: ";
            Voucher = "Voucher";
            UploadValueColon = "Upload value: ";
            AutoIncrementDate = "Auto increment date";
            ByColon = "By:";
            StartValue = "Start value";
            NumberOfColumnsColon = "Number of columns: ";
            RibbonNewButton = "New";
            RibbonDataInspectorButton = "Data";
            RibbonFilterButton = "Filter";
            RibbonStyleInspectorButton = "Style";
            RibbonInsertGroup = "Insert";
            RibbonCacheButton = "Cache";
            RibbonParametersButton = "Parameters";
            // Starts as "Navigate", but UpdateLabel later resets it to "Usages". This default is
            // visible only until the first update.
            RibbonNavigateButton = "Navigate";
            RibbonRefreshButton = "Refresh";
            RibbonRefreshSelectionButton = "Refresh selection";
            RibbonToolsButton = "Tools";
            RibbonHelpButton = "Help";
            RibbonHelpGroup = "Help";
            RibbonAboutButton = "About Atlas";
            RibbonShowSystemNameButton = "Show system name";
            RibbonUploadButton = "Upload";
            RibbonBatchButton = "Batch";
            RibbonPropertiesGroup = "Properties";
            RibbonActionGroup = "Action";
            SingleCellValue = "Value";
            SingleCellText = "Text";
            SingleCellLookup = "Lookup";
            SingleCellField = "Field";
            SingleCellList = "List";
            SingleCellSummary = "Summary";
            DocumentDataSource = "Document data sources";
            Ascending = "Ascending";
            Descending = "Descending";
            SearchFor = "Search for";
            Search = "Search";
            Mandatory = "Mandatory";
            Missing = "Missing";
            RemoveField = "_Remove field";
            DisableValidation = "_Disable validation";
            SkipZero = "Skip zero";
            Unique = "Unique";
            Visible = "Visible";
            Start = "Start";
            End = "End";
            Elapsed = "Elapsed";
            SourceField = "Source field";
            TargetTable = "Target table";
            TargetField = "Target field";
            JoinsTo = "Joins to";
            Join = "Join";
            Fetch = "Fetch";
            Average = "Average";
            Count = "Count";
            Database = "Database";
            Maximum = "Maximum";
            Minimum = "Minimum";
            MultipleFieldSum = "MultipleFieldSum";
            Sum = "Sum";
            Day = "Day";
            LedgerPeriod = "Ledger period";
            Month = "Month";
            Quarter = "Quarter";
            Week = "Week";
            Year = "Year";
            Rank = "Rank";
            CalculationExpression = "Calculate Expression";
            Grid = "Grid";
            Tabular = "Tabular";
            RelationName = "Relation name";
            // The only place SearchResultsFormat is set. It expects a count in slot 0 and the
            // search text in slot 1, for example "{0} result(s) matching '{1}'" with 0 and "x"
            // gives "0 result(s) matching 'x'".
            SearchResultsFormat = "{0} result(s) matching '{1}'";
            Upload = "Upload";
            BatchProcessing = "Batch processing";
            UploadTemplates = "Upload Templates";
            Batch = "Batch";
            CopySnippet = "Copy snippet";
            PasteSnippet = "Paste snippet";
            UploadType = "Upload type";
            UploadAppend = "Append";
            UploadUpdate = "Update existing records";
            UploadFindNReplace = "Find and replace";
            UploadJournalUpload = "Journal";
            UploadBatch = "Batch procressing";
            JournalHeader = "Journal header";
            JournalLine = "Journal line";
            FieldType = "Field type";
            Disable = "Disable";
            TableMethod = "Table methods";
            Value = "Value";
            Incremental = "Incremental";
            Parent = "Parent";
            ReferenceField = "Reference field";
            Child = "Child";
            // MultiColumn shares its default "Matrix" with Matrix further down. UpdateLabel also
            // feeds both from "@LBL226".
            MultiColumn = "Matrix";
            Map = "Map";
            ParentFieldList = "Parent field list";
            ChildFieldList = "Child field list";
            Journal = "Journal";
            Append = "Append";
            Create = "Create";
            HeaderField = "Header Field";
            LineTable = "Line Table";
            HeaderTable = "Header Table";
            LinesFields = "Lines Fields";
            OnceOnly = "Once only";
            InConnectionWithBalance = "In connection with balance";
            PerLine = "Per line";
            BatchProcressing = "Batch inspector";
            SetAsDefaultThumbnail = "Thumbnail";
            WorkspaceHomePage = "Workspace home page";
            Layout = "Layout";
            PageOrientation = "Page Orientation";
            NewPage = "New page";
            PageName = "Name";
            Desktop = "Desktop";
            Tablet = "Tablet";
            Phone = "Phone";
            Sidebar = "Sidebar";
            Portrait = "Portrait";
            Landscape = "Landscape";
            Devices = "Devices";
            DeviceHelpText = "Presentation type";
            Versions = "Versions";
            Export = "Export";
            List = "List";
            Summary = "Summary";
            Matrix = "Matrix";
            ColumnChart = "Column";
            LineChart = "Line with markers";
            AreaChart = "Area";
            PieChart = "Pie";
            ScatterChart = "Scatter";
            LayoutColon = "Layout:";
            PageSize = "Page size";
            Width = "Width";
            Height = "Height";
            ChartXAxisButtonToolTip = "Name of field which is plotted on X axis";
            ChartYAxisButtonToolTip = "Name of field which is plotted on Y axis";
            // From here to the end, the properties are set by this method alone. UpdateLabel does
            // not assign them, so they stay English unless a caller writes them.
            PreviewUploadData = "Preview upload data";
            ManageWorkspacesEllipsis = "Manage workspaces...";
            NewEllipsis = "New...";
            BasedOn = "Based on";
            RelationForQueryFormat = "Relation for query {0}";
            Files = "Files";
            Image = "Image";
            PdfDocument = "Pdf Document";
            RichText = "Rich Text";
            Hidden = "Hidden";
            RetainFullFormating = "Retain full formatting";
            LoadSnippetEllipsis = "Load snippet...";
            ManageSnippetsEllipsis = "Manage snippets...";
            Name = "Name";
            EditOptions = "Options...";
            OptionsTitle = "Options";
            RetainsCacheIfExists = "Attempt to reuse cache";

        }

        /// <summary>
        /// Subscribers are called only from NotifyUpdated. A single event covers all properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged once for the whole object instead of once per property.
        /// </summary>
        private void NotifyUpdated()
        {
            // Copies the delegate to a local before the null test, so that removing the last
            // handler between the test and the call cannot make the call run on null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                // By the INotifyPropertyChanged convention, a null property name means all
                // properties may have changed. A bound view therefore rereads every label from
                // this one event.
                handler(this, new PropertyChangedEventArgs(null));
            }
        }

    }
}
