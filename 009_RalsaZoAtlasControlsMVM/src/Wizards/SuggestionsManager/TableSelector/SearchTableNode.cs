/*
 * A table of the connection offered by the suggestion list editor's search; checked when the list
 * holds it, and toggling it adds it to or removes it from the list.
 */
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager.TableSelector
{
    public class SearchTableNode : TableNodeBase
    {
        private bool _isChecked;

        public SearchTableNode(Entity entity, ITableNodeCallback callback) : base(callback)
        {
            Entity = entity;
            Name = entity.GetName();
            Label = entity.GetLabel();
        }

        public Entity Entity { get; }

        public string Label { get; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { Set(() => IsChecked, ref _isChecked, value); }
        }

        public RelayCommand ToggleCommand => new RelayCommand(() => IsChecked = Callback.OnToggleTable(this));

        /// <summary>
        /// True when the name or the label holds the upper-cased query, e.g. "CUST" matches CustTable
        /// and a table labelled Customers.
        /// </summary>
        public bool IsMatch(string upperCaseQuery)
        {
            return (Name ?? "").ToUpperInvariant().Contains(upperCaseQuery) ||
                   (Label ?? "").ToUpperInvariant().Contains(upperCaseQuery);
        }

        public override DataSourceEntry GenerateEntry()
        {
            return new DataSourceEntry(Name, Label, Entity.DsType.ToString(), -1);
        }
    }
}
