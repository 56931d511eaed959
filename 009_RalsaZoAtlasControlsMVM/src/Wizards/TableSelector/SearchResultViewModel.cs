/*
 * Search results of the table picker: tables of the active list (LocalMatches), other tables of the
 * connection (ServerMatches) and snippets whose title holds the text. ViewState tells which related
 * results (server tables, snippets) there are to show beside the local ones.
 */
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.TableSelector
{
    public class SearchResultViewModel : ViewModelBase
    {
        private const int MaxServerMatches = 50;
        private string _searchText;
        private SearchRelatedViewState _viewState;

        public SearchResultViewModel(DataSourceBuilderViewModel owner)
        {
            Owner = owner;
        }

        private DataSourceBuilderViewModel Owner { get; }

        public string SearchText
        {
            get { return _searchText; }
            set { Set(() => SearchText, ref _searchText, value); }
        }

        public ObservableCollection<TableNodeViewModel> LocalMatches { get; } = new ObservableCollection<TableNodeViewModel>();

        public ObservableCollection<TableNodeViewModel> ServerMatches { get; } = new ObservableCollection<TableNodeViewModel>();

        public ObservableCollection<SnippetNode> Snippets { get; } = new ObservableCollection<SnippetNode>();

        public SearchRelatedViewState ViewState
        {
            get { return _viewState; }
            set { Set(() => ViewState, ref _viewState, value); }
        }

        /// <summary>
        /// Matches name or label ignoring case. A table in the active list is a local match only;
        /// the connection's tables are loaded once, and at most 50 others are listed.
        /// </summary>
        public void Search(string text)
        {
            SearchText = text;
            LocalMatches.Clear();
            ServerMatches.Clear();
            Snippets.Clear();
            if (!string.IsNullOrEmpty(text))
            {
                var query = text.ToUpperInvariant();
                var local = Owner.ActiveList?.TableNodes.Where(node => node.IsMatch(query)).ToList();
                if (local != null) LocalMatches.AddRange(local);

                if (!Owner.IsEntitiesLoaded) Owner.LoadAllEntities();
                ServerMatches.AddRange(Owner.AllEntities
                    .Where(node => node.IsMatch(query) && !(Owner.ActiveList?.ContainsTableNode(node.Name) ?? false))
                    .Take(MaxServerMatches));

                if (Owner.Atlas != null)
                    Snippets.AddRange(SnippetsLibrarySelectorViewModel.SearchSnippets(Owner.Atlas, text));
            }

            UpdateViewState();
        }

        public void UpdateViewState()
        {
            if (ServerMatches.Any() && Snippets.Any())
                ViewState = SearchRelatedViewState.Multiple;
            else if (ServerMatches.Any())
                ViewState = SearchRelatedViewState.Server;
            else if (Snippets.Any())
                ViewState = SearchRelatedViewState.Snippet;
            else
                ViewState = SearchRelatedViewState.None;
        }

        /// <summary>
        /// Makes the snippet the only selected one and the owner's choice.
        /// </summary>
        public RelayCommand<SnippetNode> SelectSnippetCommand => new RelayCommand<SnippetNode>(snippet =>
        {
            foreach (var item in Snippets) item.SetIsSelected(item == snippet);
            Owner.OnSnippetSelected(snippet);
        });
    }
}
