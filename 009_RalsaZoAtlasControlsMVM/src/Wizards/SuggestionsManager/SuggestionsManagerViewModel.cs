/*
 * The suggestion list manager window: lists the saved suggestion lists and creates, imports, edits
 * (through TableSelectorViewModel, for the manager's connection), duplicates, renames, exports and
 * deletes them. Pages are shown through Navigation, with this list as the first page. The list last
 * selected or edited is WorkingSuggestion, which the table picker opens when the window closes.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager.TableSelector;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager
{
    public class SuggestionsManagerViewModel : ViewModelBase, ISuggestionNodeCallback, ISuggestionListSelectorCallback, IHelpSource
    {
        private Suggestion _workingSuggestion;

        /// <summary>
        /// The lists are loaded before this page is pushed, so the first page shows them.
        /// WorkingSuggestion is still null at this point, so no list is picked.
        /// </summary>
        public SuggestionsManagerViewModel(IAtlasController atlas, string connectionName, DataPlatform platform)
        {
            Atlas = atlas;
            Connection = connectionName;
            Platform = platform;
            Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.SuggestionList.List);
            LoadSuggestions();
            Navigation.PushActive(this);
        }

        private IAtlasController Atlas { get; }

        public DataPlatform Platform { get; }

        public string Connection { get; }

        public HelpViewModel Help { get; }

        public Navigation Navigation { get; } = new Navigation();

        /// <summary>
        /// Rebuilt from disk on each reload, so nodes and Suggestion objects are replaced rather
        /// than kept.
        /// </summary>
        public ObservableCollection<SuggestionNode> Suggestions { get; } = new ObservableCollection<SuggestionNode>();

        public Suggestion WorkingSuggestion
        {
            get { return _workingSuggestion; }
            set { Set(() => WorkingSuggestion, ref _workingSuggestion, value); }
        }

        /// <summary>
        /// Re-reads the lists from disk; WorkingSuggestion becomes the one with the title, if any.
        /// </summary>
        private void LoadSuggestions()
        {
            LoadSuggestions(WorkingSuggestion?.Title);
        }

        /// <summary>
        /// Because new Suggestion objects are created, the working list is looked up again by
        /// title. If no list has that title, WorkingSuggestion becomes null.
        /// </summary>
        private void LoadSuggestions(string title)
        {
            Suggestions.Clear();
            foreach (var kvp in Atlas.IO.GetDataSourceListFiles())
                Suggestions.Add(new SuggestionNode(new Suggestion(kvp.Key, kvp.Value), this));
            WorkingSuggestion = FindNode(title)?.Suggestion;
        }

        private SuggestionNode FindNode(string title)
        {
            // Titles are matched ignoring case, so "Sales" and "sales" name the same list.
            return Suggestions.FirstOrDefault(node => string.Equals(node.Title, title, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// A title names a folder: it must be new, not empty and hold no character a file name may not.
        /// </summary>
        private bool IsValidTitle(string title)
        {
            // Example: "Q1/2" fails on the slash, and "sales" fails when a list named "Sales"
            // already exists.
            return !string.IsNullOrWhiteSpace(title) && title.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 &&
                   FindNode(title) == null;
        }

        private string UniqueTitle(string title)
        {
            // The resolver is given FindNode as its existence test, so the name it returns is one
            // that no loaded list already uses.
            return new UniqueNameResolver { ContentNameExists = name => FindNode(name) != null }.GetUniqueContentName(title, false);
        }

        /// <summary>
        /// Returns to the list page and reloads it, working on the list with the title.
        /// </summary>
        private void ShowList(string title)
        {
            // The reload comes after navigation, so a list saved just before it is read back and
            // becomes WorkingSuggestion by its title.
            Navigation.PopUntilContent(this);
            Navigation.SetActive(this, false);
            LoadSuggestions(title);
        }

        private void ShowPage(object page)
        {
            // The stack is popped back to this list page before the new page is pushed on top of
            // it.
            Navigation.PopUntilContent(this);
            Navigation.PushActive(page);
        }

        /// <summary>
        /// The file and page actions run through here, so an exception becomes an error message
        /// with the given caption instead of escaping the command.
        /// </summary>
        private void Run(string error, Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                Atlas.ShowErrorMessage(error, exception);
            }
        }

        public RelayCommand NewCommand => new RelayCommand(OnNew);

        /// <summary>
        /// CanExecute is false for a null parameter, and the execute lambda depends on that to read
        /// node.Suggestion.
        /// </summary>
        public RelayCommand<SuggestionNode> EditCommand => new RelayCommand<SuggestionNode>(node => OnEdit(node.Suggestion), node => node != null);

        /// <summary>
        /// Opens a list file and offers its tables as a new suggestion list named after the file.
        /// </summary>
        public RelayCommand ImportCommand => new RelayCommand(() => Run("Failed to import", () =>
        {
            var file = Atlas.View.ShowOpenDialog("Select table list to import", Atlas.IO.GetDialogFilter(typeof(AtlasDataSourceList)));
            // A cancelled dialog (null) or a missing file does nothing. Otherwise the file name
            // without its extension is made unique against the loaded titles.
            if (file != null && file.Exists)
                OnImport(UniqueTitle(Path.GetFileNameWithoutExtension(file.Name)), Atlas.IO.LoadDataSourceList(file.FullName));
        }));

        public void OnSelected(SuggestionNode suggestionNode)
        {
            OnSelected(suggestionNode.Suggestion);
        }

        public void OnSelected(Suggestion suggestion)
        {
            WorkingSuggestion = suggestion;
        }

        public void OnEdit(Suggestion suggestion)
        {
            Run("Failed to edit suggestion list", () =>
            {
                // The edited list becomes the working one before its page opens. LoadSuggestions
                // is handed to the selector as its reload callback and keeps the working list by
                // title.
                WorkingSuggestion = suggestion;
                var selector = new TableSelectorViewModel(Atlas, suggestion, Connection, Platform, LoadSuggestions, Navigation,
                    (connection, table) => Atlas.EntityByName(connection, table), connection => Atlas.EntityList(connection));
                ShowPage(new ExistingTableSelectorContainerViewModel(suggestion.Title, selector) { BackCommand = Navigation.BackCommand });
            });
        }

        public void OnNew()
        {
            ShowPage(new NewSuggestionListViewModel(title => Run("Failed to create suggestion list", () =>
            {
                // An invalid or taken title returns without saving and leaves the prompt page
                // open.
                if (!IsValidTitle(title)) return;
                // The new list starts empty, for the manager's connection and platform.
                Atlas.IO.SaveDataSourceList(title, new AtlasDataSourceList(Connection, Platform));
                ShowList(title);
            })));
        }

        public void OnImport(string suggestionTitle, AtlasDataSourceList list)
        {
            ShowPage(new ImportTablesViewModel(Atlas, Connection, suggestionTitle, list, (title, tables) => Run("Failed to import tables", () =>
            {
                if (!IsValidTitle(title)) return;
                // Only the tables passed back from the import page are saved, as entries of a
                // fresh list for the manager's connection.
                var imported = new AtlasDataSourceList(Connection, Platform);
                foreach (var table in tables) imported.AddEntry(table.GenerateEntry());
                Atlas.IO.SaveDataSourceList(title, imported);
                ShowList(title);
            })) { BackCommand = Navigation.BackCommand });
        }

        public void OnDuplicate(SuggestionNode suggestionNode)
        {
            Run("Failed to duplicate suggestion list", () =>
            {
                // Example: duplicating "Sales" saves "Sales copy", or the resolver's unique
                // variant of it if that name is taken. The reload keeps the working list by its
                // title.
                Atlas.IO.DuplicateSuggestionList(suggestionNode.Title, UniqueTitle(suggestionNode.Title + " copy"));
                LoadSuggestions();
            });
        }

        public void OnDelete(SuggestionNode suggestionNode)
        {
            Run("Failed to delete suggestion list", () =>
            {
                // The list on disk is found by its title.
                Atlas.IO.DeleteSuggestionList(suggestionNode.Title);
                if (WorkingSuggestion != null && WorkingSuggestion.Title == suggestionNode.Title) WorkingSuggestion = null;
                LoadSuggestions();
            });
        }

        /// <summary>
        /// Exports the list's tables for the manager's connection (an empty list when it has none).
        /// </summary>
        public void OnExport(SuggestionNode suggestionNode)
        {
            Run("Failed to export suggestion list", () =>
            {
                var file = Atlas.View.ShowSaveDialog("Export list", Atlas.IO.GetDialogFilter(typeof(AtlasDataSourceList)));
                if (file == null) return;
                var list = suggestionNode.Suggestion.List.FirstOrDefault(item =>
                               string.Equals(item.Connection, Connection, StringComparison.InvariantCultureIgnoreCase)) ??
                           new AtlasDataSourceList(Connection, Platform);
                // An existing file chosen in the dialog is deleted first, and then the list is
                // written to that path.
                if (file.Exists) file.Delete();
                Atlas.IO.SaveDataSourceList(list, file.FullName);
            });
        }

        /// <summary>
        /// An invalid or taken name is ignored.
        /// </summary>
        public void OnRename(SuggestionNode suggestionNode, string name)
        {
            Run("Failed to rename suggestion list", () =>
            {
                if (!IsValidTitle(name)) return;
                Atlas.IO.RenameSuggestionList(suggestionNode.Title, name);
                // The title is changed in place because LoadSuggestions looks the working list up
                // by WorkingSuggestion.Title. With the old title nothing would match, and the
                // working list would be dropped.
                if (WorkingSuggestion == suggestionNode.Suggestion) WorkingSuggestion.Title = name;
                LoadSuggestions();
            });
        }
    }
}
