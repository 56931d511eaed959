/*
 * Suggestion list host: receives edit, select, import and new requests, and supplies the data
 * platform and the connection name.
 */
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.CommonClient;


namespace RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager
{
    public interface ISuggestionListSelectorCallback
    {
        void OnEdit(Suggestion suggestion);
        void OnSelected(Suggestion suggestion);
        void OnImport(string suggestionTitle, AtlasDataSourceList list);
        void OnNew();

        DataPlatform Platform { get; }
        string Connection { get; }
    }
}
