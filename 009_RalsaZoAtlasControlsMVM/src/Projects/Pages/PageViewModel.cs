/*
 * Wraps one stored page for editing and writes it back. The constructor copies orientation, aspect
 * ratio, size and title from the model, falling back to the project's defaults when size or aspect
 * ratio is missing. It then picks a diagram or dashboard layout view model from the stored
 * layout's runtime type and loads that layout into it. NodeHelper links the page under its project
 * and the active layout under the page, so node messages can travel upward. BuildPage turns the
 * current state back into a new Page, and the commands act on the page's own flags or call into
 * Project.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Projects.Pages.Layouts;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages
{

    public class PageViewModel : ViewModelNodeBase
    {
        private readonly Page _page;
        private PageLayout _pageLayout;
        private LayoutViewModelBase _activeLayout;
        private ProjectViewModel _project;
        private string _title;
        private bool _isEditingTitle;
        private Size _thumbnailSize;
        private bool _isThumbnail;
        private PageOrientation _pageOrientation;
        private Size _aspectRatio;
        private Size _size;

        public ProjectViewModel Project
        {
            get => _project;
            set => Set(() => Project, ref _project, value);
        }


        public string Title
        {
            get { return _title; }
            set
            {
                Set(() => Title, ref _title, value);
            }
        }

        /// <summary>
        /// Each read of this property builds a new command. It can run only for a non-empty title
        /// that differs from the current one, so assigning "Intro" while Title is already "Intro"
        /// is disabled.
        /// </summary>
        public RelayCommand<string> SetTitleCommand
        {
            get
            {
                return new RelayCommand<string>(
                    value =>
                    {
                        Title = value;
                    },
                    value => !string.IsNullOrEmpty(value) && !value.Equals(Title));
            }
        }


        public bool IsEditingTitle
        {
            get { return _isEditingTitle; }
            set
            {
                Set(() => IsEditingTitle, ref _isEditingTitle, value);
            }
        }

        public PageViewModel(Page page, ProjectViewModel project)
        {
            // The page is linked as a logical child of the project before anything else, so it is
            // already in the tree when the layout created below links itself under the page.
            NodeHelper.LinkLogicalParent(this, project);

            Project = project;

            _page = page;

            _pageOrientation = page.Orientation;

            // A stored aspect ratio is copied into a WPF Size. A missing one takes the project
            // default.
            if (page.AspectRatio != null)
            {
                _aspectRatio = new Size
                {
                    Width = page.AspectRatio.Width,
                    Height = page.AspectRatio.Height
                };
            }
            else
            {
                _aspectRatio = project.DefaultAspectRatio;
            }


            // Size follows the same rule as aspect ratio: the stored value if present, otherwise
            // the project's default page size.
            if (_page.Size != null)
            {
                Size = new Size(_page.Size.Width, _page.Size.Height);
            }
            else
            {
                Size = project.DefaultPageSize;
            }

            Title = page.Title;


            var pl = page.Layout;
            // The layout view model is chosen by the stored layout's type: Canvas gives a
            // DiagramViewModel and Dashboard gives a DashboardViewModel. Load then fills the
            // chosen view model from that same model object.
            if (pl is Canvas)
            {
                ActiveLayout = new DiagramViewModel(this);
            }
            else if (pl is Dashboard)
            {
                ActiveLayout = new DashboardViewModel(this);
            }

            ActiveLayout.Load(pl);

            PageLayout = page.PageLayout;
            IsThumbnail = page.IsThumbnail;

            // This runs last because it reads AspectRatio, which must already hold either the
            // stored or the default value.
            UpdateThumbnailSize();
        }

        public void UpdateThumbnailSize()
        {
            // The thumbnail is derived from AspectRatio with a fixed height of 120. The
            // AspectRatio setter does not call this method, so callers that change the ratio must
            // call it again to refresh ThumbnailSize.
            ThumbnailSize = ProjectDefaultConstants.SizeRatioByHeight(AspectRatio, 120);
        }

        public Size ThumbnailSize
        {
            get => _thumbnailSize;
            set => Set(() => ThumbnailSize, ref _thumbnailSize, value);
        }

        public PageLayout PageLayout
        {
            get { return _pageLayout; }
            set
            {
                Set(() => PageLayout, ref _pageLayout, value);

            }
        }

        public LayoutViewModelBase ActiveLayout
        {
            get { return _activeLayout; }
            set
            {
                // The old layout is unlinked before the swap and the new one is linked after it.
                // This keeps the page as the logical parent of the current layout only.
                var old = _activeLayout;
                if (old != null)
                {
                    NodeHelper.UnlinkLogicalParent(old);
                }

                Set(() => ActiveLayout, ref _activeLayout, value);

                if (value != null)
                {
                    NodeHelper.LinkLogicalParent(value, this);
                }
            }
        }

        public bool IsThumbnail
        {
            get => _isThumbnail;
            set => Set(() => IsThumbnail, ref _isThumbnail, value);
        }


        /// <summary>
        ///     Create a command to close the page
        /// </summary>        
        public RelayCommand<PageViewModel> ClosePageCommand
        {
            get
            {
                // The command's parameter names the page to close, which may differ from this
                // instance. It can run whenever a project is attached.
                return new RelayCommand<PageViewModel>(
                    tabViewModel => { Project.ClosePage(tabViewModel); },
                    tabViewModel => Project != null);
            }
        }


        /// <summary>
        ///     Create a command for removing the page from the project
        /// </summary>        
        public RelayCommand RemovePageCommand
        {
            get
            {
                return new RelayCommand(
                    () => { Project.RemovePage(this); },
                    () => Project != null);
            }
        }

        /// <summary>
        ///     Create a command for setting this page as a project
        ///     thumbnail
        /// </summary>        
        public RelayCommand SetThumbnailPageCommand
        {
            get
            {
                // Every other page in the project is cleared before this page's flag is toggled,
                // so at most one page ends up flagged. Running the command on the page that is
                // already the thumbnail clears it and leaves the project with no thumbnail page.
                return new RelayCommand(
                    () =>
                    {
                        //Reset thumbnail for all pages in parent
                        foreach (var p in Project.Pages)
                        {
                            if (!ReferenceEquals(p, this))
                                p.IsThumbnail = false;
                        }

                        //Toggle thumbnail
                        IsThumbnail = !IsThumbnail;

                    },
                    () => Project != null);
            }
        }

        /// <summary>
        ///     Create a command for renaming the page
        /// </summary>
        public RelayCommand RenamePageTitleCommand
        {
            get
            {
                // This only switches the page into title-editing mode. The new title is applied
                // separately through SetTitleCommand.
                return new RelayCommand(() => { IsEditingTitle = true; });
            }
        }

        public Page BuildPage()
        {
            // Each call builds a fresh model, and the layout is rebuilt from ActiveLayout. Size
            // and aspect ratio are always written, even when they came from project defaults, so a
            // reloaded page keeps those values rather than falling back to the defaults again.
            return new Page
            {
                Title = Title,
                Layout = ActiveLayout.BuildModel(),
                PageLayout = PageLayout,
                IsThumbnail = IsThumbnail,
                Size = new AtlasSize(Size.Width, Size.Height),
                Orientation = PageOrientation,
                AspectRatio = new AtlasSize {Width = AspectRatio.Width, Height = AspectRatio.Height}
            };
        }

        public PageOrientation PageOrientation
        {
            get => _pageOrientation;
            set => Set(() => PageOrientation, ref _pageOrientation, value);
        }

        public Size AspectRatio
        {
            get => _aspectRatio;
            set => Set(() => AspectRatio, ref _aspectRatio, value);
        }

        public Size Size
        {
            get => _size;
            set
            {
                Set(() => Size, ref _size, value);
            }
        }

        public override void Handle(INodeMessage message)
        {
            base.Handle(message);
        }
    }
}
