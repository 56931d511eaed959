/*
 * Coordinates the document's left and right task panes. The left pane shows the query inspector or
 * a style inspector, and the right pane shows document settings tabs or the upload and batch hubs.
 * Each pane is created on first use through a Lazy that finds or creates the host pane and binds
 * its PaneViewModel to that side's Navigation. Selection changes and inserts go through
 * CheckQueryAtSelection, which records the selected query in Atlas.State, and UpdatePanesWithQuery
 * then refreshes only the visible panes. RightPaneState records what the right pane shows, so the
 * settings refresh is skipped while a hub is shown.
 */
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.DocumentProperties.Navigation;
using RalsaZo.Atlas.Controls.MVM.DocumentProperties.Parameters;
using RalsaZo.Atlas.Controls.MVM.DocumentProperties.PropertiesContainer;
using RalsaZo.Atlas.Controls.MVM.Inspectors;
using RalsaZo.Atlas.Controls.MVM.Properties;
using RalsaZo.Atlas.Controls.MVM.Uploads;
using RalsaZo.Atlas.Controls.MVM.VerifyConnection;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Panes
{
	public class PanesNavigation : IAtlasPanes
	{
		public PanesNavigation(IAtlasController atlas, IAddInDocument document)
		{
			Atlas = atlas;
			Document = document;
			LeftPaneContent = new PaneViewModel();
			RightPaneContent = new PaneViewModel();
			BottomPaneContent = new PaneViewModel();
			LeftNavigation = new Common.Navigation();
			RightNavigation = new Common.Navigation();
			// Create panes
			LeftPane = new AtlasTaskPane(new Lazy<IAtlasTaskPane>(() => GetOrCreatePane(TaskPaneId.Left)), LeftNavigation, Atlas.View);
			RightPane = new AtlasTaskPane(new Lazy<IAtlasTaskPane>(() => GetOrCreatePane(TaskPaneId.Right)), RightNavigation, Atlas.View);
			// Must run after LeftPane is assigned, because the inspector is built with LeftPane as
			// its host.
			ReportInspector = CreateQueryInspector();
		}

		private PaneViewModel BottomPaneContent { get; set; }
		private PaneViewModel LeftPaneContent { get; set; }
		private PaneViewModel RightPaneContent { get; set; }

		private AtlasTaskPane LeftPane { get; set; }
		public AtlasTaskPane RightPane { get; set; }

		private Navigation LeftNavigation { get; set; }
		private Navigation RightNavigation { get; set; }

		private DocumentNavigationViewModel DocumentNavigationPane
		{
			// Builds a new navigation view model on every read, so each settings pane gets its
			// own.
			get
			{
				return new DocumentNavigationViewModel(Atlas, Atlas.Core);
			}
		}

		public void ShowParametersPane()
		{
			var propertiesPane = ShowDocumentPropertiesPane();
			// ShowDocumentPropertiesPane builds a fresh settings pane on each call, so the tab is
			// chosen after that pane has been pushed.
			propertiesPane.ActiveItem = propertiesPane.ParametersTab;
		}

		public void ShowInspector(ClientQuery query, ShowInspectorOption option)
		{
			ShowInspector(ReportInspector, query, option);
		}

		private void ShowInspector(QueryInspector inspector, ClientQuery query, ShowInspectorOption option)
		{
			// The inspector is shown only when the connection check reports the query's
			// connections as valid; otherwise the user gets an error and the inspector stays as it
			// was.
			VerifyConnectionViewModel.VerifyConnection(
				new IQuery[] { query },
				isConnectionValid =>
				{
					if (isConnectionValid)
					{
						inspector.ShowInspector(query, option);
					}
					else
					{
						Atlas.ShowErrorMessage("One or more connections in the queryVm is invalid.");
					}
				},
				Atlas);
		}

		public void ShowUploadHub()
		{
			// Marking the right pane as Upload stops UpdatePanesWithQuery from refreshing the
			// right navigation while the hub is shown.
			RightPaneState = PaneState.Upload;
			UploadBatchManager batchManager = new UploadBatchManager(Atlas, RightPane);
			batchManager.ShowUploadHub();
		}

		public void ShowBatchHub()
		{
			RightPaneState = PaneState.Upload;
			UploadBatchManager batchManager = new UploadBatchManager(Atlas, RightPane);
			batchManager.ShowBatchHub();
		}

		public void ShowNavigation()
		{
			var propertiesPane = ShowDocumentPropertiesPane();
			propertiesPane.ActiveItem = propertiesPane.NavigationTab;
		}

		private DocumentSettingsPaneViewModel ShowDocumentPropertiesPane()
		{
			// Throws when there is no core or the right task pane cannot be obtained, so callers
			// that set ActiveItem never receive null.
			if (Atlas.Core != null)
			{
				var pane = RightPane;
				var taskPane = pane.GetTaskPane();
				if (taskPane != null)
				{
					var propertiesPane = CreateDocumentPropertiesPane(pane);
					// Clearing first drops earlier right-pane pages, so the settings pane becomes
					// the only navigation entry.
					pane.Navigation.Clear();
					pane.Navigation.PushActive(propertiesPane, true);

					taskPane.Visible = true;

					RightPaneState = PaneState.Properties;

					return propertiesPane;
				}
				throw new Exception("Application does not support right pane");
			}
			throw new Exception("Application does not support control navigation");
		}

		public void ShowStyleInspector()
		{
			// With a query at the selection, opens the query inspector on its Style tab; otherwise
			// it falls back to the add-in's style inspectors and does nothing when there are none.
			ClientQuery q = CheckQueryAtSelection();
			if (q != null)
			{
				ShowInspector(q, new ShowInspectorOption(true, true)
				{
					ActiveTab = InspectorTab.Style,
					IsSnippet = false,
				});
			}
			else
			{
				var list = Atlas.AtlasAddIn.GetStyleInspectors();
				if (list.Any())
				{
					var pane = LeftPane.GetTaskPane();
					if (pane != null && !pane.Visible)
					{
						pane.Visible = true;
					}
					InternalShowOptionsInspector(list);
				}
			}
		}

		public ClientQuery CheckQueryAtSelection()
		{
			// Stores the first query at the selection, or null when there is none, so a selection
			// without a query also clears the recorded query.
			ClientQuery first = Atlas.AtlasAddIn.GetQueriesAtSelection(Atlas.Core.GetActiveSelection()).FirstOrDefault();
			Atlas.State.QueryInSelection = first;
			return first;
		}

		public void OnSelectionChanged()
		{
			// While the ignore flag is set, selection changes update neither Atlas.State nor the
			// panes.
			if (!IsIgnoreSelectionChanges)
			{
				var query = CheckQueryAtSelection();
				UpdatePanesWithQuery(query, false);
			}
		}

		public void ShowCacheList()
		{
			var propertiesPane = ShowDocumentPropertiesPane();
			propertiesPane.ActiveItem = propertiesPane.CacheListTab;
		}

		public void OnQueryInserted(ClientQuery query)
		{
			// Force-loads the inserted query in a visible left inspector, then refreshes the right
			// navigation whatever RightPaneState is.
			UpdatePanesWithQuery(query, true);
			RightPane.Navigation.Update();
		}

		private void InternalShowOptionsInspector(List<IStyleInspector> inspectors)
		{
			// Only the last inspector in the list is shown, and it replaces whatever the left
			// navigation held.
			var inspector = inspectors.LastOrDefault();
			if (inspector != null)
			{
				LeftPane.Navigation.Clear();
				LeftPane.Navigation.PushActive(inspector, true);
			}
		}

		private bool IsIgnoreSelectionChanges { get; set; }

		private void UpdatePanesWithQuery(ClientQuery query, bool isForceLoadQuery)
		{
			if (query != null)
			{
				// left.
				bool isLeftVisible = false;

				var leftPane = LeftPane;
				if (leftPane == LeftPane && leftPane.IsVisible())
				{
					isLeftVisible = true;
				}

				// A hidden left pane is left alone; a visible one gets the inspector with
				// UseLastActiveTab set and Data named as the tab.
				if (isLeftVisible)
				{
					ShowInspector(query, new ShowInspectorOption(isForceLoadQuery, true)
					{
						UseLastActiveTab = true,
						ActiveTab = InspectorTab.Data,
						IsSnippet = false,
					});
				}
			}
			else
			{ // no query.
				var leftPane = LeftPane;
				if (leftPane.IsVisible())
				{
					// Without a query, the left pane is switched to the add-in's style inspectors
					// only when it already shows style content, either the inspector's Style tab
					// or a style inspector page, so style editing follows the selection.
					var b1 = ReportInspector.ActiveTab == InspectorTab.Style;
					var b2 = false;
					if (leftPane.Navigation != null)
					{
						b2 = leftPane.Navigation.Active is IStyleInspector;
					}
					if (b1 || b2)
					{ // Adjust the inspector.
						var list = Atlas.AtlasAddIn.GetStyleInspectors();
						if (list.Any())
						{
							InternalShowOptionsInspector(list);
						}
					}
				}
			}

			bool isRightVisible = false;
			{
				var pane = RightPane;
				if (pane.IsVisible())
				{
					isRightVisible = true;
				}
				// The right navigation is refreshed only while it shows document settings and is
				// visible.
				if (RightPaneState == PaneState.Properties)
				{
					if (isRightVisible)
					{
						RightNavigation.Update();
					}
				}
			}
		}

		public void CloseAllPanes()
		{
			// Checking IsValueCreated first keeps closing from forcing a pane to be created just
			// to hide it.
			if (LeftPane.LazyPane.IsValueCreated && LeftPane.GetTaskPane() != null)
			{
				LeftPane.GetTaskPane().Visible = false;
			}
			if (RightPane.LazyPane.IsValueCreated && RightPane.GetTaskPane() != null)
			{
				RightPane.GetTaskPane().Visible = false;
			}
		}

		public PaneState RightPaneState { get; set; }

		public IAddInDocument Document { get; private set; }

		public IAtlasController Atlas { get; set; }

		#region Pane Factory

		private IAtlasTaskPane FindPane(TaskPaneId id)
		{
			return Document.FindPane(id);
		}

		private IAtlasTaskPane GetOrCreatePane(TaskPaneId id)
		{
			// Reuses an existing host pane for this id before creating one; a null result is
			// returned as is, and the Lazy keeps it.
			var pane = FindPane(id) ?? Document.CreatePane(id);

			if (pane != null)
			{
				PaneViewModel paneViewModel;
				switch (id)
				{
					case TaskPaneId.Left:
						// Passing false binds the navigation as content without calling Update on
						// it while the pane is being created.
						this.LeftPaneContent.SetContent(LeftNavigation, false);
						paneViewModel = LeftPaneContent;
						break;
					case TaskPaneId.Right:
						this.RightPaneContent.SetContent(RightNavigation, false);
						paneViewModel = RightPaneContent;
						break;
					case TaskPaneId.Bottom:
						paneViewModel = BottomPaneContent;
						break;
					default:
						throw new ArgumentOutOfRangeException("id");
				}
				pane.SetViewModel(paneViewModel);
			}
			return pane;
		}
		#endregion

		private void OnInsertCacheQueryFromInspector(RunQueryParameter parameter)
		{
			try
			{
				var result = Atlas.InsertQuery(parameter);
				// Shows the cache list only after the insert completes; a failure from the insert
				// is reported to the user rather than thrown.
				if (result.IsCompleted)
				{
					ShowCacheList();
				}
			}
			catch (Exception e)
			{
				Atlas.ShowErrorMessage("Failed to update cache", e);
			}
		}

		private void OnInsertReportingQuery(RunQueryParameter parameter)
		{
			try
			{
				var result = Atlas.InsertQuery(parameter);
				if (result.IsCompleted)
				{
					// The inserted query becomes the active one only when the insert has
					// completed.
					Atlas.SetActiveQuery(parameter.Query);
				}
			}
			catch (Exception e)
			{
				Atlas.View.ShowErrorMessage("Failed to insert query", e);
			}
		}

		private void OnQueryPaneRefresh(RunQueryParameter parameter)
		{
			try
			{
				Atlas.SetActiveQuery(parameter.Query);
			}
			catch (Exception e)
			{
				Atlas.View.ShowErrorMessage("Failed to insert query", e);
			}
		}

		private QueryInspector ReportInspector { get; }

		private QueryInspector CreateQueryInspector()
		{
			return new QueryInspector(Atlas,
				  LeftPane,
				  "Inspector",
				  OnInsertReportingQuery,
				  OnQueryPaneRefresh,
				  query =>
				  {
					  // Inserting from the inspector is allowed only while no query is selected in
					  // Atlas.State.
					  var canInsert = !Atlas.State.IsQuerySelected;
					  return canInsert;
				  });
		}

		private DocumentSettingsPaneViewModel CreateDocumentPropertiesPane(AtlasTaskPane pane)
		{
			var navigationPane = DocumentNavigationPane;

			// The parameters pane gets the host pane's ShowPopup, so it can open popups in that
			// same pane.
			var parameterPane = new ParametersPaneViewModel(Atlas, pane.ShowPopup);
			// build.
			return new DocumentSettingsPaneViewModel(Atlas, parameterPane, navigationPane);
		}
	}
}
