/*
 * Backs the upload properties step, holding the query, its metadata editor, help and, for journal
 * uploads, the choice of return field and where that field is inserted. For journal uploads, the
 * constructor builds the header column list from the header table's entity fields, ordered by the
 * fields already chosen for upload. It then selects the entry whose key matches the stored
 * return-field key. The ReturnField setter writes the choice back to the query as a key, so the
 * query always holds the key of the current selection.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.NewWizard
{
    public class UploadQueryPropertiesViewModel: ViewModelBase,IHelpSource
    {
        private ReturnFieldNode _returnField;
        private bool _isJournal;

        public UploadQueryPropertiesViewModel(IAtlasController atlas, NewUploadQuery query)
        {
            Atlas = atlas;
            Query = query;
            // Help is created only when a controller is supplied.
            if (Atlas!=null)
            {
                Help = HelpViewModel.CreateFeatureHelp(Atlas,HelpFeatureCodes.Upload.Properties);
            }
            MetaDataEditor = new MetaDataEditorViewModel(Atlas,Query?.MetaData);
            JournalHeaderColumns = new List<ReturnFieldNode>();
            // The "(None)" entry has no FieldVm; the code below relies on that to tell it apart
            // from real columns.
            NoneReturnField = new ReturnFieldNode(Atlas){Name = "(None)",Label = "(None)"};
            var returnField = NoneReturnField;
            if (Query!=null)
            {
               IsJournal = Query.UploadType == UploadQueryType.Journal;
               if (IsJournal)
               {
                   // "(None)" always comes first.
                   JournalHeaderColumns.Add(NoneReturnField);
                   var headerTable = Query.Template1.ServerQueryVm.PrimaryDataSource;
                   var possibleFields = Atlas.EntityByName(Query.Template1.ServerQueryVm.ConnectionName,headerTable.Name).Fields.Values
                       .Select(entityField => new ReturnFieldNode(Atlas)
                       {
                           FieldVm = new FieldVM(headerTable, entityField),
                           Name = entityField.GetName(),
                           Label = entityField.GetLabel()}).ToList();

                   var arranged = new List<ReturnFieldNode>();
                   // Matched columns take the chosen FieldVM in place of the freshly built one and
                   // follow upload order. Removing each match means a repeated key is matched only
                   // once.
                   foreach (var selectedField in Query.Template1.UploadFields)
                   {
                       var match = possibleFields.FirstOrDefault(item => item.FieldVm.Key.Equals(selectedField.Key));
                       if (match!=null)
                       {
                           match.FieldVm = selectedField;
                           arranged.Add(match);
                           possibleFields.Remove(match);
                       }
                   }

                   // With entity fields A, B and C and upload fields C and A, the list becomes
                   // "(None)", C, A, B.
                   JournalHeaderColumns.AddRange(arranged);
                   JournalHeaderColumns.AddRange(possibleFields);

                   
                  
                   
                   if (!string.IsNullOrEmpty(Query.ReturnFieldKey))
                   {
                       // The FieldVm filter skips "(None)". A stored key that matches no column
                       // falls back to "(None)".
                       returnField = JournalHeaderColumns.Where(item => item.FieldVm!=null).FirstOrDefault(item => item.FieldVm.Key.Equals(Query.ReturnFieldKey))
                                     ?? NoneReturnField;
                   }
               }
               
            }

            // This first assignment always differs from the initial null, so the setter runs. It
            // writes back an empty key for non-journal queries or for an unmatched stored key.
            ReturnField = returnField;
        }

        public List<ReturnFieldNode> JournalHeaderColumns { get; set; }
        public ReturnFieldNode NoneReturnField { get; set; }

        public IAtlasController Atlas { get; set; }

        public MetaDataEditorViewModel MetaDataEditor { get; set; }

        public NewUploadQuery Query { get;  set; }


        public ReturnFieldNode ReturnField
        {
            get { return _returnField; }
            set
            {
                // The key is written only when the selection actually changes.
                if (Set(() => ReturnField, ref _returnField, value))
                {
                    string key = string.Empty;
                    // Reference comparison against the shared "(None)" instance, which maps to an
                    // empty key.
                    if (value!=NoneReturnField)
                    {
                        key = value.FieldVm.Key;
                    }
                    if (Query!=null)
                    {
                        Query.ReturnFieldKey = key;
                    }
                }
            }
        }

        public bool IsJournal
        {
            get { return _isJournal; }
            set { Set(() => IsJournal, ref _isJournal, value); }
        }

        #region Static objects

        /// <summary>
        /// Static instances built with no controller or query; any construction error is rethrown
        /// as a plain exception carrying the full text of the original.
        /// </summary>
        public static UploadQueryPropertiesViewModel Sample
        {
            get
            {
                try
                {
                    return new UploadQueryPropertiesViewModel(null, null);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        public static UploadQueryPropertiesViewModel SampleJournal
        {
            get
            {
                try
                {
                    return new UploadQueryPropertiesViewModel(null, null)
                    {
                        IsJournal = true
                    };
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        #endregion Static objects

        public bool IsTitleEditable { get; set; }

        public RelayCommand PickReturnLocationCommand => new RelayCommand(() =>
        {
            try
            {
                var range = Atlas.Core.PickRange("Select return location",true);
                // A cancelled or empty pick leaves the previous insert location in place.
                if (!string.IsNullOrEmpty(range))
                {
                    Query.ReturnFieldInsertLocation = range;
                }
            }
            catch (Exception e)
            {
                Atlas.ShowErrorMessage("Failed to pick return location for journal", e);
            }
        });

        public HelpViewModel Help { get; set; }
    }
}
