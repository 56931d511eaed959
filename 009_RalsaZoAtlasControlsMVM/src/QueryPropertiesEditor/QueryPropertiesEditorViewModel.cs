/*
 * Decides which refresh and record-limit options the main query properties tab lets the user
 * change, from the query's editor type and what the add-in state supports. The flags are set in
 * the constructor, and HasEditableOptions reads them to decide whether the tab is shown at all.
 */
using System;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.QueryPropertiesEditor
{
    public class QueryPropertiesEditorViewModel : IQueryPropertiesEditorView
    {
        public QueryPropertiesEditorViewModel(IAtlasController atlas, QueryProperties properties, QueryPropertiesEditorType type)
        {
            Properties = properties;
            // Manual refresh starts enabled and only the Formula case changes it, so Lookup and
            // Query editors keep it on.
            IsManualRefreshEnabled = true;
            if (atlas != null)
            {
                switch (type)
                {
                    // Formula editors follow the state's support flags and never allow a record
                    // limit.
                    case QueryPropertiesEditorType.Formula:
                        IsManualRefreshEnabled = atlas.State.IsFormulaManualRefreshOptionsSupported;
                        IsRefreshOnDocumentOpenEnabled = atlas.State.IsFormulaRefreshOnDocumentOpenOptionsSupported;
                        IsRecordLimitEnabled = false;
                        break;
                    case QueryPropertiesEditorType.Lookup:
                        IsRefreshOnDocumentOpenEnabled = false;
                        IsRecordLimitEnabled = true;
                        break;
                    case QueryPropertiesEditorType.Query:
                        IsRefreshOnDocumentOpenEnabled = true;
                        IsRecordLimitEnabled = true;
                        break;
                    default:
                        // Any value beyond the three known types throws, so a new editor type
                        // needs its own case here.
                        throw new ArgumentOutOfRangeException(nameof(type), type, null);
                }
            }
            else
            {
                // For Designer
                IsManualRefreshEnabled = true;
                IsRefreshOnDocumentOpenEnabled = true;
                IsRecordLimitEnabled = true;
            }
        }

        public QueryProperties Properties { get; }

        IQueryProperties IQueryPropertiesEditorView.Properties => Properties;

        public bool HasEditableRefreshOptions => IsManualRefreshEnabled || IsRefreshOnDocumentOpenEnabled;

        /// <summary>
        /// False only when all three flags are off, which only the Formula case can produce, when
        /// the state supports neither refresh option.
        /// </summary>
        public bool HasEditableOptions => HasEditableRefreshOptions || IsRecordLimitEnabled;

        public bool IsRefreshOnDocumentOpenEnabled { get; set; }

        public bool IsManualRefreshEnabled { get; set; }

        public bool IsRecordLimitEnabled { get; set; }


        public static QueryPropertiesEditorViewModel Sample => new QueryPropertiesEditorViewModel(null, QueryProperties.Sample, QueryPropertiesEditorType.Query);
    }
}
