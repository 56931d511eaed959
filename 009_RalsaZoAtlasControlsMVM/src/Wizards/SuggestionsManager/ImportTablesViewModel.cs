/*
 * Sorts a list of suggested tables by looking each one up by name on a connection. Tables that
 * cannot be found go to MismatchedTables, and found ones go to TablesToBeImported, checked. In the
 * constructor given an existing list, found tables already in that list go to SkippedTables
 * instead, unchecked. Each ImportTableNode reports checkbox changes through
 * IImportTableNodeCallback, where OnTableChecked either refreshes every binding or reverts the
 * change, so only tables in TablesToBeImported can stay checked. ImportCommand hands the title and
 * the checked nodes to the ImportTables delegate.
 */
namespace RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;

    using RalsaZo.Atlas.Common.Interfaces;
    using RalsaZo.Atlas.CommonClient;
    using RalsaZo.Atlas.Controls.MVM.Common;

    public class ImportTablesViewModel : ViewModelBase, IImportTableNodeCallback, IHelpSource
    {
        public RelayCommand BackCommand { get; set; }

        public IAtlasController Atlas { get; set; }

        private string _title;

        /// <summary>
        /// Receives the title and the checked nodes when ImportCommand runs; any exception it
        /// throws is shown as an import error.
        /// </summary>
        public Action<string, IEnumerable<ImportTableNode>> ImportTables { get; set; }

        /// <summary>
        /// Set true only by the constructor that takes a connection and title, and by SampleNew;
        /// the existing-list constructor leaves it false.
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// Used when there is no existing list: nothing is skipped, so every table that is found is
        /// checked for import. Lookups are synchronous, with one EntityByName call per entry on the
        /// calling thread.
        /// </summary>
        public ImportTablesViewModel(IAtlasController atlas, string connection, string title, AtlasDataSourceList importList, Action<string, IEnumerable<ImportTableNode>> importTables)
        {
            this.Atlas = atlas;
            this.Title = title;

            this.ImportTables = importTables;
            this.IsNew = true;
            this.Help = HelpViewModel.CreateFeatureHelp(this.Atlas, HelpFeatureCodes.SuggestionList.ImportTables);
            foreach (var entry in importList.DataSources)
            {
                RalsaZo.Atlas.Common.Metadata.Entity tempEntity = null;

                try
                {
                    // Check for the existence of table
                    tempEntity = this.Atlas.EntityByName(connection, entry.Name);
                }
                catch
                {
                    // If the check fails, assume the table cannot be found
                    tempEntity = null;
                }

                // The entity's own label is kept next to the entry's label; DisplayLabel prefers
                // the entry's label.
                string systemLabel = tempEntity != null ? tempEntity.GetLabel() : null;

                var node = new ImportTableNode(this)
                {
                    Name = entry.Name,
                    UserLabel = entry.Label,
                    SystemLabel = systemLabel,
                    Type = entry.Type
                };
                // Any exception from the lookup has already been turned into null above, so it
                // also lands here as mismatched.
                if (tempEntity == null)
                {
                    this.MismatchedTables.Add(node);
                }
                else
                {
                    node.Entity = tempEntity;
                    this.TablesToBeImported.Add(node);
                    // IsChecked is set after the node is added. Its setter calls OnTableChecked,
                    // which unchecks any node that is not yet in TablesToBeImported.
                    node.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Used when merging into an existing list. Lookups use that list's connection, and a table
        /// that is found on the connection and also already in existingList by name is skipped
        /// rather than imported. If atlas, existingList or importList is null, all three lists stay
        /// empty.
        /// </summary>
        public ImportTablesViewModel(
            IAtlasController atlas,
            AtlasDataSourceList existingList,
            AtlasDataSourceList importList,
            Action<string, IEnumerable<ImportTableNode>> importTables)
        {
            this.Atlas = atlas;
            this.ImportTables = importTables;
            if (this.Atlas != null && existingList != null && importList != null)
            {
                var connection = existingList.Connection;
                foreach (var entry in importList.DataSources)
                {
                    RalsaZo.Atlas.Common.Metadata.Entity tempEntity = null;

                    try
                    {
                        // Check for the existence of table
                        tempEntity = this.Atlas.EntityByName(connection, entry.Name);
                    }
                    catch
                    {
                        // If the check fails, assume the table cannot be found
                        tempEntity = null;
                    }

                    string systemLabel = tempEntity != null ? tempEntity.GetLabel() : null;

                    var node = new ImportTableNode(this)
                    {
                        Name = entry.Name,
                        UserLabel = entry.Label,
                        SystemLabel = systemLabel,
                        Type = entry.Type
                    };
                    if (tempEntity == null)
                    {
                        this.MismatchedTables.Add(node);
                    }
                    else
                    {
                        node.Entity = tempEntity;
                        // A name already present goes to SkippedTables unchecked, and
                        // OnTableChecked undoes any later attempt to check it.
                        if (existingList.GetDataSourceEntry(entry.Name) != null)
                        {
                            this.SkippedTables.Add(node);
                        }
                        else
                        {
                            this.TablesToBeImported.Add(node);
                            // Checked only after being added, for the same reason as in the other
                            // constructor.
                            node.IsChecked = true;
                        }
                    }
                }
            }
        }

        private readonly ObservableCollection<ImportTableNode> _tablesToBeImported = new ObservableCollection<ImportTableNode>();

        private readonly ObservableCollection<ImportTableNode> _skippedTables = new ObservableCollection<ImportTableNode>();

        private readonly ObservableCollection<ImportTableNode> _mismatchedTables = new ObservableCollection<ImportTableNode>();

        public ObservableCollection<ImportTableNode> TablesToBeImported
        {
            get { return this._tablesToBeImported; }
        }

        public ObservableCollection<ImportTableNode> SkippedTables
        {
            get { return this._skippedTables; }
        }

        public ObservableCollection<ImportTableNode> MismatchedTables
        {
            get { return this._mismatchedTables; }
        }

        public string Title
        {
            get { return this._title; }
            set { this.Set(() => this.Title, ref this._title, value); }
        }

        public static ImportTablesViewModel Sample
        {
            get
            {
                try
                {
                    return CreateSample();
                }
                catch (System.Exception exception)
                {
                    throw new System.Exception(exception.ToString());
                }
            }
        }

        public static ImportTablesViewModel SampleNew
        {
            get
            {
                try
                {
                    var vm = CreateSample();
                    vm.IsNew = true;
                    return vm;
                }
                catch (System.Exception exception)
                {
                    throw new System.Exception(exception.ToString());
                }
            }
        }

        /// <summary>
        /// Calls the existing-list constructor with all nulls, so its guard leaves the lists empty;
        /// the sample then fills each list directly with the same four names.
        /// </summary>
        private static ImportTablesViewModel CreateSample()
        {
            // -----------------
            // Create an instance of the view model
            // -----------------
            var vm = new ImportTablesViewModel(null, null, null, null);

            var names = new[]
                        {
                            "CustTrans", "CustTable", "Currency", "CustGroup",
                        };

            // -----------------
            // Tables to import
            // -----------------
            vm.TablesToBeImported.AddRange(names.Select(name => new ImportTableNode(vm) { Name = name, IsChecked = true }));
            vm.SkippedTables.AddRange(names.Select(name => new ImportTableNode(vm) { Name = name }));
            vm.MismatchedTables.AddRange(names.Select(name => new ImportTableNode(vm) { Name = name }));
            return vm;
        }

        public ApplicationState State
        {
            get { return this.Atlas.State; }
        }

        /// <summary>
        /// Counts only checked nodes in TablesToBeImported and recomputes on every read; bindings
        /// re-read it when OnTableChecked announces a change to all properties.
        /// </summary>
        public int NumTablesToImport
        {
            get { return this.TablesToBeImported.Count(item => item.IsChecked); }
        }

        /// <summary>
        /// A new command is built on each read, enabled only while at least one table is checked.
        /// For example, with three tables found and one of them unchecked, the other two are passed
        /// along with Title.
        /// </summary>
        public RelayCommand ImportCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            this.ImportTables(this.Title, this.TablesToBeImported.Where(node => node.IsChecked));
                        }
                        catch (Exception exception)
                        {
                            this.Atlas.ShowErrorMessage("Failed to import tables", exception);
                        }
                    },
                    () => this.NumTablesToImport > 0);
            }
        }

        public HelpViewModel Help
        {
            get;
            set;
        }

        /// <summary>
        /// Called from a node's IsChecked setter after the new value has already been stored.
        /// </summary>
        public void OnTableChecked(ImportTableNode table)
        {
            if (this.TablesToBeImported.Contains(table))
            {
                // Force a refresh of the UI, which is based on the number of IsChecked tables
                this.RaisePropertyChanged(string.Empty);
            }
            else
            {
                // if it's not a table to be imported, undo the state change
                table.SetIsChecked(false);
            }
        }
    }

    public class ImportTableNode : ViewModelBase
    {
        private bool _isChecked;

        public string Name { get; set; }

        public string UserLabel { get; set; }

        public string SystemLabel { get; set; }

        /// <summary>
        /// Falls back from the entry's label to the entity's label to the name, treating null,
        /// empty and whitespace-only labels as missing. For example, UserLabel " " with a null
        /// SystemLabel yields Name.
        /// </summary>
        public string DisplayLabel
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.UserLabel))
                {
                    return this.UserLabel;
                }
                else if (!string.IsNullOrWhiteSpace(this.SystemLabel))
                {
                    return this.SystemLabel;
                }

                return this.Name;
            }
        }

        public ImportTableNode(IImportTableNodeCallback callback)
        {
            this.Callback = callback;
        }

        public bool IsChecked
        {
            get { return this._isChecked; }
            set
            {
                // The value is stored before the callback runs, so OnTableChecked sees the new
                // state and can set it back through SetIsChecked.
                this.SetIsChecked(value);
                this.Callback.OnTableChecked(this);
            }
        }

        /// <summary>
        /// Changes the value and raises IsChecked's change notification without informing the
        /// callback.
        /// </summary>
        public void SetIsChecked(bool value)
        {
            this.Set(() => this.IsChecked, ref this._isChecked, value);
        }

        public string Type { get; set; }

        /// <summary>
        /// Read through the callback, so it follows the parent view model's Atlas state.
        /// </summary>
        public ApplicationState State
        {
            get { return this.Callback.State; }
        }

        private IImportTableNodeCallback Callback { get; set; }

        public RalsaZo.Atlas.Common.Metadata.Entity Entity { get; set; }

        /// <summary>
        /// Builds the entry from the name, user label and type only; the system label and Entity
        /// are not carried over.
        /// </summary>
        public DataSourceEntry GenerateEntry()
        {
            return new DataSourceEntry(this.Name, this.UserLabel, this.Type, -1);
        }
    }

    /// <summary>
    /// Adds nothing to its base and only forwards the title callback.
    /// </summary>
    public class NewSuggestionListViewModel : Panes.Builders.Common.NewTitlePromptViewModel
    {
        public NewSuggestionListViewModel(Action<string> setTitleCallback)
            : base(setTitleCallback)
        {
        }
    }
}
