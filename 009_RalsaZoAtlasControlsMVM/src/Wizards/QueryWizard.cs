/*
 * Drives the query wizard shown in the task pane. CreateNewType prepares a shared ServerQueryVM
 * and the extra query properties for the chosen object type; a field type is instead inserted at
 * once and the pane is hidden. The step methods then build field and merge pages from that query
 * and push them onto the QueryPaneWizard, so ServerQueryVm and Wizard must be set before they run.
 * The class also answers the field, filter and snippet pages as their callback, and it refreshes
 * the filters page button whenever the controller state changes. SampleBuilder supplies a fixed
 * four-page wizard for the designer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Panes;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldSelector;
using RalsaZo.Atlas.Controls.MVM.Wizards.FilterSelector;
using RalsaZo.Atlas.Controls.MVM.Wizards.MergeFields;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query.Presentation;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;
using RalsaZo.Atlas.Controls.MVM.Wizards.TableSelector;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;

namespace RalsaZo.Atlas.Controls.MVM.Wizards
{
  /// <summary>
  /// Passed as the callback to the pages it creates, so their Next, popup and snippet actions come
  /// back here.
  /// </summary>
  public class QueryWizard : ISnippetsLibraryManagerCallback, INewOptionsCallback, ITableSelectorCallback, IFieldSelectorCallback, IFilterSelectorCallback
  {
      /// <summary>
      /// Extra per-type properties handed to each new field selector. CreateNewType fills it, and
      /// the list is cleared only when a new ServerQueryVM is created.
      /// </summary>
      private List<IQueryProperties>          QueryProperties { get; } = new List<IQueryProperties>();

      /// <summary>
      /// Kept so that the previous field selector can be cleaned up before a replacement is built.
      /// </summary>
      private FieldSelectorViewModel          LastFieldsStep { get; set; }
      private FilterSelectorViewModel         LastFilterStep { get; set; }
      

      public QueryWizard(IAtlasController atlas, AtlasTaskPane pane, Action<RunQueryParameter> queryBuiltCallback, WizardSnippetSelectedDelegate createQueryFromSnippetCallback)
      {
          Atlas = atlas;
          QueryBuiltCallback = queryBuiltCallback;
          
          // Wraps the caller's delegate so that it always receives this wizard first, then the
          // snippet and the query type.
          CreateQueryFromSnippetCallback = (snippet, queryType) => createQueryFromSnippetCallback(this, snippet, queryType);

          Pane = pane;

          // An empty property name matches every change on the state. Any change therefore
          // refreshes the filters Next label, because Insert or Replace depends on whether a query
          // is in the selection.
          PropertyChangedEventManager.AddHandler(Atlas.State, (a, b) =>
          {
              if (FiltersWizardPage != null) FiltersWizardPage.NextLabel = GetFiltersNextLabel();         
          }, string.Empty);
      }

      private AtlasTaskPane             Pane { get; }
      private Action<RunQueryParameter> QueryBuiltCallback { get; }
      private Action<AtlasSnippet, QueryPresentationType> CreateQueryFromSnippetCallback { get; set; }
      private WizardState               State { get; set; }
      private QueryPaneWizard           Wizard { get; set; }
      public IAtlasController              Atlas { get; set; }
      private Navigation                Navigation { get { return Pane.Navigation; } }
      internal ServerQueryVM            ServerQueryVm { get; set; }


      /// <summary>
      /// The caller disposes the returned scope to end the busy cursor.
      /// </summary>
      private IDisposable CreateBusyScope()
      {
          return Atlas.View.CreateBusyCursor();
      }

      private bool                      IsShowMergeFieldsStep { get; set; }
      private ClientQueryVM             MergeQueryVm { get; set; }


      /// <summary>
      /// Builds the field selection page for the current query and makes it the active step.
      /// Calculate-on-subtotal is offered only for Balance queries.
      /// </summary>
      private FieldWizardItem AddFieldsStep()
      {
          var showCalculateOnSubtotal = ServerQueryVm.Type == QueryPresentationType.Balance;

          if (LastFieldsStep != null)
          {
              LastFieldsStep.Cleanup();
          }

          var fieldSelector = new FieldSelectorViewModel(this, ServerQueryVm, showCalculateOnSubtotal, QueryProperties)
          {
              IsSnippetsSupported = IsSnippetsSupported,
          };

          // The snippets tab button reads Merge in merge mode and Load otherwise.
          fieldSelector.SnippetsTabNextLabel = State == WizardState.Merge ? AtlasLabel.Instance.Merge : "Load";

          LastFieldsStep = fieldSelector;

          var fieldSelectorView = fieldSelector;

          // Keeps only snippets that use the same connection and primary data source. The filter
          // reads ServerQueryVm each time it runs, so it follows later changes to the query.
          var snippetsLibrary = new SnippetsLibrarySelectorViewModel(Atlas, snippet =>
          {
              var connectionName = ServerQueryVm.ConnectionName;
              var dataSourceName = ServerQueryVm.PrimaryDataSource.Name;
              return snippet.UsesDataSource(connectionName, dataSourceName);
          }, this, CreateQueryFromSnippet);

          // Snippets are loaded only when supported, and only the types that can be switched to
          // from the current query type.
          if (IsSnippetsSupported)
          {
              snippetsLibrary.SupportedSnippetTypes = SnippetsLibrarySelectorViewModel.GetSwitchableTypes(ServerQueryVm.Type);
              snippetsLibrary.LoadSnippets();
          }


          fieldSelectorView.SnippetsLibrary = snippetsLibrary;

          var page = new FieldWizardItem(Wizard)
          {
              Title = ServerQueryVm.PrimaryDataSource.DisplayLabel,
              Content = fieldSelectorView,
              NextCommand = fieldSelectorView.NextCommand,
              BackCommand = Wizard.PreviousItemCommand,
          };

          PushWizardStep(page);

          return page;
      }

      /// <summary>
      /// False only for a formula query during a merge. Every other case, including having no query
      /// yet, allows snippets.
      /// </summary>
      private bool IsSnippetsSupported
      {
          get
          {
              if (State == WizardState.Merge && ServerQueryVm != null)
              {
                  if (ServerQueryVm.IsFormula)
                  {
                      return false;
                  }
              }
              return true;
          }
      }

      /// <summary>
      /// Adds the merge step, which links LinkFields to the current query; its Next simply advances
      /// the wizard.
      /// </summary>
      private void AddMergeFieldsStep()
      {
          var mergeFieldsStep = new MergeFieldsViewModel(ServerQueryVm, new LinkBuilderViewModel(Atlas, LinkFields, ServerQueryVm)) { NextCommand = Wizard.NextItemCommand };

          var page = new QueryWizardItem(Wizard)
          {
              Title = "Merge data",
              Content = mergeFieldsStep,
              NextCommand = mergeFieldsStep.NextCommand,
              BackCommand = Wizard.PreviousItemCommand,
          };

          PushWizardStep(page);
      }

      private QueryWizardItem FiltersWizardPage { get; set; }

      /// <summary>
      /// MasterAdd gives Add. New gives Insert when no query is in the selection and Replace
      /// otherwise. Merge gives Merge. Any other state, or a missing controller or controller
      /// state, gives Done.
      /// </summary>
      private string GetFiltersNextLabel()
      {
          if ((Atlas != null) && (Atlas.State != null))
          {
              switch (State)
              {
                  case WizardState.MasterAdd:
                      return "Add";
                  case WizardState.New:
                      return (Atlas.State.QueryInSelection == null) ? "Insert" : "Replace";
                  case WizardState.Merge:
                      return "Merge";
              }
          }
          return "Done";
      }

      /// <summary>
      /// Allowed only when validation reports no problems and the title and type can be inserted.
      /// Any exception during the checks counts as not allowed, so the command stays disabled
      /// instead of throwing.
      /// </summary>
      private bool CanExecuteCompleteCommand()
      {
          try
          {
              if (ServerQueryVm != null)
              {
                  return !ClientQueryVMValidation.CheckServerQuery(ServerQueryVm, Atlas).Any() && ClientQueryVMValidation.CheckCanInsert(Atlas, ServerQueryVm.Title, ServerQueryVm.Type);
              }
              return false;
          }
          catch
          {
              return false;
          }
      }

      /// <summary>
      /// Forward history is cleared before the page is added and made active.
      /// </summary>
      private void PushWizardStep(QueryWizardItem page)
      {
          Wizard.ClearForwardHistory();
          Wizard.Items.Add(page);
          Wizard.SetActive(page, true);
      }

      /// <summary>
      /// Returns a new builder on each read, for designer sample data.
      /// </summary>
      public static SampleBuilder Sample
      {
          get
          {
              return new SampleBuilder();
          }
      }

      public string                     Title { get; private set; }
      public NewObjectType              NewType { get; private set; }

      /// <summary>
      /// True only when exactly one non-cache service exists; zero services or several give false.
      /// </summary>
      private bool IsAutoDefaultConnection()
      {
          return GetReportingServices().Count == 1;
      }

      /// <summary>
      /// For every type except Field, the existing query is reused only when the type is unchanged
      /// and a query exists, which keeps earlier choices. Its title is updated in every case.
      /// </summary>
      public void CreateNewType(string title, NewObjectType newType)
      {
          Title = title;
          // Compared before NewType is overwritten.
          var isSameNewType = (NewType == newType);
          NewType = newType;
          
          // A field needs no query steps, so it is inserted directly and the pane closes.
          if (newType == NewObjectType.Field)
          {
              Atlas.InsertField(title);
              Pane.GetTaskPane().Visible = false;
              return;
          }
          
          if (!isSameNewType || ServerQueryVm == null)
          {
              // A new query starts with an empty Guid, and the extra properties are reset with it.
              ServerQueryVm = new ServerQueryVM(default(Guid));
              QueryProperties.Clear();
          }

          ServerQueryVm.Title = title;

          QueryPresentationType queryType;

          switch (newType)
          {
              case NewObjectType.Balance:
                  queryType = QueryPresentationType.Balance;
                  break;
              case NewObjectType.Table:
                  queryType = QueryPresentationType.Table;
                  break;
              case NewObjectType.Lookup:
                  queryType = QueryPresentationType.Lookup;
                  if (!QueryProperties.OfType<NewLookupQueryProperties>().Any()) QueryProperties.Add(new NewLookupQueryProperties());
                  break;
              case NewObjectType.List:
                  queryType = QueryPresentationType.ReportList;
                  if (!QueryProperties.OfType<NewReportProperties>().Any()) QueryProperties.Add(new NewReportProperties());
                  break;
              case NewObjectType.Summary:
                  queryType = QueryPresentationType.ReportSummary;
                  if (!QueryProperties.OfType<NewReportProperties>().Any()) QueryProperties.Add(new NewReportProperties());
                  break;
              // Unlisted values throw after Title and NewType have already been updated.
              default:
                  throw new ArgumentOutOfRangeException("newType", newType, null);
          }

          ServerQueryVm.Type = queryType;
          // The system filter layouts depend on whether the query is a formula, so they are built
          // only after the type is set.
          ServerQueryVm.FilterGenerationTemplate.CreateSystemFilterLayouts(ServerQueryVm.IsFormula);

      }

      /// <summary>
      /// Cache services are excluded, so only reporting services count.
      /// </summary>
      private List<ServiceViewModel> GetReportingServices()
      {
          return Atlas.Services.Where(item => !item.IsCache).ToList();
      }

      public void ShowPopup(ShowDialogParameter parameter)
      {
          Pane.ShowPopup(parameter);
      }

      public IAtlasTaskPane GetTaskPane()
      {
          return Pane.GetTaskPane();
      }

      private IList<LinkField> LinkFields { get; set; }

      /// <summary>
      /// Advances only when the wizard's Next command allows it; otherwise the current page stays.
      /// </summary>
      void IFieldSelectorCallback.OnNext()
      {
          if (Wizard.NextItemCommand.CanExecute(null))
          {
              Wizard.NextItemCommand.Execute(null);
          }
      }

      /// <summary>
      /// Passes the current query type so that the snippet is created as that type.
      /// </summary>
      private void CreateQueryFromSnippet(AtlasSnippet snippet)
      {
          CreateQueryFromSnippetCallback(snippet, ServerQueryVm.Type);
      }
      
      private void LoadSnippet(AtlasSnippet snippet)
      {
          Atlas.ImportSnippet(snippet);
      }
  
      /// <summary>
      /// Lets the filter selector reach the controller and show popups through this wizard.
      /// </summary>
      IAtlasController IFilterSelectorCallback.Atlas => Atlas;

      void IFilterSelectorCallback.ShowPopup(ShowDialogParameter parameter)
      {
          ShowPopup(parameter);
      }

      /// <summary>
      /// Design-time data. Each property builds a brand-new sample wizard, so changes made to one
      /// result do not appear in another.
      /// </summary>
      public class SampleBuilder
      {
          public static Wizard SampleWizard
          {
              get
              {
                  // Page order is fixed: data sources, data source builder, fields, filters. The
                  // index-based properties below rely on this order.
                  var wizard =new QueryPaneWizard();

                  wizard.Items.AddRange(new[]
                  {
                      new QueryWizardItem(wizard)
                      {
                          Title = "Data sources",
                          BackCommand = new RelayCommand(() => { }),
                          Content = ConnectionSelectorViewModel.Sample,
                      },
                      new QueryWizardItem(wizard)
                      {
                          Title = "AX2012",
                          BackCommand = new RelayCommand(() => { }),
                          Content = DataSourceBuilderViewModel.SampleNormal,
                      },
                      new FieldWizardItem(wizard)
                      {
                          Title = "Customer Transactions",
                          BackCommand = new RelayCommand(() => { }),
                          Content = FieldSelectorViewModel.SampleNormal,
                      },
                      new FilterWizardItem(wizard)
                      {
                          Title = "Filters",
                          BackCommand = new RelayCommand(() => { }),
                          Content = FilterSelectorViewModel.Sample,
                      },
                  });
                  return wizard;

              }
          }

          public FieldWizardItem FieldSelectorWizard { get { return SampleWizard.Items[2] as FieldWizardItem; } }
          public FilterWizardItem FilterSelectorWizard { get { return SampleWizard.Items[3] as FilterWizardItem; } }
          public TableWizardItem TableSelectorWizard { get { return SampleWizard.Items[1] as TableWizardItem; } }

          /// <summary>
          /// Builds a sample wizard, makes the page at activeIndex active and returns it. An index
          /// outside 0 to 3 fails, and any failure is rethrown as a plain Exception that carries
          /// the original's full text.
          /// </summary>
          public QueryWizardItem this[int activeIndex]
          {
              get
              {
                  try
                  {
                      var wizard = SampleWizard;
                      var f1 = wizard.Items[activeIndex];
                      wizard.Active = f1;
                      return f1 as QueryWizardItem;
                  }
                  catch(Exception e)
                  {
                      throw new Exception(e.ToString());
                  }
              }
          }
      }
  }
}
