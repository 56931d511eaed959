/*
 * A table saved in the suggestion list; its label is the list entry's, which the user may edit. A
 * table the connection no longer has is kept, marked missing.
 */
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager.TableSelector
{
    public class TableNode : TableNodeBase
    {
        private bool _isNew;

        private TableNode(DataSourceEntry entry, ITableNodeCallback callback) : base(callback)
        {
            Entry = entry;
            Name = entry.Name;
        }

        public static TableNode Create(Entity entity, DataSourceEntry entry, ITableNodeCallback callback)
        {
            return new TableNode(entry, callback) { Entity = entity, SystemLabel = entity.GetLabel() };
        }

        public static TableNode CreateMissing(DataSourceEntry entry, ITableNodeCallback callback)
        {
            return new TableNode(entry, callback) { IsMissing = true };
        }

        public DataSourceEntry Entry { get; }

        public Entity Entity { get; private set; }

        public string SystemLabel { get; private set; }

        public bool IsMissing { get; private set; }

        /// <summary>
        /// Written into the entry; an edit is reported so that the list can be saved.
        /// </summary>
        public string Label
        {
            get { return Entry.Label; }
            set
            {
                if (Entry.Label == value) return;
                Entry.Label = value;
                RaisePropertyChanged(() => Label);
                Callback.OnLabelChanged(this);
            }
        }

        /// <summary>
        /// Set while the row has just been added, to highlight it.
        /// </summary>
        public bool IsNew
        {
            get { return _isNew; }
            set { Set(() => IsNew, ref _isNew, value); }
        }

        public override DataSourceEntry GenerateEntry()
        {
            return new DataSourceEntry(Entry.Name, Entry.Label, Entry.Type, Entry.Id);
        }

        public RelayCommand RemoveCommand => new RelayCommand(() => Callback.OnRemove(this));
    }
}
