/*
 * Backs a picker dialog that shows a document's pages as a tree of text items and tables with
 * their columns, and returns the chosen item's path in Result. The constructor links every content
 * item and table column back to this view model, so their SelectContentCommand can reach
 * SelectContent. Result is set by direct selection, by Apply or by Cancel, and each of these then
 * raises CloseRequest.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

namespace RalsaZo.Atlas.Controls.MVM.Panes
{
    public class PickControlViewModel : ViewModelBase, IViewModelDialog
    {
        private ContentItem _selectedContent;
        private string _returnValue;

        private readonly ObservableCollection<PageItem> _pages = new ObservableCollection<PageItem>();
        /// <summary>
        /// Only children of TableContentItem get their columns linked; pages are added in the order
        /// given.
        /// </summary>
        public PickControlViewModel(List<PageItem> pages)
        {
            Pages.Clear();
            foreach (var page in pages)
            {
                foreach (var content in page.Children)
                {
                    content.ParentHost = this;
                    var table = content as TableContentItem;
                    if (table != null)
                    {
                        foreach(var item in table.Children)
                        {
                            item.ParentHost = this;
                        }
                    }
                }
                Pages.Add(page);
            }
        }

        public ObservableCollection<PageItem> Pages => _pages;

        /// <summary>
        /// Holds the chosen item's ReturnPath, ReturnValue on Apply, or an empty string on Cancel.
        /// </summary>
        public string Result { get; set; }

        public ContentItem SelectedContent
        {
            get => _selectedContent;
            set
            {
                Set(() => SelectedContent, ref _selectedContent, value);
                if (value != null)
                {
                    value.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Raised after Result is set by each closing path; if nothing is subscribed, nothing
        /// happens.
        /// </summary>
        public event Action CloseRequest;

        public void SelectContent(ContentItem contentItem)
        {
            Result = contentItem.ReturnPath;
            Close();
        }

        private void Close()
        {
            CloseRequest?.Invoke();
        }

        public RelayCommand ApplySelectionCommand => new RelayCommand(
            () =>
            {
                // ReturnValue stays null if no node was ever picked, so Apply then gives a null
                // Result rather than an empty one.
                Result = ReturnValue;
                Close();
            });

        public RelayCommand CancelCommand => new RelayCommand(
            () =>
            {
                Result = string.Empty;
                Close();
            });

        /// <summary>
        /// Runs only for ContentItem nodes, so pages can't be picked. A picked node sets
        /// ReturnValue to its path without closing the dialog.
        /// </summary>
        public RelayCommand<CommonNodeViewModel> SetSelectedNodeCommand => new RelayCommand<CommonNodeViewModel>(item =>
        {
            SelectedContent = item as ContentItem;
            if(SelectedContent != null)
            {
                ReturnValue = SelectedContent.ReturnPath;
            }
            item.IsSelected = true;
        },
        item => item is ContentItem);

        public string ReturnValue
        {
            get => _returnValue;
            set => Set(() => ReturnValue, ref _returnValue, value);
        }

        public string Title { get; set; }
    }

    public class PageItem : CommonNodeViewModel
    {
        private readonly ObservableCollection<ContentItem> _children = new ObservableCollection<ContentItem>();
        public string Title { get; set; }

        public ObservableCollection<ContentItem> Children => _children;
    }

    public abstract class ContentItem : CommonNodeViewModel
    {
        /// <summary>
        /// True by default; TableContentItem sets it to false.
        /// </summary>
        private bool _canSelectPath = true;
        protected ContentItem(string name, string returnPath, PickControlViewModel parentHost)
        {
            Name = name;
            ReturnPath = returnPath;
            ParentHost = parentHost;
        }

        public bool CanSelectPath
        {
            get => _canSelectPath;
            set
            {
                _canSelectPath = value;
            }
        }

        public string Name { get; set; }

        public PickControlViewModel ParentHost { get; set; }

        public string ReturnPath { get; set; }

        /// <summary>
        /// Relies on ParentHost being set, which the PickControlViewModel constructor does for
        /// every item passed to it.
        /// </summary>
        public RelayCommand SelectContentCommand => new RelayCommand(
            () =>
            {
                ParentHost.SelectContent(this);
            });
    }

    public class TextContentItem : ContentItem
    {
        private DataTable _table;
        public TextContentItem(string text, string name, string returnPath, PickControlViewModel parent) : base(name, returnPath, parent)
        {
            Text = text;            
        }

        public string Text { get; set; }

        /// <summary>
        /// Built once on first read, with one column named after Name and one row holding Text, or
        /// an empty string when Text is null. Later changes to Text or Name don't reach it.
        /// </summary>
        public DataTable Table
        {
            get
            {
                if (_table == null)
                {
                    _table = new DataTable();
                    _table.Columns.Add(Name);
                    var row = _table.NewRow();
                    row.ItemArray = new string[] { Text ?? string.Empty };
                    _table.Rows.Add(row);
                }
                return _table;
            }
        }
    }

    public class TableContentItem : ContentItem
    {
        public const int ROW_LIMIT = 5;

        private DataTable _data;

        private readonly ObservableCollection<TableColumnItem> _children = new ObservableCollection<TableColumnItem>();

        public TableContentItem(string name, string returnPath, PickControlViewModel parent) : base(name, returnPath, parent)
        {
            CanSelectPath = false;
        }

        public DataTable Data => _data;

        public void SetData(DataTable value)
        {
            _data = value;
        }

        public ObservableCollection<TableColumnItem> Children => _children;
    }

    public class TableColumnItem : ContentItem
    {
        private DataTable _table;
        private readonly List<object> _data = new List<object>();

        public TableColumnItem(string name, string returnPath, PickControlViewModel parentHost) : base(name, returnPath, parentHost)
        {
        }

        public List<object> Data => _data;
        
        /// <summary>
        /// Built once on first read with one row per entry in Data, in order; entries added to Data
        /// afterwards don't appear.
        /// </summary>
        public DataTable Table
        {
            get
            {
                if (_table == null)
                {
                    _table = new DataTable();
                    _table.Columns.Add(Name);
                    foreach (var item in Data)
                    {
                        var row = _table.NewRow();
                        row.ItemArray = new object[] { item };
                        _table.Rows.Add(row);
                    }
                }
                return _table;
            }
        }
    }

    /// <summary>
    /// Shared base for tree nodes; IsSelected raises change notification through MVVM Light's Set.
    /// </summary>
    public abstract class CommonNodeViewModel : ViewModelBase
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => Set(() => IsSelected, ref _isSelected, value);
        }
    }
}
