/*
 * An import table node reads the application state and reports to its host when it is checked.
 */
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager
{
    public interface IImportTableNodeCallback
    {
        ApplicationState State { get; }
        void OnTableChecked(ImportTableNode table);
    }
}
