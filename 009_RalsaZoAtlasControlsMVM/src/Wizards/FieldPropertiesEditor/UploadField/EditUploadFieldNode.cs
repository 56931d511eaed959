/*
 * Edits how one uploaded field gets its value. It exposes the field's upload properties and sends
 * every change through the shared upload template, so rules that span the template (unique fields,
 * column count, the auto-increment date column) stay consistent. The node keeps one value editor
 * per entry in the field's Values collection and rebuilds them all whenever that collection
 * changes, through a subscription that Cleanup removes. Each value editor calls back into this
 * node for lookups, and the node supplies the upload query and connection name. Picking a
 * reference snippet pushes a selector pane onto the shared navigation and returns to the first
 * page once a snippet is chosen.
 */
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.FieldLookup;
using RalsaZo.Atlas.Controls.MVM.Uploads;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Specialized;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField
{
    public class EditUploadFieldNode : EditFieldNodeBase, IEditReferenceQueryCallback, ISnippetsLibraryManagerCallback
    {
        #region public Properties
        
        /// <summary>
        /// Read through the template on every access, so it always reflects the template's current
        /// server query and needs UploadTemplate to be set.
        /// </summary>
        public string ConnectionName { get { return UploadTemplate.ServerQueryVm.ConnectionName; } }

        /// <summary>
        /// Matches any platform in the OData display group, which is broader than IsD365Connection
        /// below: that one matches only the OData platform exactly.
        /// </summary>
        public bool IsNumberSequenceAllowed { get { return DataPlatforms.DataPlatformDisplayGroup(UploadTemplate.ServerQueryVm.Connection.DataPlatform) == DataPlatformDisplayGroup.OData; } }

        public bool IsD365Connection { get { return UploadTemplate.ServerQueryVm.Connection.DataPlatform == DataPlatform.OData; } }

        public UploadQueryTemplate UploadTemplate { get; set; }
        #endregion

        /// <summary>
        /// The sample passes null for uploadQuery, atlas, pickAction, showPopupAction and
        /// navigation, so only the template and fieldVm are required here. fieldVm must carry
        /// UploadProperties, because both the metadata editor and the Values subscription
        /// dereference it.
        /// </summary>
        public EditUploadFieldNode(NewUploadQuery uploadQuery, UploadQueryTemplate uploadTemplate, IAtlasController atlas, FieldVM fieldVm, PickValueDelegate pickAction, Action<ShowDialogParameter> showPopupAction, Navigation navigation)
        {
            this.UploadQuery = uploadQuery;
            this.UploadTemplate = uploadTemplate;
            this.Atlas = atlas;

            if (this.Atlas != null)
            {
                // Help is created only when a controller is available; otherwise it keeps whatever
                // the base class provides.
                this.Help = HelpViewModel.CreateFeatureHelp(this.Atlas, HelpFeatureCodes.UploadFieldProperties);
            }
            this.FieldVm = fieldVm;
            this.PickAction = pickAction;
            this.ShowPopupAction = showPopupAction;
            this.Navigation = navigation;
            this.MetaDataEditor = new MetaDataEditorViewModel(atlas, FieldVm.UploadProperties.MetaData);
            // CollectionChangedEventManager holds the handler weakly, so the Values collection
            // does not keep this node alive. Cleanup still removes the handler explicitly.
            CollectionChangedEventManager.AddHandler(FieldVm.UploadProperties.Values, OnValuesCollectionChanged);

            // Runs after FieldVm and PickAction are assigned, because every editor captures them
            // when it is created.
            BuildValuesEditors();

            // Created last and given this node as its callback, so the node is fully set up before
            // the reference editor can call back.
            this.ReferenceFieldEditor = new EditReferenceQueryViewModel(atlas, fieldVm, this);
        }

        public override void Cleanup()
        {
            CollectionChangedEventManager.RemoveHandler(FieldVm.UploadProperties.Values, OnValuesCollectionChanged);
        }

        private void OnValuesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildValuesEditors();
        }

        /// <summary>
        /// Discards and recreates every editor on any change instead of patching individual items,
        /// so popup state held by old editors is lost. PrimaryValueEditor then refers to the new
        /// first editor.
        /// </summary>
        private void BuildValuesEditors()
        {
            ValueEditors.Clear();
            foreach (UploadValueViewModel value in FieldVm.UploadProperties.Values)
            {
                ValueEditors.Add(new UploadValueEditor(FieldVm, value, Atlas, PickAction, LookupFieldValue));
            }
            RaisePropertyChanged(() => PrimaryValueEditor);
        }

        /// <summary>
        /// Handed to each value editor as its lookup action, so editors reach the query and
        /// connection name without holding them.
        /// </summary>
        private void LookupFieldValue(UploadValueEditor valueEditor)
        {
            UploadValueEditor.LookupValue(Atlas, UploadQuery, FieldVm, valueEditor, ConnectionName);
        }

        private NewUploadQuery UploadQuery { get; set; }

        #region Sample
        public static SampleBuilder Sample
        {
            get { return new SampleBuilder(); }
        }

        public class SampleBuilder
        {
            /// <summary>
            /// Only the first underscore-separated part picks the value type, and any later part
            /// equal to "numseq" turns on number sequence. For example, "multicolumns(3)_numseq"
            /// splits into ["multicolumns(3)", "numseq"], sets MultiColumns with NumColumns 3, and
            /// marks the field as a number sequence.
            /// </summary>
            public EditUploadFieldNode this[string value]
            {
                get
                {
                    try
                    {
                        var node = CreateSample();
                        var temp = value.Split('_');
                        // Regex.Match searches anywhere in the part, and both alternatives fill
                        // the same control group. Only the multicolumns(n) form sets num.
                        var match = Regex.Match(temp[0], @"(?<control>value|datevalue|datemulti|incremental|parent|child|ref)|(?<control>multicolumns)\((?<num>\d+)\)");
                        var uploadTemplate = node.UploadTemplate;
                        var fieldVm = node.FieldVm.UploadProperties;

                        switch (match.Groups["control"].Value)
                        {
                            case "value":
                                uploadTemplate.SetFieldValueType(fieldVm, UploadValueType.Value);
                                fieldVm.Value.Value = "Value";
                                break;
                            case "datemulti":
                                // Both date cases first make the template's last field
                                // multi-column, so HasMultiColumns is true, which the
                                // IsAutoIncrementDate getter requires.
                                uploadTemplate.SetFieldValueType(node.UploadTemplate.UploadFields.Last().UploadProperties, UploadValueType.MultiColumns);
                                node.UploadTemplate.NumColumns = 4;
                                uploadTemplate.SetFieldValueType(fieldVm, UploadValueType.Value);
                                node.FieldVm.Type = "DateTime";
                                node.UploadTemplate.AutoIncrementDateColumn = node.FieldVm;
                                fieldVm.IsAutoIncrementDate = true;
                                fieldVm.Value.Value = "Date With AutoIncrement";
                                break;
                            case "datevalue":
                                uploadTemplate.SetFieldValueType(node.UploadTemplate.UploadFields.Last().UploadProperties, UploadValueType.MultiColumns);
                                node.UploadTemplate.NumColumns = 4;
                                uploadTemplate.SetFieldValueType(fieldVm, UploadValueType.Value);
                                node.FieldVm.Type = "DateTime";
                                fieldVm.IsAutoIncrementDate = false;
                                fieldVm.Value.Value = "Date Without AutoIncrement";
                                break;
                            case "incremental":
                                uploadTemplate.SetFieldValueType(fieldVm, UploadValueType.Incremental);
                                fieldVm.Value.Value = "=Increment";
                                break;
                            case "parent":
                                uploadTemplate.SetFieldValueType(fieldVm, UploadValueType.ParentField);
                                break;
                            case "child":
                                uploadTemplate.SetFieldValueType(fieldVm, UploadValueType.ChildField);
                                break;
                            case "multicolumns":
                                uploadTemplate.SetFieldValueType(fieldVm, UploadValueType.MultiColumns);
                                node.UploadTemplate.NumColumns = int.Parse(match.Groups["num"].Value);
                                break;
                            case "ref":
                                uploadTemplate.SetFieldValueType(fieldVm, UploadValueType.ReferenceField);
                                break;
                            default:
                                // Also reached when the key matches nothing, because the control
                                // group is then empty.
                                throw new Exception("Unsupported type: " + match.Groups["control"].Value);
                        }

                        if (temp.Contains("numseq")) {
                            fieldVm.IsNumberSequence = true;
                        }
                        return node;
                    }
                    catch (Exception ex)
                    {
                        // Every failure, including the unsupported-type exception above, is
                        // rethrown as a plain Exception whose message carries the full text of the
                        // original.
                        throw new Exception("Exception in sample: " + ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Builds a single-column template in which every sample field gets fresh upload
        /// properties; the node edits the first sample field.
        /// </summary>
        private static EditUploadFieldNode CreateSample()
        {
            NewDataSource test;
            List<FieldVM> testQueryFields;

            FieldVM.CreateSamples(out test, out testQueryFields);

            var uploadTemplate = new UploadQueryTemplate(new ServerQueryVM(default(Guid)));
            uploadTemplate.SetNumColumns(1);

            foreach (var qf in testQueryFields)
            {
                qf.UploadProperties = new UploadFieldProperties();
                uploadTemplate.UploadFields.Add(qf);
            }

            return new EditUploadFieldNode(null, uploadTemplate, null, testQueryFields[0], null, null, null);
        }
        #endregion

        public override string Label
        {
            get
            {
                return FieldVm.DisplayLabel;
            }
        }

        public IAtlasController Atlas { get; set; }

        public MetaDataEditorViewModel MetaDataEditor { get; set; }

        public FieldVM FieldVm { get; set; }

        /// <summary>
        /// The setter goes through the template so uniqueness can be applied across all of its
        /// fields; the getter reads the field's own flag back.
        /// </summary>
        public bool IsUnique
        {
            get
            {
                return FieldVm.UploadProperties.IsUnique;
            }
            set
            {
                UploadTemplate.SetUniqueField(FieldVm, value);

                RaisePropertyChanged(() => IsUnique);
            }
        }

        /// <summary>
        /// Changing the value type goes through the template for the same reason, and the getter
        /// reads the stored type back.
        /// </summary>
        public UploadValueType UploadValueType
        {
            get
            {
                return FieldVm.UploadProperties.ValueType;
            }
            set
            {
                UploadTemplate.SetFieldValueType(FieldVm.UploadProperties, value);

                RaisePropertyChanged(() => UploadValueType);
            }
        }

        /// <summary>
        /// A new command is created on each read. It has no can-execute check, so any limit on the
        /// column count comes only from the template, and a failure there is shown as an error
        /// message.
        /// </summary>
        public RelayCommand IncreaseNumColumnsCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        try
                        {
                            UploadTemplate.NumColumns++;
                        }
                        catch (Exception ex)
                        {
                            this.Atlas.ShowErrorMessage("Failed to increase number of columns", ex);
                        }
                    });
            }
        }

        public RelayCommand DecreaseNumColumnsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        UploadTemplate.NumColumns--;
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.ShowErrorMessage("Failed to Decrease number of columns", ex);
                    }
                },
                () =>
                {
                    // Keeps the column count at one or more. For example, at 2 one decrement is
                    // allowed, and at 1 the command is disabled.
                    return UploadTemplate.NumColumns > 1;
                });
            }
        }

        private PickValueDelegate PickAction { get; set; }

        public Action<ShowDialogParameter> ShowPopupAction { get; set; }

        private Navigation Navigation { get; set; }

        public ObservableCollection<UploadValueEditor> ValueEditors
        {
            get
            {
                return _valueEditors;
            }
        }
        private readonly ObservableCollection<UploadValueEditor> _valueEditors = new ObservableCollection<UploadValueEditor>();

        public List<FieldVM> ParentFields
        {
            get
            {
                // Recomputed into a new list on each read. The template gets a factory that builds
                // parent fields for a data source through the controller.
                return UploadTemplate.GetParentFields(dataSource => UploadQueryTemplate.CreateParentFields(Atlas, dataSource), FieldVm).ToList();
            }
        }
        public List<FieldVM> ChildFields
        {
            get
            {
                return UploadTemplate.GetChildFields(FieldVm).ToList();
            }
        }

        public UploadValueEditor PrimaryValueEditor
        {
            get
            {
                // Null when the field has no values.
                return this.ValueEditors.FirstOrDefault();
            }
        }

        public EditReferenceQueryViewModel ReferenceFieldEditor { get; set; }

        /// <summary>
        /// Forward history is cleared first so the selector becomes the only page ahead. A
        /// selection returns to the first page and makes it active before the caller's callback
        /// runs. The filter accepts every snippet, but only table snippets are supported and
        /// management is turned off.
        /// </summary>
        public void PickReferenceFieldSnippet(Action<AtlasSnippet> snippetSelected)
        {
            Navigation.ClearForwardHistory();
            var snippetSelector = new SnippetsLibrarySelectorViewModel(this.Atlas,
                snippet => true, this, snippet =>
                {
                var item = Navigation.Pages.FirstOrDefault();
                Navigation.PopUntilContent(item);
                Navigation.SetActive(item, true);
                snippetSelected(snippet);
                })
            {
                IsSnippetsManagementEnabled = false,
                SupportedSnippetTypes = new[] { SnippetPresentationType.Table }
            };

            snippetSelector.LoadSnippets();
            var pane = new SnippetsLibrarySelectorPaneViewModel(snippetSelector);
            pane.BackCommand = Navigation.PreviousCommand;
            Navigation.Push(pane);
            Navigation.SetActive(pane, true);
        }

        public void ShowPopup(ShowDialogParameter parameter)
        {
            ShowPopupAction(parameter);
        }

        private int _activeTabIndex;
        public int ActiveTabIndex
        {
            get { return _activeTabIndex; }
            set { Set(() => ActiveTabIndex, ref _activeTabIndex, value); }
        }

        /// <summary>
        /// The getter reports false whenever the template has no multi-column fields, even if the
        /// stored flag is true. Setting true makes this field the template's auto-increment date
        /// column; setting false sets that column to null.
        /// </summary>
        public bool IsAutoIncrementDate
        {
            get
            {
                return UploadTemplate.HasMultiColumns
                    && FieldVm.UploadProperties.IsAutoIncrementDate;
            }
            set
            {
                FieldVm.UploadProperties.IsAutoIncrementDate = value;
                UploadTemplate.AutoIncrementDateColumn = value ? FieldVm : null;
                RaisePropertyChanged(() => IsAutoIncrementDate);
            }
        }

        public override bool IsMissing { get { return FieldVm.IsMissing; } }

        /// <summary>
        /// Empty when the field is present. Otherwise the field name and its data source name are
        /// formatted into MISSING_FIELD_ERROR_TEMPLATE.
        /// </summary>
        public override string ErrorMessage
        {
            get
            {
                var vm = FieldVm;
                if (!IsMissing)
                {
                    return string.Empty;
                }

                return string.Format(MISSING_FIELD_ERROR_TEMPLATE, vm.Name, vm.DataSource.Name);
            }
        }

        /// <summary>
        /// Only the OData platform gets the two conditions. Every other platform, including others
        /// in the OData display group, gets an empty list, and a new list is built on each read.
        /// </summary>
        public List<NumberSequenceCondition> NumberSequenceList
        {
            get
            {
                if (UploadTemplate.ServerQueryVm.Connection.DataPlatform == DataPlatform.OData)
                {
                    return new List<NumberSequenceCondition>() {
                        NumberSequenceCondition.ReuseCreateMulti,
                        NumberSequenceCondition.NumberSequenceExistsError,
                    };
                }
                  return new List<NumberSequenceCondition>();
            }
        }
    }
}
