/*
 * Drives a query inspector with four tabs: data, filters, style and links. Loading a query hands
 * it to each tab, then rebuilds the visible tab list while keeping the active tab where possible.
 * Editing a field marks it as the one being edited and builds a composite editor for it. That
 * editor goes into a single field-properties dialog that is reused, opened on the sub-tab matching
 * the inspector tab. The class also runs validation across all tabs, handles duplicate and delete
 * requests for server queries by reloading the query, and builds sample instances for the
 * designer.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using System.Linq;
using ScopeFieldVM = RalsaZo.Atlas.Controls.MVM.Wizards.Query.FieldVM;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.FieldEditors;
using RalsaZo.Atlas.Controls.MVM.Panes;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldSelector;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.CompositeField;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.DataField;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.StyleField;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.Filter;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Inspectors.Style;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;
using RalsaZo.Atlas.Controls.MVM.QueryPropertiesEditor;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors {
	/// <summary>
	/// Also serves as the callback for server groups and as the edit-field host for its tabs, which
	/// receive this instance in their constructors.
	/// </summary>
	public class InspectorViewModel : ViewModelBase, IServerGroupCallback, IHelpSource, IInspectorEditField {
		/// <summary>
		/// Refilled only by RebuildTabItems, which always lists Data and Filters and adds Link and
		/// Style only when they report IsVisible.
		/// </summary>
		public ObservableCollection2<IInspectorTabItem> Tabs { get; } = new ObservableCollection2<IInspectorTabItem>();

		LinkInspectorViewModel _Link;
		DataInspectorViewModel _data;
		FilterInspectorViewModel _filters;
		StyleInspectorViewModel _style;
		ClientQueryVM _clientQueryVm;

		public LinkInspectorViewModel Link {
			get => this._Link;
			set => base.Set(() => this.Link, ref this._Link, value);
		}
		public DataInspectorViewModel Data {
			get => this._data;
			set => base.Set(() => this.Data, ref this._data, value);
		}

		public FilterInspectorViewModel Filters {
			get => this._filters;
			set => base.Set(() => this.Filters, ref this._filters, value);
		}

		public StyleInspectorViewModel Style {
			get => this._style;
			set => base.Set(() => this.Style, ref this._style, value);
		}

		/// <summary>
		/// Null whenever Callback is null, as in the design-time samples, so everything built from
		/// it in that case receives null.
		/// </summary>
		public IAtlasController Atlas => this.Callback?.Atlas;

		/// <summary>
		/// Query types for which the add-master-query control is shown.
		/// </summary>
		List<QueryPresentationType> MultipleMasterQueryPresentationTypes { get; } = new List<QueryPresentationType> {
			QueryPresentationType.ReportList,
			QueryPresentationType.ReportSummary
		};

		public InspectorViewModel(IInspectorCallback callback) {
			// Callback must be set first because Atlas is read through it, and every tab below is
			// given Atlas.
			this.Callback = callback;
			this.Data = new DataInspectorViewModel(this.Atlas, this);
			this.Filters = new FilterInspectorViewModel(this.Atlas, this);
			this.Style = new StyleInspectorViewModel(this, this.Atlas);
			this.Link = new LinkInspectorViewModel(this, this.Atlas);

			this.AddMoreNavigation = new Common.Navigation();
			this.Help = HelpViewModel.CreateFeatureHelp(this.Atlas, HelpFeatureCodes.Inspector.Main);

			// The editor's browse actions point at the Data and Filters tabs, so those tabs must
			// be created before this point.
			this.FieldPropertiesEditor = new RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.FieldPropertiesEditorViewModel(
				this.Atlas, false
			) {
				BrowseFieldTableAction = this.Data.OnBrowseFieldTable,
				BrowseFilterTableAction = this.Filters.OnBrowseFilterTable
			};
			// Created once and reused by every EditField call, so the same dialog instance is
			// shown each time.
			this.FieldPropertiesDialogParameter = ShowDialogParameter.CreatePaneModal(this.FieldPropertiesEditor);

			// Runs last because it walks all four tab view models and skips any that are null.
			this.RegisterTabItemEvents();
		}
		public ClientQueryVM ClientQueryVm {
			get => this._clientQueryVm;
			set => base.Set(() => this.ClientQueryVm, ref this._clientQueryVm, value);
		}


		/// <summary>
		/// The field currently flagged IsEditing, remembered so its flag can be cleared when
		/// another field is edited.
		/// </summary>
		IEditField _lastEditField;
		IInspectorTabItem _activeTabItem;

		public Common.Navigation AddMoreNavigation { get; }

		/// <summary>
		/// Turns a ClientQuery into its view model through NewQueryLoader, then loads it exactly as
		/// LoadQueryViewModel does.
		/// </summary>
		public void LoadClientQuery(ClientQuery clientQuery) {
			ClientQueryVM queryVm = NewQueryLoader.Create(this.Atlas).Load(clientQuery);
			this.LoadQueryViewModel(queryVm);
		}

		public void LoadQueryViewModel(RalsaZo.Atlas.Controls.MVM.Wizards.Query.ClientQueryVM queryVm) {
			if( this.ClientQueryVm != null ) {
				this.UnregisterFromQueryEvents();
			}
			this.LoadQuery(queryVm);
			this.UnregisterFromQueryEvents();
			this.RegisterForQueryEvents();
			// Asks WPF to re-check CanExecute on commands, since their state can depend on the
			// query that was just loaded.
			CommandManager.InvalidateRequerySuggested();
		}

		void UnregisterFromQueryEvents() {
			_ = this.ClientQueryVm;
		}
		void OnClientQueryChanged(object sender, EventArgs eventArgs) => this.LoadQuery(this.ClientQueryVm);

		void RegisterForQueryEvents() {
			_ = this.ClientQueryVm;
		}

		/// <summary>
		/// Removes the IsVisible handlers from the tabs, then calls Cleanup on each of the four
		/// tabs.
		/// </summary>
		public override void Cleanup() {
			this.UnregisterTabItemEvents();
			this.Link.Cleanup();
			this.Data.Cleanup();
			this.Filters.Cleanup();
			this.Style.Cleanup();
		}

		private void LoadQuery(RalsaZo.Atlas.Controls.MVM.Wizards.Query.ClientQueryVM clientQueryVm) {
			// Runs Cleanup on every tab before they load the new query; the same path runs when a
			// query is reloaded after a duplicate or delete.
			this.Cleanup();
			this.ClientQueryVm = clientQueryVm;

			this.Data.LoadQuery(clientQueryVm);
			this.Filters.LoadQuery(clientQueryVm);
			this.Style.LoadQuery(clientQueryVm);
			this.Link.LoadQuery(clientQueryVm);
			this.RegisterTabItemEvents();

			// Called after every tab has loaded, because it reads the IsVisible values of Link and
			// Style, which the load can change.
			this.RebuildTabItems();
		}

		void RegisterTabItemEvents() {
			// Removes handlers first so that repeated calls never attach a second handler to the
			// same tab.
			this.UnregisterTabItemEvents();
			foreach(IInspectorTabItem tabItem in new IInspectorTabItem[] { this.Data, this.Filters, this.Style, this.Link }) {
				if( tabItem is INotifyPropertyChanged notifyPropertyChanged ) {
					// PropertyChangedEventManager attaches a weak handler that is filtered to the
					// IsVisible property, so changes to other properties do not trigger a rebuild.
					PropertyChangedEventManager.AddHandler(notifyPropertyChanged, this.OnTabItemVisiblityChanged, nameof(IInspectorTabItem.IsVisible));
				}
			}
		}
		void UnregisterTabItemEvents() {
			foreach(IInspectorTabItem tabItem in new IInspectorTabItem[] { this.Data, this.Filters, this.Style, this.Link }) {
				if( tabItem is INotifyPropertyChanged notifyPropertyChanged ) {
					PropertyChangedEventManager.RemoveHandler(notifyPropertyChanged, this.OnTabItemVisiblityChanged, nameof(IInspectorTabItem.IsVisible));
				}
			}
		}
		void OnTabItemVisiblityChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => this.RebuildTabItems();
		void RebuildTabItems() {
			// The active tab is saved before the list is cleared and restored afterwards, falling
			// back to Data when nothing was active.
			IInspectorTabItem activeTabItem = this.ActiveTabItem;

			// Notifications stay suspended while the list is refilled; the finally block resumes
			// them even if an Add throws.
			this.Tabs.SuspendEvents();
			try {
				this.Tabs.Clear();
				this.Tabs.Add(this.Data);
				this.Tabs.Add(this.Filters);
				if( this.Link.IsVisible ) {
					this.Tabs.Add(this.Link);
				}
				if( this.Style.IsVisible ) {
					this.Tabs.Add(this.Style);
				}
			} finally {
				this.Tabs.ResumeEvents();
			}

			// This goes through the ActiveTabItem setter, so a saved Link or Style tab that no
			// longer has content is replaced by Data.
			this.ActiveTabItem = activeTabItem ?? this.Data;
		}

		public void ShowPopup(ShowDialogParameter parameter) {
			this.Callback.ShowPopup(parameter);
		}

		/// <summary>
		/// Each operation changes the query and then reloads it completely, so the tabs and tab
		/// list reflect the new set of server queries. A failure is shown as an error message
		/// instead of propagating to the caller.
		/// </summary>
		void IServerGroupCallback.OnDuplicateQuery(Wizards.Query.ServerQueryVM serverQueryVm) {
			try {
				this.ClientQueryVm.DuplicateServerQuery(serverQueryVm);
				this.LoadQuery(this.ClientQueryVm);
			} catch( Exception ex ) {
				this.Atlas.ShowErrorMessage("Failed to duplicated query", ex);
			}
		}
		void IServerGroupCallback.OnDeleteQuery(Wizards.Query.ServerQueryVM serverQueryVm) {
			try {
				this.ClientQueryVm.DeleteServerQuery(serverQueryVm);
				this.LoadQuery(this.ClientQueryVm);
			} catch( Exception ex ) {
				this.Atlas.ShowErrorMessage("Failed to delete server query", ex);
			}
		}
		void IServerGroupCallback.OnDeleteDataSource(Wizards.Query.ServerQueryVM serverQueryVm, Wizards.Query.NewDataSource dataSource) {
			try {
				this.ClientQueryVm.DeleteDataSource(serverQueryVm, dataSource);
			} catch( Exception ex ) {
				this.Atlas.ShowErrorMessage("Failed to delete table", ex);
			}
		}
		#region IHelpSource
		public HelpViewModel Help { get; set; }

		#endregion IHelpSource

		public IInspectorCallback Callback { get; set; }

		FieldPropertiesEditorViewModel FieldPropertiesEditor { get; set; }
		ShowDialogParameter FieldPropertiesDialogParameter { get; set; }

		InspectorEditFieldParameter LastEditFieldParameter { get; set; }

		/// <summary>
		/// Shows the properties dialog for one field. The field is flagged as editing, an editor is
		/// built according to the field's type, and the editor is placed in the shared dialog on
		/// the sub-tab for inspectorTab. The dialog is opened only if it is not already open.
		/// </summary>
		public void EditField(InspectorEditFieldParameter parameter) {
			LastEditFieldParameter = parameter;

			IEditField field = parameter.Field;
			InspectorEditFieldsNavigation navigation = parameter.Navigation;
			InspectorTab inspectorTab = parameter.InspectorTab;

			// Clears the flag on the previously edited field and on every field in the navigation,
			// so that only the chosen field ends up with IsEditing set.
			if( this._lastEditField != null ) {
				this._lastEditField.IsEditing = false;
			}
			this._lastEditField = field;
			foreach(IEditField tempField in navigation.GetEditFields()) {
				tempField.IsEditing = false;
			}
			field.IsEditing = true;
			
			IEditFieldNodeCallback fieldCallback = this.FieldPropertiesEditor;
			IEditFieldNodeOperations fieldOperations = this.Data.AddRemoveFieldOperations;
			
			IEditFilterNodeCallback filterCallback = this.FieldPropertiesEditor;
			IEditFilterNodeOperations filterOperations = this.Filters.AddRemoveFilterOperations;
			
			var styleEditorBuilder = new EditFieldStyleEditorBuilder(this.Atlas, this.ClientQueryVm);
			var editorBuilder = new EditFieldEditorBuilder(this.Atlas, fieldCallback, fieldOperations);
			// Formula queries build filter editors with splitting turned off.
			var editFilterEditorBuilder = new EditFilterEditorBuilder(this.Atlas, filterCallback, filterOperations) {
				CanSplitFilters = !this.ClientQueryVm.IsFormula
			};
			var fieldEditorsBuilder = new FieldEditorsBuilder(this.Atlas);

			CompositeFieldNode editor;
			// Output fields and filters use different builders; any other IEditField type throws
			// before any dialog state is changed.
			if( field is IEditOutputField outputField ) {
				editor = fieldEditorsBuilder.BuildForInspectorData(this.ClientQueryVm, outputField.Field, styleEditorBuilder, editorBuilder, editFilterEditorBuilder);
			} else if( field is IEditFilter ) {
				editor = fieldEditorsBuilder.BuildForInspectorFilter(this.ClientQueryVm, ((IEditFilter)field).Filter, styleEditorBuilder, editorBuilder, editFilterEditorBuilder);
			} else {
				throw new Exception("Unsupported IEditField type: " + field.GetType());
			}

			if( editor != null ) {
				int tabIndex = 0;
				// Data and Links both open the field editor sub-tab, Filter opens the filter
				// sub-tab and Style opens the style sub-tab; any other InspectorTab value throws.
				switch( inspectorTab ) {
					case InspectorTab.Data:
					case InspectorTab.Links:
						tabIndex = editor.GetTabIndex<EditFieldNode>(0);
						break;
					case InspectorTab.Filter:
						tabIndex = editor.GetTabIndex<EditFilterNode>(1);
						break;
					case InspectorTab.Style:
						tabIndex = editor.GetTabIndex<EditFieldStyleNode>(0);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
				editor.ActiveTabIndex = tabIndex;
				// The dialog's hide and unhide actions are passed to the editor, so the editor can
				// hide and restore the dialog it lives in.
				this.FieldPropertiesEditor.UnhideAction = this.FieldPropertiesDialogParameter.Unhide;
				this.FieldPropertiesEditor.HideAction = this.FieldPropertiesDialogParameter.Hide;
				this.FieldPropertiesEditor.Navigation = navigation;
				this.FieldPropertiesEditor.SetActiveEditor(editor, true);
				// When the dialog closes, the editing flag is cleared and the editor is detached,
				// leaving the shared editor empty for the next call.
				this.FieldPropertiesDialogParameter.OnClose(() => {
					field.IsEditing = false;
					this.FieldPropertiesEditor.SetActiveEditor(null, false);
				});

				// A call made while the dialog is already open only swaps the editor shown inside
				// it.
				if( !this.FieldPropertiesDialogParameter.IsOpen ) {
					this.FieldPropertiesDialogParameter.SetTitle("Properties");
					this.Callback.ShowPopup(this.FieldPropertiesDialogParameter);
				}
			}
		}

		public IInspectorTabItem ActiveTabItem {
			get => this._activeTabItem;
			// Redirects to Data when Link has no links or Style has no style inspector. For
			// example, ActivateTab(InspectorTab.Links) on a query with no links leaves Data
			// active. A null value also becomes Data.
			set {
				IInspectorTabItem adjustedTab = value;
				if( adjustedTab == this.Link && !this.Link.HasLinks ) {
					adjustedTab = null;
				} else if( adjustedTab == this.Style && !this.Style.HasStyleInspector ) {
					adjustedTab = null;
				}
				base.Set(() => this.ActiveTabItem, ref this._activeTabItem, adjustedTab ?? this.Data);
				// Both visibilities are derived from ActiveTabItem, so the binding needs a
				// notification each time it is set.
				this.RaisePropertyChanged(() => this.DataButtonsVisibility);
				this.RaisePropertyChanged(() => this.LinkButtonsVisibility);
			}
		}

		public Visibility DataButtonsVisibility => this.ActiveTabItem is DataInspectorViewModel
			? Visibility.Visible
			: Visibility.Collapsed;

		public Visibility LinkButtonsVisibility => this.ActiveTabItem is LinkInspectorViewModel
			? Visibility.Visible
			: Visibility.Collapsed;

		/// <summary>
		/// Maps the active tab view model back to its enum value, using Data for any item it does
		/// not recognise.
		/// </summary>
		public InspectorTab GetActiveTab() {
			IInspectorTabItem activeTabItem = this.ActiveTabItem;

			if( activeTabItem == this.Data ) {
				return InspectorTab.Data;
			} 
			if( activeTabItem == this.Filters ) {
				return InspectorTab.Filter;
			}
			if( activeTabItem == this.Link ) {
				return InspectorTab.Links;
			}
			if( activeTabItem == this.Style ) {
				return InspectorTab.Style;
			}

			return InspectorTab.Data;
		}

		public void ActivateTab(InspectorTab activeTab) {
			IInspectorTabItem tabItem = null;
			switch( activeTab ) {
				case InspectorTab.Data:
					tabItem = this.Data;
					break;
				case InspectorTab.Filter:
					tabItem = this.Filters;
					break;
				case InspectorTab.Links:
					tabItem = this.Link;
					break;
				case InspectorTab.Style:
					tabItem = this.Style;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(activeTab), activeTab, null);
			}
			this.ActiveTabItem = tabItem ?? this.Data;
		}

		public void CloseFieldProperties() => this.FieldPropertiesDialogParameter.Close();

		/// <summary>
		/// Uses |= rather than || so that all four validators always run, each reporting its own
		/// issues. The result is true if any of them found an issue, and false when no query is
		/// loaded.
		/// </summary>
		public bool ValidateIssues() {
			bool hasIssues = false;

			if( this.ClientQueryVm != null ) {
				hasIssues |= this.Data.Validation.Validate();
				hasIssues |= this.Filters.Validation.Validate();
				hasIssues |= this.Link.Validation.Validate();
				hasIssues |= this.Style.Validation.Validate();
			}

			return hasIssues;
		}

		/// <summary>
		/// Reads ClientQueryVm.Type, so a query must be loaded before this is evaluated; the
		/// control is visible only for ReportList and ReportSummary.
		/// </summary>
		public Visibility MasterQueryAddVisibility =>
			this.MultipleMasterQueryPresentationTypes.Contains(this.ClientQueryVm.Type)
				? Visibility.Visible
				: Visibility.Collapsed;

		string _insertButtonLabel = "Insert";
		public string InsertButtonLabel {
			get => this._insertButtonLabel;
			set => base.Set(() => this.InsertButtonLabel, ref this._insertButtonLabel, value);
		}

		/// <summary>
		/// Each read of the property creates a new command that shows a preview of the current
		/// query through Atlas.View.
		/// </summary>
		public RelayCommand PreviewCommand => new RelayCommand(() => {
			var previewVM = new QueryPreviewViewModel(this.ClientQueryVm);
			this.Atlas.View.ShowPopup(new ShowDialogParameter(previewVM));
		});

		/// <summary>
		/// Design-time report sample. It starts from CreateSample, swaps in a ReportSummary style
		/// tab, and adds three link groups: two with a source only and one with a target only. It
		/// also adds four selected calculated fields named Calculation0 to Calculation3.
		/// </summary>
		public static InspectorViewModel SampleReport {
			get {
				try {
					var vm = CreateSample(out var outerFields);
					var styleVm = new StyleInspectorViewModel(null, null) {
						Type = QueryPresentationType.ReportSummary
					};
					vm.Style = styleVm;

					LinkInspectorViewModel linkVm = vm.Link;
					linkVm.MasterQueryVmLinks.Add(NewMasterQueryVmLinkBuilderViewModel(vm, true, false));
					linkVm.MasterQueryVmLinks.Add(NewMasterQueryVmLinkBuilderViewModel(vm, true, false));
					linkVm.MasterQueryVmLinks.Add(NewMasterQueryVmLinkBuilderViewModel(vm, false, true));

					// Numbers the links within each group starting at 1, so a group with two links
					// shows 1 and 2.
					foreach( MasterQueryVmLinkBuilderViewModel vmLinkBuilderViewModel in linkVm.MasterQueryVmLinks ) {
						for( int i = 0; i < vmLinkBuilderViewModel.Links.Count; i++ ) {
							vmLinkBuilderViewModel.Links[i].DisplayIndex = i + 1;
						}
					}

					var calculations = Enumerable.Range(0, 4).Select(i => new CalculatedField { Name = "Calculation" + i, CustomDisplayLabel = "Calculation " + i }).Select(c => new CalculationNode(null, c, null) {
						IsSelected = true,
					});
					vm.ClientQueryVm.MasterQueryVms[0].CalculatedFields.AddRange(calculations);
					return vm;
				} catch( Exception e ) {
					// Rethrows with the full text of the original exception as the message.
					throw new Exception(e.ToString());
				}
			}
		}

		/// <summary>
		/// Creates a link group for the first master query that holds one sample link with the
		/// given source and target flags.
		/// </summary>
		private static MasterQueryVmLinkBuilderViewModel NewMasterQueryVmLinkBuilderViewModel(InspectorViewModel vm, bool hasSource, bool hasTarget) {
			var linkBuilder = new MasterQueryVmLinkBuilderViewModel(vm.ClientQueryVm.MasterQueryVms[0]) {
				Links = { LinkBuilderViewModel.CreateSample(hasSource, hasTarget) }
			};
			return linkBuilder;
		}

		public static InspectorViewModel SampleFormula {
			get {
				try {
					return CreateSample(out _);
				} catch( Exception e ) {
					throw new Exception(e.ToString());
				}
			}
		}

		/// <summary>
		/// Builds an inspector with a null callback, so Atlas is null throughout. The sample server
		/// query gets a sample table and all of its sample fields. One connection group shows those
		/// fields as selected data fields, and a second shows one selected filter per field with
		/// the value "*". Both groups are added to the Data tab.
		/// </summary>
		static InspectorViewModel CreateSample(out List<ScopeFieldVM> outFields) {
			var vm = new InspectorViewModel(null);

			var serverVm = new ServerQueryVM(default) {
				Relation = new NewRelation()
			};
			Wizards.Query.FieldVM.CreateSamples(out var table, out var outerFields);
			serverVm.AddDataSource(table);
			serverVm.SelectedFields.AddRange(outerFields);
			{
				var connectionGroup = new ConnectionGroup(ServiceBaseViewModel.CreateServiceSample("PRODUCTION", DataPlatform.ScopeDb));
				var querynode = new DataServerGroup(serverVm, null, null, Guid.Empty, true);
				IEnumerable<FieldNode> children = outerFields.Select(info => new FieldNode(querynode) {
					Name = info.Name,
					IsSelected = true
				});
				querynode.Fields.AddRange(children);

				connectionGroup.ServerQueries.Add(querynode);
				vm.Data.Connections.Add(connectionGroup);

				var connectionGroup2 = new ConnectionGroup(ServiceBaseViewModel.CreateServiceSample("PRODUCTION", DataPlatform.ScopeDb));
				var filterNode = new FilterServerGroup(false, serverVm, null, null, true);
				IEnumerable<FilterNode> filters = outerFields.Select(info => {
					FilterNode filter = FilterNode.CreateSample(info.Name, "*");
					filter.IsSelected = true;
					return filter;
				});
				filterNode.Filters.AddRange(filters);

				connectionGroup2.ServerQueries.Add(filterNode);
				vm.Data.Connections.Add(connectionGroup2);
			}

			// The sample fields are returned as well, for callers that need them.
			outFields = outerFields;
			return vm;
		}

		/// <summary>
		/// Opens a pane-modal query properties dialog for the current query; any failure, including
		/// while building the dialog, is shown as an error message.
		/// </summary>
		public RelayCommand ShowQueryPropertiesCommand => new RelayCommand(() => {
			try {
				QueryPropertiesEditorContainerViewModel dialogVM = QueryPropertiesEditorContainerViewModel.CreateForClientQuery(this.Atlas, this.ClientQueryVm);
				this.ShowPopup(ShowDialogParameter.CreatePaneModal(dialogVM).SetTitle("Query Properties"));
			} catch( Exception ex ) {
				this.Atlas.ShowErrorMessage("Failed to show queryVm properties", ex);
			}
		});

		public string Title { get; set; }

		/// <summary>
		/// The dialog is closed whichever tab removed the field.
		/// </summary>
		public void OnEditFieldRemoved(InspectorTab tab) => this.CloseFieldProperties();

	}

	/// <summary>
	/// Carries the field to edit, the navigation over its sibling fields, and the inspector tab
	/// that decides which sub-tab of the dialog is opened first.
	/// </summary>
	public sealed class InspectorEditFieldParameter {
		public InspectorEditFieldParameter(IEditField editField, InspectorEditFieldsNavigation navigation, InspectorTab inspectorTab) {
			this.InspectorTab = inspectorTab;
			this.Field = editField;
			this.Navigation = navigation;
		}

		public InspectorTab InspectorTab { get; }
		public IEditField Field { get; }
		public InspectorEditFieldsNavigation Navigation { get; }
	}
}
