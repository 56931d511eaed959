/*
 * A suggestion node passes itself to its host to be selected, duplicated, deleted, exported, or
 * renamed to a new name.
 */
namespace RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager
{
    public interface ISuggestionNodeCallback
    {
        void OnSelected(SuggestionNode suggestionNode);
        void OnDuplicate(SuggestionNode suggestionNode);
        void OnDelete(SuggestionNode suggestionNode);
        void OnExport(SuggestionNode suggestionNode);
        void OnRename(SuggestionNode suggestionNode, string name);
    }
}
