/*
 * Wraps one query data source as a diagram node that carries a FieldNode for each of its fields,
 * all sharing the same application state, plus bindable flags for showing fields, marking a broken
 * link and selection that raise change notification through MVVM Light's Set.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.LinkVisualisation
{
    public class TableNode : ViewModelBase
    {
        private bool _isShowFields;
        private bool _isBrokenLink;
        private bool _IsSelected;

        public TableNode(NewDataSource table, ApplicationState state)
        {
            Table = table;
            State = state;
            // The field nodes are built once here, so later changes to table.Fields do not appear
            // in this list.
            Fields = table.Fields.Select(f => new FieldNode(f, state)).ToList();
        }

        public NewDataSource Table { get; set; }

        public ApplicationState State { get; set; }

        public List<FieldNode> Fields { get; set; }

        public bool IsShowFields
        {
            get => _isShowFields;
            set => Set(() => IsShowFields, ref _isShowFields, value);
        }

        public bool IsBrokenLink
        {
            get => _isBrokenLink;
            set => Set(() => IsBrokenLink, ref _isBrokenLink, value);
        }

        public bool IsSelected
        {
            get => _IsSelected;
            set => Set(() => IsSelected, ref _IsSelected, value);
        }
    }
}
