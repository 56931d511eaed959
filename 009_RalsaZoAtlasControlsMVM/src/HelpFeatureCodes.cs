/*
 * Holds the string keys that identify help topics for each screen of the add-in, nested by area so
 * callers can write, for example, HelpFeatureCodes.Upload.Inspector. The values are plain dotted
 * strings, and nothing here looks them up or checks them.
 */
namespace RalsaZo.Atlas.Controls.MVM
{
    public static class HelpFeatureCodes
    {

        /// <summary>
        /// Keys for the property panes of a report field, an upload field, a filter and a field's
        /// style. As static fields rather than constants, none of these keys can appear in
        /// attribute arguments or switch case labels.
        /// </summary>
        public static string FieldProperties = "Field.Data.Properties";
        public static string UploadFieldProperties = "UploadField.Properties";
        public static string FilterProperties = "Filter.Properties";
        public static string StyleProperties = "Field.Style.Properties";

        /// <summary>
        /// Topics for the panes that create new report content; note that the toolbox key ends in
        /// Options rather than ToolBox.
        /// </summary>
        public static class New
        {
            public static string Snippets = "New.Snippets";
            public static string ToolBox = "New.Options";
            public static string Cache = "New.Cache";
        }

        /// <summary>
        /// Pages of the report wizard.
        /// </summary>
        public static class ReportWizard
        {
            public static string Fields = "Wizard.Fields";
            public static string Filters = "Wizard.Filters";
        }

        /// <summary>
        /// Tabs of the properties view.
        /// </summary>
        public static class Properties
        {
            public static string Caches = "Properties.Caches";
            public static string Usages = "Properties.Usages";
            public static string Parameters = "Properties.Parameters";
        }

        /// <summary>
        /// Upload screens; the toolbox and snippets keys include a New segment, unlike the matching
        /// keys in New, which have no Upload prefix.
        /// </summary>
        public static class Upload
        {
            public static string Hub = "Upload.Hub";
            public static string ToolBox = "Upload.New.ToolBox";
            public static string Snippets = "Upload.New.Snippets";
            public static string Inspector = "Upload.Inspector";
            public static string Runtime = "Upload.Runtime";
            public static string Properties = "Upload.Properties";
        }
        /// <summary>
        /// The batch inspector and runtime, plus one key for each step type; the show-message step
        /// uses DisplayMessage in its key.
        /// </summary>
        public static class Batch
        {
            public static string Inspector = "Batch.Inspector";
            public static string Runtime ="Batch.Runtime";
            public static string RefreshStep = "Batch.Step.Refresh";
            public static string UploadStep = "Batch.Step.Upload";
            public static string SetTextStep = "Batch.Step.SetText";
            public static string ShowMessageStep = "Batch.Step.DisplayMessage";
        }

        /// <summary>
        /// The main inspector and its two calculation views.
        /// </summary>
        public static class Inspector
        {
            public static string Main = "Inspector";
            public static string Calculation = "Inspector.ColumnCalculation";
            public static string CellFormula = "Inspector.FormulaCalculation";
        }

        /// <summary>
        /// Add-more pages; the manual page's key reads ManualJoin.
        /// </summary>
        public static class AddMore
        {
            public static string Fields = "AddMore.Fields";
            public static string Manual = "AddMore.ManualJoin";
            public static string Relations = "AddMore.Relations";
        }

        /// <summary>
        /// Keys for the snippet manager; the move and copy keys drop the Manager segment.
        /// </summary>
        public static class SnippetsManager
        {
            public static string Snippets = "Snippets.Manager.Snippets";
            public static string Folders = "Snippets.Manager.Folders";
            public static string Share = "Snippets.Manager.Share";
            public static string MoveCopy = "Snippets.MoveCopy.Options";
            public static string MoveCopyLocation = "Snippets.MoveCopy.Location";
        }

        /// <summary>
        /// Steps of importing snippets, including data-source mapping and workspace selection.
        /// </summary>
        public static class ImportSnippets
        {
            public static string Browse = "Snippets.Import.Browse";
            public static string MapDataSources = "Snippets.Import.MapDataSources";
            public static string WorkspaceSelector = "Snippets.Import.WorkspaceSelector";
        }

        /// <summary>
        /// Suggestion list views.
        /// </summary>
        public static class SuggestionList
        {
            public static string List = "Suggestion.List";
            public static string Tables = "Suggestion.Tables";
            public static string ImportTables = "Suggestion.ImportTables";
        }
    }
}
