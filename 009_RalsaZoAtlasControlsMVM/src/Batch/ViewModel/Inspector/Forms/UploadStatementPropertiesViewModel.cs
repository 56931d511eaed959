/*
 * Builds a flat list of column choices from every template of the statement's upload query and
 * lets the user mark at most one of them as the column to split the upload by. The chosen column's
 * key is written straight into the statement's common settings. Each ColumnItem keeps a reference
 * back to this host, so its SelectCommand goes through SelectColumn into the SplitByColumn setter,
 * which does all the toggling. When the view model is built, a saved key selects its matching
 * column again.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Forms
{
    public class UploadStatementPropertiesViewModel : ViewModelBase
    {
	    public UploadStatementPropertiesViewModel(UploadStatementViewModel statement)
	    {
			Statement = statement;
		    // Columns from all templates go into one list in template order, so a field that
		    // appears in two templates shows up twice with the same key.
		    var source = statement.Common.UploadQuery.UploadTemplates.SelectMany(template => template.Columns.Select(col =>
			    new ColumnItem
			    {
				    Name = col.Field.Name, Label = col.Field.Label, Key = col.FieldKey, ParentHost = this
			    }));
		    Columns.AddRange(source);
		    if(string.IsNullOrEmpty(statement.Common.SplitByColumnFieldKey) == false)
		    {
			    // If no column has the saved key, FirstOrDefault gives null, and the setter
			    // ignores null, so nothing is selected.
			    SplitByColumn = Columns.FirstOrDefault(column => column.Key.Equals(statement.Common.SplitByColumnFieldKey));
		    }
	    }

	    private ColumnItem _splitByColumn;

        public List<ColumnItem> Columns => _columns;

        private readonly List<ColumnItem> _columns = new List<ColumnItem>();

	    public ColumnItem SplitByColumn
	    {
		    get { return _splitByColumn; }
		    set
		    {
			    // Null is ignored, so setting null never clears the selection or the saved key.
			    if (value != null)
			    {
				    if (value.IsSelected)
				    {
					    // The field is cleared and PropertyChanged is raised so bound views
					    // drop the selection when the same column is picked again.
					    _splitByColumn = null;
						RaisePropertyChanged(() => SplitByColumn);
					    value.IsSelected = false;
					    Statement.Common.SplitByColumnFieldKey = string.Empty;
				    }
				    else
				    {
					    // Clearing the previous column's flag keeps at most one item marked
					    // selected.
					    if (_splitByColumn != null)
						    _splitByColumn.IsSelected = false;
						Set(() => SplitByColumn, ref _splitByColumn, value);
					    value.IsSelected = true;
					    Statement.Common.SplitByColumnFieldKey = value.Key;
				    }
			    }
		    }
	    }

		public UploadStatementViewModel Statement { get; }



		public void SelectColumn(ColumnItem column)
		{
			SplitByColumn = column;
		}
	}

	public class ColumnItem : ViewModelBase
	{
		private bool _isSelected;

		public bool IsSelected
		{
			get => _isSelected; set => Set(() => IsSelected, ref _isSelected, value);
		}

		public string Key { get; set; }
		public string Label { get; set; }
		public string Name { get; set; }
		public UploadStatementPropertiesViewModel ParentHost { get; set; }

		/// <summary>
		/// Each read returns a new command, and it calls ParentHost, so ParentHost must be set
		/// before the command runs.
		/// </summary>
		public RelayCommand SelectCommand => new RelayCommand(() => { ParentHost.SelectColumn(this); });
	}
}
