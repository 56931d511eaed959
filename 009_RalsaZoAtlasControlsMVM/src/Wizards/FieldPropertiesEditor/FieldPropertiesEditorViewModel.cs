/*
 * Drives the dialog that edits a field's or filter's properties. It holds the node editor shown in
 * Active, and node editors call back into it through IEditFilterNodeCallback and
 * IEditFieldNodeCallback to pick a spreadsheet range, build lookup details, or hand a field or
 * filter to the host's browse actions. Navigation is assigned from outside and moves between nodes
 * through the Next and Previous commands. Range picking hides the dialog through HideAction, calls
 * Atlas.Core.PickRange, passes the result to a callback, then shows the dialog again through
 * UnhideAction. Browsing raises CloseRequest before it invokes the browse action. Static Sample
 * properties build design-time instances that have a null controller.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.CompositeField;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.DataField;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.Filter;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.StyleField;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor
{
    /// <summary>
    /// Failures in commands and callbacks are caught here and reported through
    /// Atlas.ShowErrorMessage; they are not passed on to the caller.
    /// </summary>
    public class FieldPropertiesEditorViewModel : ViewModelBase, IViewModelDialog, IEditFilterNodeCallback, IEditFieldNodeCallback
    {
        /// <summary>
        /// Backing field for Active. Both the Active setter and the samples write it only through
        /// SetActiveEditor, so the tab carry-over runs on every change.
        /// </summary>
        private EditFieldNodeBase _active;
        /// <summary>
        /// Set once in the constructor and passed to PickRange whenever a filter's criteria is
        /// picked from a range.
        /// </summary>
        private bool IsAbsolutReference { get; set; }
        private IAtlasController Atlas { get; set; }
        /// <summary>
        /// Supplied by the host. Both navigation commands stay disabled while it is null.
        /// </summary>
        private IFieldPropertiesEditorNavigation _navigation;

        public IFieldPropertiesEditorNavigation Navigation
        {
            get { return _navigation; }
            set { Set(() => Navigation, ref _navigation, value); }
        }

        public Action<FieldVM> BrowseFieldTableAction { get; set; }

        /// <summary>
        /// A field node may offer browsing its table only after the host has assigned
        /// BrowseFieldTableAction. Until then this returns false.
        /// </summary>
        bool IEditFieldNodeCallback.CanBrowseFieldTable(EditFieldNode fieldNode)
        {
            return BrowseFieldTableAction != null;
        }

        public Action<NewFilter> BrowseFilterTableAction { get; set; }

        /// <summary>
        /// Same rule as for fields: this is true only after BrowseFilterTableAction is assigned.
        /// </summary>
        bool IEditFilterNodeCallback.CanBrowseFilterTable(EditFilterNode filterNode)
        {
            return BrowseFilterTableAction != null;
        }

        public EditFieldNodeBase Active
        {
            get { return _active; }
            set { SetActiveEditor(value, true); }
        }

        /// <summary>
        /// Set returns false when the new editor equals the current one, and then nothing else
        /// happens. With retainActiveTab, the new editor opens on the old editor's tab index only
        /// when both are CompositeFieldNode or both are EditUploadFieldNode. For example, moving
        /// from a composite on tab 2 to another composite opens tab 2. When the kinds differ, the
        /// new editor keeps its own tab. The samples pass false because there is no previous
        /// editor.
        /// </summary>
        public void SetActiveEditor(EditFieldNodeBase editor, bool retainActiveTab)
        {
            var prev = _active;
            if (Set(() => Active, ref _active, editor))
            {
                if (retainActiveTab)
                {
                    var compositePrev = prev as CompositeFieldNode;
                    var compositeActive = _active as CompositeFieldNode;
                    if (compositePrev != null && compositeActive != null)
                        compositeActive.ActiveTabIndex = compositePrev.ActiveTabIndex;

                    var uploadPrev = prev as EditUploadFieldNode;
                    var uploadActive = _active as EditUploadFieldNode;
                    if (uploadPrev != null && uploadActive != null)
                        uploadActive.ActiveTabIndex = uploadPrev.ActiveTabIndex;
                }
            }
        }

        public Action HideAction { get; set; }
        public Action UnhideAction { get; set; }

        /// <summary>
        /// A new RelayCommand is built on every read of this property. CanExecute is false until
        /// Navigation is set.
        /// </summary>
        public RelayCommand NextCommand => new RelayCommand(
            () =>
            {
                try
                {
                    Navigation.Next();
                }
                catch (Exception ex)
                {
                    Atlas.ShowErrorMessage("Failed to navigate to next field", ex);
                }
            },
            () => Navigation != null
        );

        /// <summary>
        /// Mirrors NextCommand, but moves back through Navigation.Back.
        /// </summary>
        public RelayCommand PreviousCommand => new RelayCommand(
            () =>
            {
                try
                {
                    Navigation.Back();
                }
                catch (Exception ex)
                {
                    Atlas.ShowErrorMessage("Failed to navigate to previous field", ex);
                }
            },
            () => Navigation != null
        );

        public FieldPropertiesEditorViewModel(IAtlasController atlas, bool absolutReference = false)
        {
            Atlas = atlas;
            IsAbsolutReference = absolutReference;
            // The design-time samples pass a null controller, so the null check is skipped only in
            // design mode.
            if (!IsInDesignMode && Atlas == null)
            {
                throw new NullReferenceException("Atlas cannot be null");
            }
        }

        public event Action CloseRequest;

        private void Close()
        {
            // The delegate is copied to a local before the null test, so a handler removed between
            // the test and the call cannot cause a null invocation.
            var closeRequest = CloseRequest;
            if (closeRequest != null)
                closeRequest();
        }

        /// <summary>
        /// pickCallback receives whatever string PickRange returns, including null or empty. Each
        /// caller decides whether to use it.
        /// </summary>
        public void OnPick(string title, bool absoluteReference, Action<string> pickCallback)
        {
            try
            {
                // The dialog is hidden while PickRange runs and is shown again after the callback
                // has handled the range.
                if (HideAction != null)
                    HideAction();
                var range = Atlas.Core.PickRange(title, absoluteReference);
                pickCallback(range);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to show pick for filter", ex);
            }
            finally
            {
                if (UnhideAction != null)
                    UnhideAction();
            }
        }

        /// <summary>
        /// Also cleans up the node editor that is currently active.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            if (Active != null) Active.Cleanup();
        }

        #region Data Sample
        /// <summary>
        /// Every design-time sample rethrows any failure as a plain Exception whose message is the
        /// full ToString of the original, stack trace included.
        /// </summary>
        public static FieldPropertiesEditorViewModel SampleString
        {
            get
            {
                try
                {
                    return CreateSample("String");
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }
        public static FieldPropertiesEditorViewModel SampleReal
        {
            get
            {
                try
                {
                    return CreateSample("Real");
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }
        public static FieldPropertiesEditorViewModel SampleDate
        {
            get
            {
                try
                {
                    return CreateSample("DateTime");
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }
        /// <summary>
        /// Builds a composite node over the first sample field and filter, with field, filter and
        /// style tabs. IsFieldExists is forced to true on each of them.
        /// </summary>
        public static FieldPropertiesEditorViewModel SampleStyle
        {
            get
            {
                try
                {
                    NewDataSource ds;
                    List<FieldVM> fields;
                    List<NewFilter> filters;
                    FieldVM.CreateSamples(out ds, out fields, out filters);
                    var information = fields[0];
                    var filter = filters[0];
                    var fieldNode = new EditFieldNode(null, information, null, null) { IsFieldExists = () => true };
                    var filterNode = new EditFilterNode(null, filter, null, null) { IsFieldExists = () => true };
                    var compoundNode = new CompositeFieldNode(fieldNode.Label, new EditFieldNodeBase[] { fieldNode, filterNode, new EditFieldStyleNode(null, null, information) });
                    // A null controller is accepted here only because the null check is skipped in
                    // design mode.
                    var fieldEditor = new FieldPropertiesEditorViewModel(null);
                    fieldEditor.SetActiveEditor(compoundNode, false);
                    return fieldEditor;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }
        /// <summary>
        /// The same string sample as SampleString, but built as a filter node instead of a field
        /// node.
        /// </summary>
        public static FieldPropertiesEditorViewModel SampleFilter
        {
            get
            {
                try
                {
                    return CreateSample("String", false);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Returns a new FieldSample on each read.
        /// </summary>
        public static FieldSample Sample
        {
            get { return new FieldSample(); }
        }

        /// <summary>
        /// A design-time set of individual field and filter nodes. It includes nodes whose
        /// IsFieldExists returns false and nodes with CanAddRemove set.
        /// </summary>
        public class FieldSample
        {
            public FieldSample()
            {
                var ds = NewDataSource.CreateSample("CustTrans", "Customer Transactions");
                // Each field node has no parent or callback, reports that its field exists, and
                // allows add and remove. The type is converted with DataType into the FieldVM's
                // Type.
                Func<string, string, Type, EditFieldNode> createInfo = (name, label, type) =>
                {
                    var result = new EditFieldNode(null, new FieldVM(ds, null) { Name = name, CustomDisplayLabel = label, Type = type.DataType() }, null, null);
                    result.IsFieldExists = () => true;
                    result.CanAddRemove = true;
                    return result;
                };
                StringField = createInfo("AccountNum", "Customer Account", typeof(string));
                NumberField = createInfo("AmountMST", "Amount", typeof(decimal));
                DateField = createInfo("TransDate", "Transactio date", typeof(decimal));
                NonExist = createInfo("AccountNum", "Customer account", typeof(string));
                // NonExist is built like StringField, then its existence check is overridden to
                // return false.
                NonExist.IsFieldExists = () => false;

                Filter = new EditFilterNode(null, new NewFilter(ds, null)
                {
                    Name = "AccountNum",
                    Label = "Customer account",
                },
                    null, null)
                {
                    IsFieldExists = () => true,
                    CanAddRemove = true
                };

                FilterNonExist = new EditFilterNode(null, new NewFilter(ds, null)
                {
                    Name = "AccountNum",
                    Label = "Customer account",
                },
                null, null)
                {
                    IsFieldExists = () => false,
                    CanAddRemove = true
                };
            }

            public EditFieldNode NonExist { get; set; }
            public EditFieldNode StringField { get; set; }
            public EditFieldNode NumberField { get; set; }
            public EditFieldNode DateField { get; set; }

            public EditFilterNode Filter { get; set; }
            public EditFilterNode FilterNonExist { get; set; }
        }

        /// <summary>
        /// Builds one field node, or one filter node when isField is false, for each row of names.
        /// All nodes share the new view model as their callback. It then activates the first node
        /// whose Type string exactly equals type; for example, "Real" selects AmountMST. "Date" and
        /// "DateTime" are separate rows. If no row matches, Find returns null, SetActiveEditor sees
        /// no change, and Active stays null.
        /// </summary>
        private static FieldPropertiesEditorViewModel CreateSample(string type, bool isField = true)
        {
            var ds = NewDataSource.CreateSample("CustTrans", "Customer Transactions");
            var names = new[]{
                    new[]{"AccountNum", "Customer Account", "String"},
                    new[]{"AmountMST", "Amount", "Real"},
                    new[]{"Qty", "Quantity", "Integer"},
                    new[]{"RecId", "Record Id", "Int64"},
                    new[]{"modifiedDate", "Modified Date", "Date"},
                    new[]{"TransDate", "Transaction Date", "DateTime"}
                 };
            var fieldEditor = new FieldPropertiesEditorViewModel(null);
            EditFieldNodeBase active;
            if (isField)
            {
                // Each row is (Name, label, Type). The field branch puts the label into
                // SystemLabel, and the filter branch puts it into Label.
                active = names
                    .Select(f => new FieldVM(ds, null) { Name = f[0], SystemLabel = f[1], Type = f[2] })
                    .ToList()
                    .Select(f => new EditFieldNode(null, f, fieldEditor, null))
                    .ToList()
                    .Find(f => f.Info.Type.Equals(type));
            }
            else
            {
                active = names
                    .Select(f => new NewFilter(ds, null) { Name = f[0], Label = f[1], Type = f[2] })
                    .ToList()
                    .Select(f => new EditFilterNode(null, f, fieldEditor, null))
                    .ToList()
                    .Find(f => f.Filter.Type.Equals(type));
            }
            fieldEditor.SetActiveEditor(active, false);
            return fieldEditor;
        }
        #endregion

        /// <summary>
        /// Uses the node's label as the pick title. A null or empty picked value leaves the node's
        /// existing Criteria unchanged.
        /// </summary>
        public void OnPick(EditFilterNode node)
        {
            try
            {
                OnPick(node.Label, IsAbsolutReference, value =>
                {
                    if (!string.IsNullOrEmpty(value))
                        node.Criteria = value;
                });
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to show pick for filter", ex);
            }
        }

        /// <summary>
        /// FieldLookupDetails is cleared first, so if CreateForFilter throws, the node is left with
        /// no details rather than the previous ones. The lookup is created with an empty title.
        /// </summary>
        public void OnLookupFilter(EditFilterNode filterNode)
        {
            try
            {
                var title = "";
                filterNode.FieldLookupDetails = null;
                var filter = filterNode.Filter;
                var details = Panes.Builders.FieldLookup.FieldLookupViewModel.CreateForFilter(Atlas, title, filter);
                filterNode.FieldLookupDetails = details;
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to lookup filter value", ex);
            }
        }

        /// <summary>
        /// The dialog is closed before BrowseFilterTableAction runs. If no action is set, the
        /// dialog still closes and nothing else happens.
        /// </summary>
        public void OnBrowseFilterTable(EditFilterNode filterNode)
        {
            try
            {
                Close();
                if (BrowseFilterTableAction != null)
                    BrowseFilterTableAction(filterNode.Filter);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to browse filter's table", ex);
            }
        }

        /// <summary>
        /// Same order as for filters: the dialog closes, then BrowseFieldTableAction receives the
        /// node's FieldVM if the action is set.
        /// </summary>
        public void OnBrowseFieldTable(EditFieldNode fieldNode)
        {
            try
            {
                Close();
                if (BrowseFieldTableAction != null)
                    BrowseFieldTableAction(fieldNode.Info);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to browse fieldVm's table", ex);
            }
        }
    }
}
