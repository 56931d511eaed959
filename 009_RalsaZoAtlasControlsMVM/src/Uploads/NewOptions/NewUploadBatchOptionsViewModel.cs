/*
 * Lets the user pick one upload type, or the single batch type, and a title that no saved upload
 * or batch already uses, then hands both to the callback. Each NewUploadTypeNode reports becoming
 * selected through OnTypeSelected, which deselects the other nodes and keeps a user-typed title in
 * step with the type. Until the user types, Title is generated from TitleFormat and the selected
 * type's label. Title errors are computed in one place and used both for WPF validation through
 * IDataErrorInfo and for ActionCommand's CanExecute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.NewOptions
{
    public class NewUploadBatchOptionsViewModel : ViewModelBase, IDataErrorInfo, IHelpSource
    {
        /// <summary>
        /// Matches the previous type's label only at the end of the title, so "Sales Append"
        /// matches but "Append Sales" does not.
        /// </summary>
        const string UPLOAD_LABEL_PATTERN = @"{0}$";

        string _title;
        readonly List<NewUploadTypeNode> _uploadTypes = new List<NewUploadTypeNode>();
        readonly List<NewUploadTypeNode> _batchTypes = new List<NewUploadTypeNode>();

        public NewUploadBatchOptionsViewModel(IAtlasController atlas, INewUploadBatchOptionsCallback callback, NewUploadType initialType, string titleFormat, bool isBatch)
        {
            Atlas = atlas;
            Callback = callback;

            TitleFormat = titleFormat;
            IsBatch = isBatch;

            // With no controller, as in Sample, both lists are empty, so any non-blank title
            // passes the duplicate check.
            IEnumerable<string> batchNames = Atlas?.GetBatchTasks().Select(task => task.Title) ?? Enumerable.Empty<string>();
            IEnumerable<string> queryNames = Atlas?.GetUploadQueries().Select(query => query.Title) ?? Enumerable.Empty<string>();
            // Upload and batch titles are pooled, so a new upload cannot reuse a batch's title and
            // a new batch cannot reuse an upload's.
            ExistingTitles = queryNames.Concat(batchNames).ToList();

            if (Atlas != null)
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.Upload.ToolBox);

            UploadTypes.AddRange(new[] {
                NewUploadType.Append,
                NewUploadType.Update,
                NewUploadType.FindReplace,
                NewUploadType.Journal
            }.Select(type => new NewUploadTypeNode(type, OnTypeSelected)));

            NewUploadTypeNode batchType;
            BatchTypes.Add(batchType = new NewUploadTypeNode(NewUploadType.Batch, OnTypeSelected));

            // Batch mode always selects the single Batch node; otherwise the node for initialType
            // is chosen, falling back to the first upload type (Append). Setting IsSelected fires
            // OnTypeSelected, which records SelectedUploadType.
            NewUploadTypeNode typeToSelect = IsBatch ? batchType : UploadTypes.FirstOrDefault(type => type.Type == initialType) ?? UploadTypes.FirstOrDefault();
            if (typeToSelect != null)
                typeToSelect.IsSelected = true;
        }

        bool IsBatch { get; }

        public Visibility BatchOptionsVisibility => IsBatch ? Visibility.Visible : Visibility.Collapsed;

        public Visibility UploadOptionsVisibility => IsBatch ? Visibility.Collapsed : Visibility.Visible;

        public string NewTitleText => IsBatch ? AtlasLabel.Instance.BatchTitle : AtlasLabel.Instance.Title;

        NewUploadTypeNode SelectedUploadType { get; set; }

        /// <summary>
        /// Runs only when a node becomes selected; choosing the type that is already current
        /// returns early.
        /// </summary>
        void OnTypeSelected(NewUploadTypeNode type)
        {
            var priorUploadType = SelectedUploadType;
            if (priorUploadType == type)
                return;

            // Clearing the other nodes does not call back here, because a node calls back only
            // when set to true.
            foreach (NewUploadTypeNode otherType in UploadTypes.Concat(BatchTypes).Where(t => t != type))
                otherType.IsSelected = false;
            SelectedUploadType = type;

            // Only a title the user typed is rewritten, because a generated title already follows
            // the type. Switching from Append to Update turns "Q3 Append" into "Q3 Update" and
            // leaves "Append Q3" as it is. On the first selection there is no prior type, so
            // nothing is rewritten.
            if (!string.IsNullOrEmpty(_title) && priorUploadType != null)
            {
                string newLabel = GetUploadTypeLabel(type);
                string priorLabel = GetUploadTypeLabel(priorUploadType);
                string regexPattern = string.Format(UPLOAD_LABEL_PATTERN, priorLabel);
                // The evaluator inserts newLabel literally, so no text in it is read as a
                // substitution pattern.
                _title = Regex.Replace(_title, regexPattern, m => newLabel);
            }

            // Raised even when _title is empty, because the generated title changes with the type.
            RaisePropertyChanged(() => Title);
        }

        List<string> ExistingTitles { get; set; }

        IAtlasController Atlas { get; set; }

        INewUploadBatchOptionsCallback Callback { get; set; }

        public static NewUploadBatchOptionsViewModel Sample
        {
            get
            {
                try
                {
                    return new NewUploadBatchOptionsViewModel(null, null, NewUploadType.Append, "New {0}", false);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Rebuilt on every read; enabled only when the title has no error and a type is selected.
        /// </summary>
        public RelayCommand ActionCommand => new RelayCommand(() => {
            try
            {
                Callback.OnSelectNew(Title, GetSelectedType().Type);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to create new upload", ex);
            }
        }, () => string.IsNullOrEmpty(GetTitleErrors()) && GetSelectedType() != null);

        /// <summary>
        /// Returns null when the title is usable, otherwise the message shown beside the field. The
        /// duplicate check ignores case under invariant rules, so "sales" clashes with "Sales" and
        /// the message quotes the stored "Sales".
        /// </summary>
        string GetTitleErrors()
        {
            if (string.IsNullOrWhiteSpace(Title))
                return "Title must be specified.";

            string takenTitle = ExistingTitles.FirstOrDefault(title => string.Equals(title, Title, StringComparison.InvariantCultureIgnoreCase));
            if (!string.IsNullOrWhiteSpace(takenTitle))
                return "'" + takenTitle + "' already exists.";

            return null;
        }

        NewUploadTypeNode GetSelectedType()
        {
            return UploadTypes.Concat(BatchTypes).FirstOrDefault(t => t.IsSelected);
        }

        public string Title
        {
            get
            {
                // An empty or null backing field means the user has not typed a title. With the
                // format "New {0}" and Append selected this gives "New Append", and with nothing
                // selected it gives "New Upload". Setting Title to empty returns to this generated
                // title.
                if (string.IsNullOrEmpty(_title))
                    return string.Format(TitleFormat, GetUploadTypeLabel(GetSelectedType()));

                return _title;
            }
            set => Set(() => Title, ref _title, value);
        }

        /// <summary>
        /// Fixed English words used inside titles, separate from the localized Label shown on each
        /// node; any other enum value throws.
        /// </summary>
        string GetUploadTypeLabel(NewUploadTypeNode uploadType) => uploadType == null ? "Upload" : uploadType.Type switch { 
            NewUploadType.Append => "Append",
            NewUploadType.Update => "Update",
            NewUploadType.FindReplace => "Replace",
            NewUploadType.Journal => "Journal",
            NewUploadType.Batch => "Batch",
            _ => throw new ArgumentOutOfRangeException(),
        };

        string TitleFormat { get; set; }

        public List<NewUploadTypeNode> UploadTypes => _uploadTypes;

        public List<NewUploadTypeNode> BatchTypes => _batchTypes;

        public string this[string columnName]
        {
            get
            {
                // Only Title is validated; every other property reports no error.
                if (!string.IsNullOrEmpty(columnName) && columnName.Equals(GetPropertyName(() => Title)))
                    return GetTitleErrors();

                return null;
            }
        }

        public string Error { get; private set; }

        public HelpViewModel Help { get; set; }
    }

    /// <summary>
    /// One selectable type option, which tells its owner when it becomes selected.
    /// </summary>
    public class NewUploadTypeNode : ViewModelBase
    {
        bool _isSelected;

        public NewUploadTypeNode(NewUploadType type, Action<NewUploadTypeNode> selectedCallback)
        {
            Type = type;
            SelectedCallback = selectedCallback;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Set returns true only when the value actually changes, so re-selecting a node
                // that is already selected does not call back.
                if (Set(() => IsSelected, ref _isSelected, value))
                {
                    if (value)
                        SelectedCallback(this);
                }
            }
        }

        public NewUploadType Type { get; set; }

        public Action<NewUploadTypeNode> SelectedCallback { get; set; }

        /// <summary>
        /// Localized text shown for the option; unlisted types throw.
        /// </summary>
        public string Label => Type switch { 
            NewUploadType.Append => AtlasLabel.Instance.UploadAppend, 
            NewUploadType.Update => AtlasLabel.Instance.UploadUpdate, 
            NewUploadType.FindReplace => AtlasLabel.Instance.UploadFindNReplace, 
            NewUploadType.Journal => AtlasLabel.Instance.UploadJournalUpload, 
            NewUploadType.Batch => AtlasLabel.Instance.UploadBatch, 
            _ => throw new ArgumentOutOfRangeException(),
        };
    }
}
