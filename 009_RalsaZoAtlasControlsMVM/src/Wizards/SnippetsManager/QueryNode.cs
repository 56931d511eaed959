/*
 * Wraps one query and its display title for a list, with a selectable flag and a preview command
 * that passes this node to the callback given at construction. PreviewCommand is rebuilt on each
 * read and is always executable.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;

using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public class QueryNode : ViewModelBase
    {
        private bool _isSelected;

        public IQuery Query { get; set; }

        public string Title { get; set; }

        public Action<QueryNode> PreviewCallback { get; set; }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Set raises a change notification only when the value differs.
                Set(() => IsSelected, ref _isSelected, value);
            }
        }


        public RelayCommand PreviewCommand
        {
            get
            {
                Action exec = () =>
                {
                    PreviewCallback.Invoke(this);
                };
                var rc = new RelayCommand(exec);
                return rc;
            }
        }

        public QueryNode(string title , IQuery query, Action<QueryNode> previewCallback)
        {
            this.Title = title;
            this.Query = query;
            this.PreviewCallback = previewCallback;
        }
    }
}
