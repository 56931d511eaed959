/*
 * The all-tables view of the table picker: every table of the connection, as the owner loaded them.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.TableSelector
{
    public class AllTablesView : ViewModelBase
    {
        public AllTablesView(DataSourceBuilderViewModel owner)
        {
            Owner = owner;
        }

        public DataSourceBuilderViewModel Owner { get; }

        public ObservableCollection<TableNodeViewModel> BindingSource { get; } = new ObservableCollection<TableNodeViewModel>();

        public void UpdateBindingSource()
        {
            BindingSource.Clear();
            BindingSource.AddRange(Owner.SortTables(Owner.AllEntities));
        }
    }
}
