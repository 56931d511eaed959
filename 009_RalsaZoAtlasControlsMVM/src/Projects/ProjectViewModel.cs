/*
 * Wraps a saved Project in a view model for the editor. It builds one PageViewModel per stored
 * page and keeps a separate, ordered list of the pages shown as tabs. The constructor picks
 * portrait or landscape defaults from the project type, derives page and thumbnail sizes from
 * them, and hands the project's queries, batch tasks and parameters to a DocumentQueryManager.
 * Adding, closing, removing and reordering pages keep Pages, VisiblePages and ActivePage
 * consistent, and each change is reported through Handle as a node message. BuildModel writes
 * pages, visibility, tab order and query state back into the same Project instance the view model
 * was built from.
 */
namespace RalsaZo.Atlas.Controls.MVM.Projects
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using Atlas.Common.PCL.PresentationLayer.Projects;
    using Atlas.Controls.MVM.Common;
    using Atlas.Controls.MVM.Projects.Pages;
    using Atlas.Controls.MVM.Projects.Pages.Contents;
    using Atlas.Controls.MVM.Projects.Pages.Containers;
    using Common;
    using GalaSoft.MvvmLight.Command;
    using Messages;

    #endregion

    public class ProjectViewModel : ViewModelNodeBase
    {
        #region Members

        private Thumbnail _thumbnail;

        /// <summary>
        /// The same instance is filled in and returned by BuildModel, so saving changes this object
        /// rather than creating a new one.
        /// </summary>
        private readonly Project _project;
        private readonly ObservableCollection<PageViewModel> _pages = new ObservableCollection<PageViewModel>();
        /// <summary>
        /// Holds a subset of Pages in tab order; a page's position here becomes its saved TabIndex
        /// in BuildModel.
        /// </summary>
        private readonly List<PageViewModel> _visiblePages = new List<PageViewModel>();
        private bool _isEditingTitle;
        private PageViewModel _activePage;
        private Size _defaultPageSize;
        private Size _defaultAspectRatio;
        private PageOrientation _defaultOrientation;
        private Size _defaultPageThumbnailSize;

        #endregion

        #region Properties

        public Thumbnail Thumbnail
        {
            get => _thumbnail;
            set => Set(() => Thumbnail, ref _thumbnail, value);
        }

        #endregion

        #region Methods

        public ProjectViewModel(Project project)
        {
            // The thumbnail is loaded only when the project stores one; otherwise Thumbnail stays
            // null.
            if (project.Thumbnail != null)
                Thumbnail = Thumbnail.Load(project.Thumbnail);

            DocumentQueryManager = new DocumentQueryManager();
            
            _project = project;

            // Subscribing before the pages are added means every page built below is linked to
            // this project as its logical parent.
            Pages.CollectionChanged += OnPageCollectionChanged;

            // Txt1 and Txt2 default to portrait, Csv1 and Csv2 to landscape; any other project
            // type throws, so no view model is created for it.
            switch (ProjectType)
            {
                case ProjectType.Txt1:
                    DefaultOrientation = PageOrientation.Vertical;
                    break;
                case ProjectType.Txt2:
                    DefaultOrientation = PageOrientation.Vertical;
                    break;
                case ProjectType.Csv1:
                    DefaultOrientation = PageOrientation.Horizontal;
                    break;
                case ProjectType.Csv2:
                    DefaultOrientation = PageOrientation.Horizontal;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The order matters: the aspect ratio depends on the orientation, the page size on
            // both, and the thumbnail size is taken from the ratio with a height argument of 120.
            DefaultAspectRatio = ProjectDefaultConstants.DefaultAspectRatio(DefaultOrientation);
            DefaultPageSize = ProjectDefaultConstants.DefaultPageSize(DefaultOrientation, DefaultAspectRatio);
            DefaultPageThumbnailSize = ProjectDefaultConstants.SizeRatioByHeight(DefaultAspectRatio, 120);

            foreach (var pageModel in _project.Pages)
            {
                var pageViewModel = new PageViewModel(pageModel, this);
                Pages.Add(pageViewModel);
            }

            // Zip pairs each stored page with the view model built from it, since Pages was filled
            // in the same order. For example, A (TabIndex 2, visible), B (TabIndex 0, hidden) and
            // C (TabIndex 1, visible) give VisiblePages = [C, A].
            VisiblePages.AddRange(_project.Pages
                                          .Zip(Pages, (model, viewModel) => new {model, viewModel})
                                          .OrderBy(pair => pair.model.TabIndex)
                                          .Where(pair => pair.model.IsVisible)
                                          .Select(pair => pair.viewModel));

            DocumentQueryManager.ContentIdToQueryLookup = project.ContentIdToPresentationQueryDict;
            DocumentQueryManager.UploadQueries = project.UploadQueries;
            DocumentQueryManager.BatchTasks = project.BatchTasks;
            DocumentQueryManager.Parameters = project.Parameters.Values.ToList();
        }

        /// <summary>
        /// A Move lists the page in both OldItems and NewItems, so unlinking before linking leaves
        /// a moved page still linked to this project.
        /// </summary>
        private void OnPageCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var oldPageModel in e.OldItems.OfType<INode>())
                {
                    oldPageModel.UnlinkLogicalParent();
                }
            }

            if (e.NewItems != null)
            {
                foreach (var newPageModel in e.NewItems.OfType<INode>())
                {
                    newPageModel.LinkLogicalParent(this);
                }
            }
        }

        public ObservableCollection<PageViewModel> Pages => _pages;

        /// <summary>
        /// Rebuilds the stored page list from Pages, so the saved order follows the current Pages
        /// order. Only pages in VisiblePages get IsVisible set to true and a TabIndex equal to
        /// their position there; other pages keep whatever BuildPage returned.
        /// </summary>
        public Project BuildModel()
        {
            _project.Pages.Clear();

            foreach (var pageViewModel in Pages)
            {
                var pageModel = pageViewModel.BuildPage();

                if (VisiblePages.Contains(pageViewModel))
                {
                    pageModel.IsVisible = true;
                    pageModel.TabIndex = VisiblePages.IndexOf(pageViewModel);
                }

                _project.Pages.Add(pageModel);
            }

            _project.ContentIdToPresentationQueryDict = DocumentQueryManager.ContentIdToQueryLookup;
            // Parameters are keyed by Name, so two parameters with the same name make ToDictionary
            // throw and the save fails.
            _project.Parameters = DocumentQueryManager.Parameters.ToDictionary(item => item.Name, item => item);
            _project.BatchTasks = DocumentQueryManager.BatchTasks;

            return _project;
        }

        #endregion

        #region Title

        public String Title
        {
            get => _project.Name;
            // Writes straight into the project's name and always raises the change, even when the
            // value is unchanged.
            set
            {
                _project.Name = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public bool IsEditingTitle
        {
            get => _isEditingTitle;
            set => Set(() => IsEditingTitle, ref _isEditingTitle, value);
        }

        #endregion

        #region Active Page

        public PageViewModel ActivePage
        {
            get => _activePage;
            set
            {
                // Set returns true only when the value really changes, so ActivePageChangedMessage
                // is sent once per change and not on repeated assignments.
                if (Set(() => ActivePage, ref _activePage, value))
                {
                    OnActivePageChanged(value);
                }
            }
        }

        #endregion

        #region Type

        public ProjectType ProjectType => _project.ProjectType;

        #endregion

        #region Pages

        /// <summary>
        /// The new page becomes the last tab and the active page, so ActivePageChangedMessage is
        /// sent before ProjectAddedPageMessage.
        /// </summary>
        public void AddNewPage(PageViewModel page)
        {
            Pages.Add(page);
            VisiblePages.Add(page);
            ActivePage = page;

            Handle(new ProjectAddedPageMessage(this, page));
        }

        /// <summary>
        /// Closing only hides the tab: the page stays in Pages and is still saved, just not marked
        /// visible. The active page is cleared when it is no longer among the visible pages.
        /// </summary>
        internal void ClosePage(PageViewModel page)
        {
            VisiblePages.Remove(page);
            if (!VisiblePages.Contains(ActivePage))
            {
                ActivePage = null;
            }

            Handle(new ProjectClosedPageMessage(this, page));
        }

        /// <summary>
        /// Queries are cleaned up through ActiveLayout first, so this needs a page with an active
        /// layout. Removing the page from Pages also unlinks it through OnPageCollectionChanged.
        /// </summary>
        internal void RemovePage(PageViewModel pageViewModel)
        {
            pageViewModel.ActiveLayout.CleanupQueries();
            Pages.Remove(pageViewModel);
            VisiblePages.Remove(pageViewModel);
            if (!VisiblePages.Contains(ActivePage))
            {
                ActivePage = null;
            }

            Handle(new ProjectRemovedPageMessage(this, pageViewModel));
        }

        #endregion

        public DateTime DateModified => _project.DateModified;

        public DateTime DateCreated => _project.DateCreated;

        public DocumentQueryManager DocumentQueryManager { get; private set; }

        #region Drag'n Drop

        public List<PageViewModel> VisiblePages => _visiblePages;

        #endregion

        #region Thumbnail

        /// <summary>
        /// Returns the first page flagged as the thumbnail, otherwise the first page, and null when
        /// there are no pages.
        /// </summary>
        public PageViewModel ThumbnailPage => Pages.FirstOrDefault(p => p.IsThumbnail) ?? Pages.FirstOrDefault();

        #endregion

        public bool MoreThan1Page => Pages.Count > 1;

        public bool MoreThan2Pages => Pages.Count > 2;

        /// <summary>
        /// Indices that are out of range or equal are ignored. After the move, VisiblePages is
        /// rebuilt in Pages order, so any earlier tab order is replaced. For example, with Pages
        /// [A,B,C] and visible [C,A], MovePages(1,0) gives Pages [B,A,C] and visible [A,C].
        /// </summary>
        public void MovePages(int from, int to)
        {
            if (from < 0 || to < 0 || from >= Pages.Count || to >= Pages.Count || from == to)
                return;

            Pages.Move(from, to);
            // Find returns the page itself when it is visible and null otherwise, so the filter
            // drops hidden pages.
            var pages = Pages.Select(page => VisiblePages.Find(item => item == page))
                             .Where(page => page != null)
                             .ToArray();
            VisiblePages.Clear();
            VisiblePages.AddRange(pages);
        }

        private void OnActivePageChanged(PageViewModel page)
        {
            Handle(new ActivePageChangedMessage(this, page));
        }

        #region Page dimensions

        public Size DefaultPageSize
        {
            get => _defaultPageSize;
            set => Set(() => DefaultPageSize, ref _defaultPageSize, value);
        }

        public Size DefaultAspectRatio
        {
            get => _defaultAspectRatio;
            set => Set(() => DefaultAspectRatio, ref _defaultAspectRatio, value);
        }

        public PageOrientation DefaultOrientation
        {
            get => _defaultOrientation;
            set => Set(() => DefaultOrientation, ref _defaultOrientation, value);
        }

        public Size DefaultPageThumbnailSize
        {
            get => _defaultPageThumbnailSize;
            set => Set(() => DefaultPageThumbnailSize, ref _defaultPageThumbnailSize, value);
        }

        #endregion

        public string FileName { get; set; }

        #region Creation

        public static ProjectViewModel CreateSample(string title)
        {
            return new ProjectViewModel(title);
        }

        private ProjectViewModel(string title)
        {
            _project = new Project();
            Title = title;
            DocumentQueryManager = new DocumentQueryManager();
        }

        #endregion

        /// <summary>
        /// Deleted containers are handled here and not passed on: the query of each distinct
        /// content id is deleted, and containers with no displayed content are skipped. Every other
        /// message goes to the base handler.
        /// </summary>
        public override void Handle(INodeMessage message)
        {
            switch (message)
            {
                case ContainersDeletedMessage containersDeletedMessage:
                    var queryIds = containersDeletedMessage.RemovedContainers
                                                           .Where(container => container.DisplayedContent != null)
                                                           .Select(container => container.DisplayedContent.Id).Distinct();
                    foreach (var contentId in queryIds)
                    {
                        DocumentQueryManager.DeleteQuery(contentId);
                    }
                    break;
                default:
                    base.Handle(message);
                    break;
            }
        }

        #region Commands

        /// <summary>
        /// A new command is created on every read. It only sends the wizard message and does not
        /// add a page itself.
        /// </summary>
        public RelayCommand NewPageCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        Handle(new ProjectAddNewPageWizardMessage(this));
                    });
            }
        }

        public RelayCommand<string> SetTitleCommand
        {
            get
            {
                return new RelayCommand<string>(value =>
                    {
                        Title = value;
                    });
            }
        }

        #endregion

        /// <summary>
        /// Set the IsReadOnly property to all contents in the project
        /// </summary>
        public void SetIsReadOnly(bool isReadOnly)
        {
            // Pages without an active layout and containers without displayed content are skipped.
            foreach (var content in Pages.Where(page => page.ActiveLayout != null)
                                         .SelectMany(page => page.ActiveLayout.GetContents())
                                         .Select(container => container.DisplayedContent)
                                         .Where(content => content != null))
            {
                content.IsReadOnly = isReadOnly;
            }
        }
    }
}
