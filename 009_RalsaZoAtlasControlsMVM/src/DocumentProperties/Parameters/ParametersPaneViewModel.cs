/*
 * Keeps a pane's list of document parameters in step with the document query manager. Update
 * rebuilds the ParameterViewModel list from GetParameters. Each user change (value edit, add,
 * delete, rename, drag reorder) writes through to the manager or controller and then calls Update
 * again, so the list always shows what the manager returns. Each ParameterViewModel wraps one
 * DocumentParameter and passes its user actions to this pane through its Parent reference. Adding
 * missing references scans saved queries for range fields that name something with a leading "="
 * or a RefersTo attribute, then creates a parameter for each name the reference resolver cannot
 * resolve.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Panes;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.DocumentQueryManager;

namespace RalsaZo.Atlas.Controls.MVM.DocumentProperties.Parameters
{
    public class ParametersPaneViewModel : ViewModelBase, IUpdateListener, IEditParameterCallback, IHelpSource
    {
        /// <summary>
        /// Bound collection owned by the pane and never reassigned; Update replaces its contents
        /// with Clear and AddRange, so existing bindings keep working.
        /// </summary>
        private readonly ObservableCollection<ParameterViewModel> _parameters = new ObservableCollection<ParameterViewModel>();
        private ParameterViewModel _selectedParameter;
        private string _newParameterName;

        /// <summary>
        /// showPopup is the host's way of displaying a dialog, and OnEditParameter shows the edit
        /// dialog through it.
        /// </summary>
        public ParametersPaneViewModel(IAtlasController atlas, Action<ShowDialogParameter> showPopup)
        {
            Atlas = atlas;
            ShowPopup = showPopup;
            Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.Properties.Parameters);
        }

        public IAtlasController Atlas { get; private set; }
        public Action<ShowDialogParameter> ShowPopup { get; set; }
        public ObservableCollection<ParameterViewModel> Parameters { get { return _parameters; } }

        #region Event handlers

        public void Update()
        {
            // Select is lazy, so the manager is read only when AddRange enumerates, after Clear;
            // if GetParameters throws, the list is left empty. Every new item gets this pane as
            // its parent, which makes its Value setter call back into OnParameterValueChanged.
            var parameters = Atlas.AtlasAddIn.DocumentQueryManager.GetParameters().Select(parameter => new ParameterViewModel(parameter, this));
            Parameters.Clear();
            Parameters.AddRange(parameters);
        }

        /// <summary>
        /// Reached from a changed ParameterViewModel.Value or from UpdateValueCommand; a failed
        /// save is shown as an error instead of escaping into the binding that set the value.
        /// </summary>
        public void OnParameterValueChanged(ParameterViewModel parameter)
        {
            try
            {
                SaveParameter(parameter);
            }
            catch (Exception exception)
            {
                Atlas.View.ShowErrorMessage("Unexpected exception when handling paramater value changed event", exception);
            }
        }

        /// <summary>
        /// The view model keeps its own value apart from Parameter.Value, so the value is copied
        /// into the wrapped DocumentParameter before the manager saves it.
        /// </summary>
        public void SaveParameter(ParameterViewModel parameter)
        {
            parameter.Parameter.Value = parameter.Value;
            Atlas.AtlasAddIn.DocumentQueryManager.SaveParameter(parameter.Parameter);
        }

        /// <summary>
        /// Deletes by name, then reloads so the removed row disappears.
        /// </summary>
        public void OnDeleteParameter(ParameterViewModel parameter)
        {
            try
            {
                Atlas.AtlasAddIn.DocumentQueryManager.DeleteParameter(parameter.Name);
                Update();
            }
            catch (Exception exception)
            {
                Atlas.View.ShowErrorMessage("Unexpected exception when deleting parameter", exception);
            }
        }

        public ParameterViewModel SelectedParameter
        {
            get { return _selectedParameter; }
            set
            {
                Set(() => SelectedParameter, ref _selectedParameter, value);
            }
        }

        /// <summary>
        /// A new command is built on every get. Can-execute needs a non-empty name that equals no
        /// existing name under case-sensitive comparison, so "year" is accepted alongside an
        /// existing "Year".
        /// </summary>
        public RelayCommand<string> AddParameterCommand
        {
            get
            {
                return new RelayCommand<string>(name =>
                {
                    AddParameter(name);
                    // Clearing the bound input leaves the box empty for the next name; Update then
                    // adds the new row.
                    NewParameterName = String.Empty;
                    Update();
                }, 
                    name => !String.IsNullOrEmpty(name) && Parameters.All(item => !item.Name.Equals(name)));
            }
        }

        /// <summary>
        /// Creates a parameter with only a name, leaving Value at its default, and stores it
        /// through the same SaveParameter call used for edits.
        /// </summary>
        private void AddParameter(string name)
        {
            var parameter = new DocumentParameter()
            {
                Name = name,

            };
            Atlas.AtlasAddIn.DocumentQueryManager.SaveParameter(parameter);
        }

        public string NewParameterName
        {
            get { return _newParameterName; }
            set
            {
                Set(()=>NewParameterName, ref _newParameterName, value);
            }
        }

        /// <summary>
        /// Collects every reference name from all server queries of all saved queries. It trims
        /// them, drops blanks and merges case-insensitive duplicates, keeping the first spelling.
        /// It keeps the names the resolver reports as unresolved, adds each as a parameter and
        /// reloads once. Example: " Year", "year" and "Period" become "Year" and "Period"; if
        /// "Period" resolves, only "Year" is added.
        /// </summary>
        public RelayCommand AddMissingReferenceCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        try
                        {
                            IDocumentQueryManager queryManager = Atlas.AtlasAddIn.DocumentQueryManager;
                            List<string> messingReferences = new List<string>();
                            // With no query manager nothing is added and Update is not called.
                            if (queryManager != null)
                            {
                                foreach (var clientQuery in queryManager.GetSavedQueries())
                                {
                                    var queries = clientQuery.GetServerQueries();
                                    messingReferences.AddRange(queries.SelectMany(GetServerReferences));
                                }
                                //get missing references
                                foreach (string refName in messingReferences
                                             .Select(item => item.Trim())
                                             .Where(item => !String.IsNullOrWhiteSpace(item))
                                             .GroupBy(name => name, StringComparer.InvariantCultureIgnoreCase)
                                             .Select(grouped => grouped.Key)
                                             .Where(name => !Atlas.Core.GetReferenceResolver().GetControlValues(new ResolveControlParameter(name, false, true, false)).IsResolved)
                                             .ToArray())
                                {
                                    // ToArray has already run the whole filter, so every name was
                                    // checked against the resolver before the first parameter was
                                    // added.
                                    AddParameter(refName);
                                }
                                Update();
                            }
                        }
                        catch (Exception exception)
                        {
                            Atlas.View.ShowErrorMessage("Unexpected exception when attempting to add missing queryVm references", exception);
                        }
                    });
            }
        }

        /// <summary>
        /// For each range field, a non-empty RefersTo attribute wins. Otherwise a value starting
        /// with "=" is used, and anything else is dropped. Example: RefersTo "=Year" gives "Year",
        /// value "=Period" gives "Period", value "2020" gives nothing.
        /// </summary>
        private IEnumerable<string> GetServerReferences(IServerQuery server)
        {
            foreach (string criteria in server.GetRangeFields()
                         .Select(filter =>
                         {
                             Field field = filter;
                             string refersTo;
                             if (field.Attributes.TryGetValue("RefersTo", out refersTo) && !String.IsNullOrEmpty(refersTo))
                             {
                                 return StripEquals(refersTo);
                             }
                             object rawValue = field.Value;
                             // A null field value becomes an empty string, so StartsWith never
                             // sees null.
                             string value = (rawValue ?? "").ToString();
                             if (value.StartsWith("="))
                             {
                                 return StripEquals(value);
                             }
                             return String.Empty;
                         })
                         .Where(text => !String.IsNullOrEmpty(text)))
            {
                yield return criteria;
            }
        }

        /// <summary>
        /// Removes every "=", not only a leading one: "=A=B" becomes "AB". Null gives an empty
        /// string.
        /// </summary>
        private static String StripEquals(string text)
        {
            return text?.Replace("=", "") ?? String.Empty;
        }

        /// <summary>
        /// When the rename is allowed, the controller renames the parameter and the list reloads.
        /// Otherwise the current name is assigned back, which raises PropertyChanged for Name so a
        /// bound editor shows the unchanged name again.
        /// </summary>
        public void OnRenameParameter(ParameterViewModel parameter, string newName)
        {
            try
            {
                if (CanRenameParameter(parameter, newName))
                {
                    Atlas.RenameParameter(parameter.Parameter, newName);
                    Update();
                }
                else
                {
                    parameter.Name = parameter.Name;
                }
            }
            catch (Exception exception)
            {
                Atlas.View.ShowErrorMessage("Unexpected exception when renaming parameter", exception);
            }
        }

        /// <summary>
        /// A rename is refused when the new name is empty or differs from the current name only by
        /// case (renaming "year" to "Year" is refused). It is also refused when the name equals,
        /// case-sensitively, any existing parameter.
        /// </summary>
        public bool CanRenameParameter(ParameterViewModel parameter, string newName)
        {
            return !string.IsNullOrEmpty(newName) && !newName.Equals(parameter.Name, StringComparison.InvariantCultureIgnoreCase) &&
                   Parameters.All(item => !item.Name.Equals(newName));
        }

        public RelayCommand RefreshCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        RefreshAll(false);
                    }
                    catch (Exception exception)
                    {
                        Atlas.View.ShowErrorMessage("Failed to refresh all.", exception);
                    }
                });
            }
        }

        public RelayCommand ForceRefreshCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        RefreshAll(true);
                    }
                    catch (Exception exception)
                    {
                        Atlas.View.ShowErrorMessage("Failed to force refresh all", exception);
                    }
                });
            }
        }

        /// <summary>
        /// Reorders by rewriting the store: it computes the new sequence, deletes every parameter
        /// by name, saves them all back in that sequence, then reloads. Can-execute checks only
        /// that both indexes are non-negative.
        /// </summary>
        public RelayCommand<DragMoveParameter> MoveParameterCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter>(move =>
                    {
                        // The list holds the same DocumentParameter objects, taken before the
                        // deletions, so they can be saved again after being removed from the
                        // manager.
                        List<DocumentParameter> documentParameters = Parameters.Select(item => item.Parameter).ToList();
                        documentParameters.Move(move.From, move.To);
                        foreach (ParameterViewModel parameter in Parameters)
                        {
                            Atlas.AtlasAddIn.DocumentQueryManager.DeleteParameter(parameter.Name);
                        }
                        foreach (DocumentParameter parameter in documentParameters)
                        {
                            Atlas.AtlasAddIn.DocumentQueryManager.SaveParameter(parameter);
                        }
                        Update();
                    }
                    , move => move != null && move.From >= 0 && move.To >= 0);
            }
        }

        private void RefreshAll(bool isForceRefresh)
        {
            var refresh = new RefreshParameter(Atlas.AtlasAddIn.DocumentQueryManager.GetSavedQueries(), Atlas.AtlasAddIn.IsMasterDetailRefreshSupported, isForceRefresh);
            Atlas.RefreshQueries(refresh.Sort(Atlas.AtlasAddIn.CreateQueryDependencyGraph())).RaiseException();
        }

        /// <summary>
        /// Each name is prefixed with "=", the reference form that GetServerReferences strips:
        /// "Year" becomes "=Year".
        /// </summary>
        public List<string> ExistingParameterNames
        {
            get
            {
                return Parameters.Select(p => "="+p.Name).ToList();
            }
        }
        #endregion

        /// <summary>
        /// Design-time instance with no controller or popup; its two items have a null parent, so
        /// their Value setter skips the save callback.
        /// </summary>
        public static ParametersPaneViewModel Sample
        {
            get
            {
                try
                {
                    return new ParametersPaneViewModel(null, null)
                    {
                        Parameters =
                        {
                            new ParameterViewModel(new DocumentParameter() { Name = @"Parameter 1", Value = "*" }, null),
                            new ParameterViewModel(new DocumentParameter() { Name = @"Parameter 2", Value = "CY" }, null),

                        }

                    };
                }
                catch (Exception exception)
                {
                    throw new Exception("Sample exception: " + exception);
                }
            }

        }

        public HelpViewModel Help
        {
            get;
            set;
        }

        /// <summary>
        /// Opens a modal edit dialog that gets this pane as callback, the item, the dialog's Close
        /// action and the whole list. Closing the dialog resets the editing flags on every
        /// parameter.
        /// </summary>
        public void OnEditParameter(ParameterViewModel parameter)
        {
            var model = ShowDialogParameter.CreatePaneModal(null);
            var editParameterViewModel = new EditParameterViewModel(this,parameter, model.Close,Parameters);
            ShowPopup(
                model
                    .SetViewModel(editParameterViewModel)
                    .SetTitle("PROPERTIES")
                    .OnClose(() => EditParameterViewModel.ResetEditingFlags(Parameters)));
           
        }
    }

    public class ParameterViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept apart from Parameter.Value; only SaveParameter copies it across.
        /// </summary>
        private object _value;
        private bool _isInRenameMode;

        public ParametersPaneViewModel Parent { get; private set; }
        public DocumentParameter Parameter { get; set; }
        /// <summary>
        /// Writes straight into the wrapped DocumentParameter, so the name shown and the name
        /// stored never differ.
        /// </summary>
        public String Name { get { return Parameter.Name; } set { Parameter.Name = value; RaisePropertyChanged(() => Name); } }
        /// <summary>
        /// Parent is assigned before Value so the setter can see it. With a parent and a non-null
        /// value, the first assignment counts as a change and calls OnParameterValueChanged, so
        /// each item built by Update saves its parameter once. A null value makes no change and
        /// saves nothing.
        /// </summary>
        public ParameterViewModel(DocumentParameter parameter, ParametersPaneViewModel parent)
        {
            Parent = parent;
            Parameter = parameter;
            Value = parameter.Value;
        }

        public object Value
        {
            // A null value is replaced by an empty string and stored directly, without going
            // through Set, so no change notification is raised.
            get { return _value ?? (_value = String.Empty); }
            set
            {
                // Set returns true only when the new value differs, so entering the same value
                // again does not save.
                if (Set(() => Value, ref _value, value))
                {
                    if (Parent != null)
                    {
                        Parent.OnParameterValueChanged(this);
                    }
                }
            }
        }
        public RelayCommand DeleteCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Parent.OnDeleteParameter(this);

                });
            }
        }

        /// <summary>
        /// Ignores its string argument and saves the current Value; it bypasses the Set equality
        /// check, so it saves even when nothing changed.
        /// </summary>
        public RelayCommand<string> UpdateValueCommand
        {
            get
            {
                return new RelayCommand<string>(value =>
                    {
                        Parent.OnParameterValueChanged(this);
                    });
            }
        }

        public bool IsInRenameMode
        {
            get
            {
                return _isInRenameMode;
            }
            set
            {
                Set(() => IsInRenameMode, ref _isInRenameMode, value);
            }
        }

        public RelayCommand BeginRenameCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    IsInRenameMode = true;
                });
            }
        }


        public RelayCommand<string> RenameCommand
        {
            get
            {
                return new RelayCommand<string>((name) =>
                {
                    Parent.OnRenameParameter(this, name);
                });
            }
        }


        /// <summary>
        /// Reset for every parameter by EditParameterViewModel.ResetEditingFlags when the edit
        /// dialog closes.
        /// </summary>
        private bool _isEditing;
        public bool IsEditing
        {
            get
            {
                return _isEditing;
            }
            set
            {
                Set(() => IsEditing, ref _isEditing, value);
            }
        }

        /// <summary>
        /// The null check lets the parentless design-time items execute this command without error.
        /// </summary>
        public RelayCommand EditCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (Parent != null)
                    {
                        Parent.OnEditParameter(this);
                    }
                });
            }
        }
    }
}
