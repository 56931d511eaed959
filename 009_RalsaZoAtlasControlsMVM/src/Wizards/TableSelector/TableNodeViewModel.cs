/*
 * One table row of the table picker (suggestion list, all-tables list or search result). Its commands
 * hand the table to the owning DataSourceBuilderViewModel.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.Metadata;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.TableSelector
{
    public class TableNodeViewModel : ViewModelBase
    {
        private bool _isEnabled = true;
        private bool _isSelected;

        /// <summary>
        /// A null entity (a table missing on the connection, or a sample) leaves Name and Label for
        /// the caller to set.
        /// </summary>
        public TableNodeViewModel(DataSourceBuilderViewModel owner, Entity entity)
        {
            Owner = owner;
            Entity = entity;
            if (entity != null)
            {
                Name = entity.GetName();
                Label = entity.GetLabel();
            }
        }

        private DataSourceBuilderViewModel Owner { get; }

        public Entity Entity { get; }

        public string Name { get; set; }

        public string Label { get; set; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { Set(() => IsEnabled, ref _isEnabled, value); }
        }

        /// <summary>
        /// A change made by the user is reported to the owner, which keeps a single selection.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (SetIsSelected(value))
                    Owner?.OnSelectedTableChanged(this);
            }
        }

        /// <summary>
        /// Changes the flag without telling the owner; returns whether it changed.
        /// </summary>
        public bool SetIsSelected(bool value)
        {
            return Set(() => IsSelected, ref _isSelected, value);
        }

        /// <summary>
        /// True when the name or the label holds the upper-cased query, e.g. "CUST" matches CustTable.
        /// </summary>
        public bool IsMatch(string upperCaseQuery)
        {
            return (Name ?? "").ToUpperInvariant().Contains(upperCaseQuery) ||
                   (Label ?? "").ToUpperInvariant().Contains(upperCaseQuery);
        }

        public RelayCommand SetQueryDataSourceCommand => new RelayCommand(() => Owner.OnSetQueryDataSource(this));

        public RelayCommand AddToSuggestionsCommand => new RelayCommand(() => Owner.OnAddTableToSuggestions(this));

        public RelayCommand<SuggestionGroup> AddToSuggestionCommand =>
            new RelayCommand<SuggestionGroup>(group => Owner.OnAddTableToSuggestion(this, group));

        public RelayCommand BrowseCommand => new RelayCommand(() => Owner.OnBrowseTable(this), () => IsEnabled);

        public RelayCommand RemoveCommand => new RelayCommand(() => Owner.RemoveTableFromList(this));

        public RelayCommand RemoveFromAllCommand => new RelayCommand(() => Owner.RemoveTableFromList(this, true));

        public RelayCommand RefreshCommand => new RelayCommand(() => Owner.RefreshEntity(this));
    }
}
