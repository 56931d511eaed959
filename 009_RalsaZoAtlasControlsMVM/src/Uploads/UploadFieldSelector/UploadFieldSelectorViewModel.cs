/*
 * Runs the upload wizard step that picks fields for an upload query and keeps two selection lists
 * in step. The UploadFieldNode list in SelectedFields mirrors the FieldVM list in
 * ServerQueryMv.SelectedFields. Fields are added through UploadQuery.AddField. Removal edits the
 * query's list and the data source directly. A weak collection-changed handler on the query's list
 * rebuilds SelectedFields through LoadSelection. The constructor runs LoadQuery before
 * LoadSelection, because LoadSelection needs the primary field nodes and the lookup that LoadQuery
 * builds. The add-fields and field-properties popups are each shown through Callback.ShowPopup
 * with their own Navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.FieldEditors;
using RalsaZo.Atlas.Controls.MVM.Wizards.AddMoreFields;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;
using RalsaZo.Atlas.Controls.MVM.Uploads.NewWizard;
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.UploadFieldSelector
{
	/// <summary>
	/// Serves as the callback target for the add-more-fields dialog, the field nodes, the search
	/// box and the field properties editor's Next/Back navigation.
	/// </summary>
	public class UploadFieldSelectorViewModel : ViewModelBase, IAddMoreFieldsCallback, IFocusSearchBoxCallback,
		IUploadFieldNodeCallback, IFieldPropertiesEditorNavigation
	{
		/// <summary>
		/// Backing field for FilterText; the getter turns null into an empty string.
		/// </summary>
		private string _filterText;

		/// <summary>
		/// Maps each primary entity field name to its node in AllFields, so LoadSelection reuses
		/// those nodes instead of creating new ones. It is built with ToDictionary, which throws if
		/// two nodes share a name.
		/// </summary>
		private Dictionary<string, UploadFieldNode> PrimaryFieldsLookup { get; set; }

		/// <summary>
		/// Its Key is compared in LoadQuery to decide whether to reload the fields. Its Key is
		/// also used in LoadSelection to tell primary fields from fields of joined data sources.
		/// </summary>
		private NewDataSource PrimaryDataSource { get; set; }

		private Entity PrimaryEntity { get; set; }

		public SnippetsLibrarySelectorViewModel SnippetsLibrary { get; set; }

		/// <summary>
		/// Kept in the same order as ServerQueryMv.SelectedFields; MoveCommand and LoadSelection
		/// rely on matching indices.
		/// </summary>
		public ObservableCollection<UploadFieldNode> SelectedFields { get; } = new ObservableCollection<UploadFieldNode>();

		public ObservableCollection<UploadFieldNode> SearchResult { get; } = new ObservableCollection<UploadFieldNode>();
		/// <summary>
		/// The subset of AllFields that the primary entity lists in its "AutoReport" field group;
		/// each of these nodes has IsAutoReport set.
		/// </summary>
		public List<UploadFieldNode> AutoReportFields { get; set; }

		/// <summary>
		/// Holds one node per field of the primary entity only; nodes for fields of joined data
		/// sources are created on demand and never added here.
		/// </summary>
		public List<UploadFieldNode> AllFields { get; set; }

		private bool _isSnippetTabActive;

		/// <summary>
		///     Reference to the selected service.
		/// </summary>
		public ServiceViewModel Connection { get; set; }

		private IUploadFieldSelectorCallback _callback;

		/// <summary>
		/// Cleared and refilled on each ShowAddMoreFields and exposed to the add-more dialog as its
		/// RootNavigation.
		/// </summary>
		private Common.Navigation AddMoreNavigation { get; set; }

		Common.Navigation IAddMoreFieldsCallback.RootNavigation => AddMoreNavigation;

		public IUploadFieldSelectorCallback Callback
		{
			get => _callback;
			set => Set(() => Callback, ref _callback, value);
		}

		public NewUploadQuery UploadQuery { get; set; }

		/// <summary>
		///     Imports the selected snippet, or otherwise continues with the field selection
		/// </summary>
		public RelayCommand NextCommand =>
			new RelayCommand(() =>
				{
					// A new command is built on every get. It can't execute while the snippet tab
					// is active with no snippet chosen.
					if (IsSnippetTabActive && SnippetsLibrary.SelectedSnippet != null)
						Atlas.ImportSnippet(SnippetsLibrary.SelectedSnippet.SnippetNode.Snippet);
					else
						NextCallback();
				},
				() => !(IsSnippetTabActive && SnippetsLibrary.SelectedSnippet == null));

		/// <summary>
		///     New Wizard Query
		/// </summary>
		public ServerQueryVM ServerQueryMv { get; set; }

		private UploadQueryTemplate Template { get; set; }

		/// <summary>
		///     A built-in function in the NextCommand.
		///     Called when the Next button is clicked without opening the SnippetsLibrary.
		/// </summary>
		public Action NextCallback { get; set; }

		/// <summary>
		/// Returns a sample built by CreateSample; any exception is rethrown as a new Exception
		/// whose message is the full text of the original.
		/// </summary>
		public static UploadFieldSelectorViewModel SampleNormal
		{
			get
			{
				try
				{
					return CreateSample();
				}
				catch (Exception e)
				{
					throw new Exception(e.ToString());
				}
			}
		}

		/// <summary>
		/// Same as SampleNormal, but the first two of AllFields are put in SearchResult and the
		/// view starts in the Search state.
		/// </summary>
		public static UploadFieldSelectorViewModel SampleSearch
		{
			get
			{
				try
				{
					var sample = CreateSample();

					sample.SearchResult.AddRange(sample.AllFields.Take(2));

					sample.ActiveViewState = CommonViewState.Search;

					return sample;
				}
				catch (Exception e)
				{
					throw new Exception(e.ToString());
				}
			}
		}

		/// <summary>
		/// Setting this only stores the text; filtering runs when BeginSearchCommand executes.
		/// </summary>
		public string FilterText
		{
			get => _filterText ?? "";
			set => SetFilterText(value);
		}

		public Action FocusSearchBoxCallback { get; set; }

		/// <summary>
		///     Brings up the AddMoreFieldsUC
		/// </summary>
		public RelayCommand AddMoreCommand
		{
			get
			{
				// Opens the add-fields dialog on the primary data source with its relations tab
				// active.
				return new RelayCommand(() =>
				{
					try
					{
						ShowAddMoreFields(ServerQueryMv.PrimaryDataSource.Key, true);
					}
					catch (Exception ex)
					{
						Atlas.ShowErrorMessage("Unexpected error when adding more fields", ex);
					}
				});
			}
		}

		private void AddMoreForDataSource(string dataSourceKey)
		{
			ShowAddMoreFields(dataSourceKey, false);
		}

		/// <summary>
		/// Does nothing unless the client is logged on. It builds the table list from all query
		/// data sources, optionally navigates to a data source and opens the relations tab. It then
		/// makes the new view model the only and active entry of AddMoreNavigation before showing
		/// the popup.
		/// </summary>
		private void ShowAddMoreFields(string dataSourceKey, bool isShowRelations)
		{
			if (Atlas.Client.IsLoggedOn())
			{
				var outputFields = BuildAddMoreFields(ServerQueryMv.DataSources);

				var vm = new AddMoreFieldsViewModel(Atlas.GetService(Connection.Name), this, outputFields.ToList());

				if (!string.IsNullOrEmpty(dataSourceKey))
				{
					vm.NavigateTo(dataSourceKey);
				}

				if (isShowRelations)
				{
					vm.ActiveDataSourceFieldSelector.ActivateRelationsTab();
				}

				AddMoreNavigation.Clear();
				AddMoreNavigation.Push(vm);
				AddMoreNavigation.Active = vm;

				Callback.ShowPopup(AddMoreFieldsViewModel.GetDialogParameter(AddMoreNavigation).SetTitle("Add Fields"));
			}
		}

		/// <summary>
		/// Both lists move by the same From/To indices, so they stay aligned; From 0, To 2 turns
		/// A,B,C into B,C,A in each.
		/// </summary>
		public RelayCommand<DragMoveParameter> MoveCommand =>
			new RelayCommand<DragMoveParameter>(move =>
			{
				SelectedFields.Move(move.From, move.To);
				ServerQueryMv.SelectedFields.Move(move.From, move.To);
			});

		public bool IsSnippetTabActive
		{
			get => _isSnippetTabActive;
			set => Set(() => IsSnippetTabActive, ref _isSnippetTabActive, value);
		}

		/// <summary>
		/// Adds the joined table's data source to the query and links it under its parent. The
		/// parent is found by key, so it must already be in the query.
		/// </summary>
		public void OnJoinMainTable(TableInfo mainTable)
		{
			var parentKey = mainTable.ParentDataSource.Key;

			var parentDs = ServerQueryMv.GetDataSource(parentKey);
			var childDs = mainTable.Info;
			ServerQueryMv.AddDataSource(childDs);
			parentDs.ChildDataSources.Add(childDs);
		}

		public ApplicationState State { get; set; }

		/// <summary>
		/// Null whenever no Callback is set, as in the samples.
		/// </summary>
		public IAtlasController Atlas =>
			Callback?.Atlas;

		/// <summary>
		/// The IsSelected check makes re-adding a selected node a no-op, so bulk adds never
		/// duplicate fields.
		/// </summary>
		public void OnAddField(UploadFieldNode fieldNode)
		{
			if (!fieldNode.IsSelected)
			{
				fieldNode.IsSelected = true;
				SelectedFields.Add(fieldNode);

				var fieldVm = fieldNode.Info;
				UploadQuery.AddField(Atlas, Template, fieldVm);
			}
		}


		/// <summary>
		/// Reverses a selection in three places: the node and SelectedFields,
		/// ServerQueryMv.SelectedFields, and the data source's own Fields. When the query handler
		/// is registered, the removal from the query's list also triggers LoadSelection.
		/// </summary>
		public void OnRemoveField(UploadFieldNode fieldNode)
		{
			if (fieldNode.IsSelected)
			{
				fieldNode.IsSelected = false;
				SelectedFields.Remove(fieldNode);

				var info = fieldNode.Info;
				ServerQueryMv.SelectedFields.Remove(info);
				var dataSource = info.DataSource;
				dataSource.Fields.Remove(info);
			}
		}

		/// <summary>
		/// Builds the key a child data source would get from the parent key, the field name, the
		/// relation type and the table name. It reuses that data source if the query already has
		/// it, or adds a new main table. It then opens the add-fields dialog on it without the
		/// relations tab.
		/// </summary>
		public void OnBrowseMainTable(UploadFieldNode fieldNode)
		{
			try
			{
				var mainTable = fieldNode.MainTable;

				var tableName = mainTable.GetName();
				var tableLabel = mainTable.GetLabel();

				var relationType = mainTable.DsType;
				var fieldName = fieldNode.Info.Name;

				var relatedField = mainTable.Attributes["RelatedField"];

				var parentDataSource = fieldNode.Info.DataSource;

				var key = Constants.CreateChildDataSourceKey(
					Constants.CreateFieldKey(parentDataSource.Key, fieldNode.Info.Name),
					relationType, tableName);

				var newDataSource = ServerQueryMv.GetDataSource(key);

				if (newDataSource == null)
					newDataSource = ServerQueryMv.AddMainTable(parentDataSource, tableName, tableLabel, relationType,
						fieldName, relatedField);

				var dsKey = newDataSource.Key;

				AddMoreForDataSource(dsKey);
			}
			catch (Exception ex)
			{
				Atlas.ShowErrorMessage("Unexpected error when browsing main table fields", ex);
			}
		}

		/// <summary>
		/// Clears the other nodes' flags first so at most one node is IsEditing, which Next and
		/// Back depend on. It resets the editor's navigation stack and opens the popup only when it
		/// isn't already open, so Next/Back reuse the open dialog.
		/// </summary>
		public void OnEditProperties(UploadFieldNode fieldNode)
		{
			ClearEditingFlags();
			fieldNode.IsEditing = true;
			var editFieldVm = new FieldEditorsBuilder(Atlas)
				.BuildForUploadWizardField(
					UploadQuery,
					Template, fieldNode.Info,
					FieldPropertiesEditor.OnPick,
					Callback.ShowPopup,
					FieldPropertiesNavigation);

			FieldPropertiesEditor.SetActiveEditor(editFieldVm, true);

			FieldPropertiesNavigation.Clear();
			FieldPropertiesNavigation.Push(FieldPropertiesEditor);
			FieldPropertiesNavigation.SetActive(FieldPropertiesEditor, true);

			if (!FieldPropertiesDialogParameter.IsOpen)
			{
				Callback.ShowPopup(FieldPropertiesDialogParameter);
			}
		}

		/// <summary>
		/// Reloads the selection after the delete so SelectedFields again matches
		/// ServerQueryMv.SelectedFields.
		/// </summary>
		public void OnDeleteTable(TableInfo table)
		{
			try
			{
				UploadQuery.DeleteDataSource(Template, table.Info);
				LoadSelection();
			}
			catch (Exception e)
			{
				Callback.Atlas.ShowErrorMessage("Failed to delete data source", e);
			}
		}

		private void ClearEditingFlags()
		{
			foreach (var field in SelectedFields)
				field.IsEditing = false;
		}

		private UploadFieldNode CreateFieldNode(EntityField field, FieldVM fieldVmInfo)
		{
			return new UploadFieldNode(field, this, fieldVmInfo);
		}

		public bool IsNumericOnly { get; set; }

		/// <summary>
		/// Passes null callback and template, so the constructor skips query loading and Atlas
		/// stays null. The Select is lazy and runs during AddRange. The first node gets a main
		/// table, nodes 2–3 are selected, and the first three are auto-report fields.
		/// </summary>
		private static UploadFieldSelectorViewModel CreateSample()
		{
			var vm = new UploadFieldSelectorViewModel(null, null, null, false, null);


			FieldVM.CreateSamples(out var dataSource, out var allEntityFields);

			vm.PrimaryDataSource = dataSource;
			vm.Connection = ServiceBaseViewModel.CreateServiceSample(DataPlatform.AX2012, "AX7");
			vm.State = ApplicationState.CreateSample();

			var fieldNodes = allEntityFields.Select(info =>
			{
				var n = new UploadFieldNode(vm) { Name = info.Name };

				info.DataProperties.Aggregation = Aggregation.Sum;
				info.DataProperties.SortOrder = SortOrder.None;
				info.StyleProperties.IsVisible = false;
				info.DataProperties.DateRounding = DataRoundingType.None;

				n.LoadInfo(info);

				return n;
			});


			vm.AllFields.AddRange(fieldNodes);
			vm.AllFields[0].MainTable = new Entity();

			foreach (var selected in vm.AllFields.Skip(1).Take(2))
			{
				selected.IsSelected = true;
				vm.SelectedFields.Add(selected);
			}

			foreach (var auto in vm.AllFields.Take(3))
			{
				auto.IsAutoReport = true;
				vm.AutoReportFields.Add(auto);
			}

			vm.SnippetsLibrary = SnippetsLibrarySelectorViewModel.SampleNormal;

			return vm;
		}

		/// <summary>
		/// Matches case-insensitively, by upper-casing both sides, against Name or DisplayLabel;
		/// filter "num" matches a name "ItemNumber". A blank or whitespace filter gives an empty
		/// result.
		/// </summary>
		private void Search()
		{
			IEnumerable<UploadFieldNode> searchResult = new UploadFieldNode[] { };

			if (!string.IsNullOrWhiteSpace(FilterText))
			{
				searchResult = AllFields.Where(node =>
					node.Info.Name.ToUpper().Contains(FilterText.ToUpper()) ||
					node.Info.DisplayLabel.ToUpper().Contains(FilterText.ToUpper()));
			}

			SearchResult.Clear();
			SearchResult.AddRange(searchResult);
		}

		private void SetFilterText(string value)
		{
			Set(() => FilterText, ref _filterText, value);
		}

		private IEnumerable<TableInfo> BuildAddMoreFields(IList<NewDataSource> dataSources)
		{
			return AddMoreFieldsViewModel.BuildOutputFields(Atlas, Connection.Name, dataSources);
		}

		/// <summary>
		/// Used as the field properties editor's BrowseFieldTableAction; it opens the add-fields
		/// dialog on the field's own data source.
		/// </summary>
		private void OnBrowseFieldTable(FieldVM fieldVm)
		{
			try
			{
				AddMoreForDataSource(fieldVm.DataSource.Key);
			}
			catch (Exception e)
			{
				Atlas.ShowErrorMessage("Unexpected error when browsing table fields", e);
			}
		}

		/// <summary>
		/// Rebuilds SelectedFields in the query's order. Primary fields reuse their AllFields node
		/// and throw if the name is missing from the lookup. Other fields get new nodes from the
		/// entity named by their data source. Finally MainTable is recomputed for every node.
		/// </summary>
		private void LoadSelection()
		{
			var newList = new List<UploadFieldNode>();

			// Resetting every flag first leaves primary fields no longer in the query unselected.
			foreach (var node in AllFields) node.IsSelected = false;

			foreach (var fieldVm in ServerQueryMv.SelectedFields)
			{
				UploadFieldNode fieldNode;
				if (fieldVm.DataSource.Key.Equals(PrimaryDataSource.Key))
				{
					if (PrimaryFieldsLookup.ContainsKey(fieldVm.Name))
					{
						fieldNode = PrimaryFieldsLookup[fieldVm.Name];
					}
					else
					{
						throw new Exception($"Selected fieldVm {fieldVm.Name} not found");
					}
				}
				else
				{
					var entity = Atlas.EntityByName(Connection.Name, fieldVm.DataSource.Name);

					var field = entity.Fields[fieldVm.Name];
					fieldNode = CreateFieldNode(field, fieldVm);
				}

				fieldNode.IsSelected = true;
				fieldNode.LoadInfo(fieldVm);
				newList.Add(fieldNode);
			}
			// The new list is built before SelectedFields is touched, so an exception in the loop
			// leaves the previous list shown.
			SelectedFields.Clear();
			SelectedFields.AddRange(newList);

			foreach (var node in SelectedFields.Concat(AllFields))
				node.MainTable = Atlas.MainTable(Connection.Name, node.Info.DataSource.Name, node.Info.Name);
		}

		/// <summary>
		/// Always re-registers the query handler. It loads the primary fields, lookup and
		/// auto-report fields only when the connection name or the primary data source key differs
		/// from what is held.
		/// </summary>
		private void LoadQuery()
		{
			RegisterQueryChangedHandler();

			// True on the first call, when PrimaryDataSource is still null.
			var primaryDataSourceChanged = PrimaryDataSource?.Key != ServerQueryMv.PrimaryDataSource.Key;

			if ((Connection?.Name != ServerQueryMv.Connection.Name) | primaryDataSourceChanged)
			{
				Connection = ServerQueryMv.Connection.Service;
				PrimaryDataSource = ServerQueryMv.PrimaryDataSource;

				PrimaryEntity =
					Atlas.EntityByName(Connection.Name, PrimaryDataSource.Name);

				foreach (var field in PrimaryEntity.Fields.Values)
				{
					var fieldNode = CreateFieldNode(field, new FieldVM(PrimaryDataSource, field));
					AllFields.Add(fieldNode);
				}

				PrimaryFieldsLookup = AllFields.ToDictionary(node => node.Info.Name);

				// Auto-report group entries with no matching primary field are skipped.
				foreach (var autoReportField in PrimaryEntity.GroupFieldsDefault("AutoReport"))
				{
					if (PrimaryFieldsLookup.ContainsKey(autoReportField.GetName()))
					{
						var selectedField = PrimaryFieldsLookup[autoReportField.GetName()];
						AutoReportFields.Add(selectedField);
						selectedField.IsAutoReport = true;
					}
				}
			}
		}

		/// <summary>
		/// Removing before adding keeps exactly one subscription across repeated calls.
		/// CollectionChangedEventManager is a weak event manager, so the query's list doesn't keep
		/// this view model alive.
		/// </summary>
		private void RegisterQueryChangedHandler()
		{
			if (ServerQueryMv != null)
			{
				CollectionChangedEventManager.RemoveHandler(ServerQueryMv.SelectedFields, OnQueryFieldsChanged);
				CollectionChangedEventManager.AddHandler(ServerQueryMv.SelectedFields, OnQueryFieldsChanged);
			}
		}

		private void OnQueryFieldsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			LoadSelection();
		}

		/// <summary>
		/// Drops the query subscription made in RegisterQueryChangedHandler.
		/// </summary>
		public override void Cleanup()
		{
			base.Cleanup();
			if (ServerQueryMv != null)
			{
				CollectionChangedEventManager.RemoveHandler(ServerQueryMv.SelectedFields, OnQueryFieldsChanged);
			}
		}

		public override string ToString()
		{
			return $"FieldSelector ({GetHashCode()}): {(Callback != null ? "Has callback" : "No callback")}";
		}

		#region Ctor

		/// <summary>
		/// NextCallback and IsNumericOnly are set only when a template is given. The query is
		/// loaded only when callback, template and ServerQueryMv are all present. The field
		/// properties editor is always created.
		/// </summary>
		public UploadFieldSelectorViewModel(
			IUploadFieldSelectorCallback callback,
			NewUploadQuery uploadQuery,
			UploadQueryTemplate template,
			bool numericFieldsOnly,
			Action nextCallback)
		{
			Callback = callback;
			UploadQuery = uploadQuery;
			AddMoreNavigation = new Common.Navigation();
			AllFields = new List<UploadFieldNode>();
			AutoReportFields = new List<UploadFieldNode>();
			ActiveViewState = CommonViewState.Normal;

			Template = template;
			if (Template != null)
			{
				ServerQueryMv = Template.ServerQueryVm;
				NextCallback = nextCallback;
				IsNumericOnly = numericFieldsOnly;

				if (Callback != null && ServerQueryMv != null)
				{
					State = Atlas.State;
					LoadQuery();
					LoadSelection();
				}
			}



			FieldPropertiesEditor = new FieldPropertiesEditorViewModel(Atlas, true)
			{
				BrowseFieldTableAction = OnBrowseFieldTable,
				UnhideAction = () =>
				{
					FieldPropertiesDialogParameter.Unhide();
				},
				HideAction = () =>
				{
					FieldPropertiesDialogParameter.Hide();
				},
				Navigation = this
			};

			FieldPropertiesNavigation = new Common.Navigation();
			FieldPropertiesNavigation.Push(FieldPropertiesEditor);
			FieldPropertiesNavigation.SetActive(FieldPropertiesEditor, true);

			// Closing the properties dialog clears every IsEditing flag.
			FieldPropertiesDialogParameter = ShowDialogParameter
				.CreatePaneModal(FieldPropertiesNavigation)
				.OnClose(ClearEditingFlags);
		}

		#endregion

		private FieldPropertiesEditorViewModel FieldPropertiesEditor { get; set; }
		private Common.Navigation FieldPropertiesNavigation { get; set; }

		private ShowDialogParameter FieldPropertiesDialogParameter { get; set; }

		/// <summary>
		/// Finds the selected node by data source key and field name; First throws if no selected
		/// node matches.
		/// </summary>
		void IAddMoreFieldsCallback.OnFieldRemoved(FieldInfo fieldInfo, TableInfo table)
		{
			var dsKey = table.Key;
			var fieldName = fieldInfo.Name;
			var nodeToRemove = SelectedFields.First(node => node.Info.IsEqual(dsKey, fieldName));

			OnRemoveField(nodeToRemove);
		}

		/// <summary>
		/// For the primary data source it reuses the AllFields node so its flags stay shared. For
		/// other data sources it wraps the field in a new node bound to the data source found by
		/// key.
		/// </summary>
		void IAddMoreFieldsCallback.OnFieldAdded(FieldInfo fieldInfo, TableInfo table)
		{
			var dsKey = table.Key;

			var dataSource = ServerQueryMv.GetDataSource(dsKey);

			var fieldName = fieldInfo.Name;

			UploadFieldNode fieldToAdd;
			if (dsKey.Equals(PrimaryDataSource.Key))
			{
				fieldToAdd = AllFields.First(n => n.Info.Name.Equals(fieldName));
			}
			else
			{
				fieldToAdd = CreateFieldNode(fieldInfo.EntityField, new FieldVM(dataSource, fieldInfo.EntityField));
			}

			OnAddField(fieldToAdd);
		}

		/// <summary>
		///     Command to remove all selected fields from the current datasource.
		/// </summary>
		public RelayCommand RemoveAllCommand => new RelayCommand(
			() =>
			{
				try
				{
					// Loops over AllFields, not SelectedFields, so the list being changed isn't
					// the one iterated. Only primary-entity fields are removed, and unselected
					// nodes are skipped by OnRemoveField.
					foreach (var field in AllFields)
						OnRemoveField(field);
				}
				catch (Exception e)
				{
					Atlas.ShowErrorMessage("Unexpected error when removing all fields", e);
				}
			});

		public RelayCommand ShowPropertiesCommand => new RelayCommand(() =>
		{
			// Opens the query properties in a modal pane with the title editable.
			var propertiesNav =
				new UploadQueryPropertiesViewModel(Atlas, UploadQuery) { IsTitleEditable = true };

			Callback.ShowPopup(ShowDialogParameter.CreatePaneModal(propertiesNav).SetTitle("PROPERTIES"));
		});

		/// <summary>
		/// Since OnAddField skips selected nodes, running AddAllFields after AddAutoReportFields
		/// adds only the remaining fields.
		/// </summary>
		public RelayCommand AddAutoReportFieldsCommand => new RelayCommand(() => { AddFields(AutoReportFields); });
		public RelayCommand AddAllFieldsCommand => new RelayCommand(() => { AddFields(AllFields); });
		public RelayCommand AddSearchFieldsCommand => new RelayCommand(() => { AddFields(SearchResult); });

		private void AddFields(IList<UploadFieldNode> fields)
		{
			try
			{
				foreach (var field in fields)
					OnAddField(field);
			}
			catch (Exception e)
			{
				Atlas.ShowErrorMessage("Unexpected error when adding fields", e);
			}
		}

		/// <summary>
		/// Opens the next selected field; for example, editing index 1 of 3 opens index 2. Nothing
		/// happens on the last field or when none is being edited.
		/// </summary>
		void IFieldPropertiesEditorNavigation.Next()
		{
			var editingList = SelectedFields;
			var editing = SelectedFields.FirstOrDefault(f => f.IsEditing);
			if (editing != null)
				if (editingList.Last() != editing)
					OnEditProperties(editingList[editingList.IndexOf(editing) + 1]);
		}

		/// <summary>
		/// Works on a snapshot list; editing index 2 opens index 1, and nothing happens on the
		/// first field.
		/// </summary>
		void IFieldPropertiesEditorNavigation.Back()
		{
			var editingList = SelectedFields.ToList();
			var editing = editingList.FirstOrDefault(f => f.IsEditing);

			if (editing != null)
				if (editingList.First() != editing)
					OnEditProperties(editingList[editingList.IndexOf(editing) - 1]);
		}

		private CommonViewState _activeViewState;

		public CommonViewState ActiveViewState
		{
			get => _activeViewState;
			set => Set(() => ActiveViewState, ref _activeViewState, value);
		}

		/// <summary>
		/// Switches to the search view and filters AllFields by the current FilterText.
		/// </summary>
		public RelayCommand BeginSearchCommand => new RelayCommand(
			() =>
			{
				ActiveViewState = CommonViewState.Search;
				Search();
			});

		/// <summary>
		/// Clears the filter and the results, returns to the normal view and refocuses the search
		/// box.
		/// </summary>
		public RelayCommand CancelSearchCommand => new RelayCommand(
			() =>
			{
				SetFilterText(string.Empty);
				SearchResult.Clear();
				ActiveViewState = CommonViewState.Normal;
				FocusSearchBoxCallback?.Invoke();
			});
	}
}
