/*
 * Adapts lookup query properties to the editor-tab interface, exposing the typed object publicly
 * and the same object through the explicit IQueryProperties member.
 */
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.QueryPropertiesEditor
{
    public class NewLookupQueryPropertiesEditorViewModel : IQueryPropertiesEditorView
    {
        public NewLookupQueryPropertiesEditorViewModel(NewLookupQueryProperties properties)
        {
            Properties = properties;
        }

        public NewLookupQueryProperties Properties { get; set; }

        IQueryProperties IQueryPropertiesEditorView.Properties => Properties;
    }
}
