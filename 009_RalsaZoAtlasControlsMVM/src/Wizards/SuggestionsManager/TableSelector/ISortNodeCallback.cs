/*
 * Table node host contract, plus the ways a table list can be sorted.
 */
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager.TableSelector
{
    public interface ITableNodeCallback
    {
        void OnAdd(TableNodeBase tableNode);
        void OnRemove(TableNodeBase tableNode);

        IAtlasController Atlas { get; }
        void OnLabelChanged(TableNodeBase tableNode);        
        /// <summary>
        /// OnToggleTable is the only member that returns a value, a bool, to the toggling node.
        /// </summary>
        bool OnToggleTable(TableNodeBase tableNode);
    }

    public enum SortMethod
    {
        Manual,
        Name,
        Label,
        DateAdded,
    }
}
