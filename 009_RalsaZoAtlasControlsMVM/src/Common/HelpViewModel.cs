/*
 * Builds help panels from a HelpBase. HelpViewModel keeps the sources that have both a title and a
 * url as HelpSourceViewModel items, and derives visibility values for the title, description,
 * source list and whole panel. Each source opens its Url through Process.Start and reports a
 * failure to the parent's IHelpCallback, or to AtlasEventLog when there is none.
 * HelpViewModelUtility fetches entity or feature help from IAtlasController.GetDocumentation and
 * wraps the controller in a private callback that forwards error messages to it. ViewModelNodeBase
 * passes node messages up to its logical parent by default.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.CommonClient;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public class HelpViewModel : ViewModelBase
    {
        HelpBase _Help;
        private Visibility _helpVisibility;

        public HelpViewModel(IHelpCallback callback, HelpBase help)
        {
            this.LoadHelp(callback, help);
        }

        /// <summary>
        /// Keeps the first callback it was given. A callback passed on a later call is ignored
        /// while one is already held, but Sources is rebuilt on every call.
        /// </summary>
        public void LoadHelp(IHelpCallback atlas, HelpBase help)
        {
            if (this.Callback == null)
            {
                this.Callback = atlas;
            }
            this.Sources.Clear();
            // A null help leaves Sources empty and Title unchanged, and the Help setter then
            // collapses the panel.
            if (help != null)
            {
                foreach (HelpSource source in help.Sources)
                {
                    // Sources without a title or without a url are dropped, so every listed item
                    // has both.
                    if (!string.IsNullOrEmpty(source.Title) && !string.IsNullOrEmpty(source.Url))
                    {
                        this.Sources.Add(new HelpSourceViewModel(this, source));
                    }
                }
                this.Title = help.Title;
            }
            // Help is set last because its setter raises change notifications for Sources, Title
            // and the visibility properties, and these must already hold the new content.
            this.Help = help;
        }

        /// <summary>
        /// Created with the object, so the LoadHelp call in the constructor can clear it on first
        /// use.
        /// </summary>
        public ObservableCollection<HelpSourceViewModel> Sources
        {
            get;
            set;
        } = new ObservableCollection<HelpSourceViewModel>();

        /// <summary>
        /// Has no change notification of its own; bindings learn of a new title only through the
        /// notifications raised by the Help setter.
        /// </summary>
        public string Title { get; set; }

        HelpBase Help
        {
            get => _Help;
            set
            {
                Set(() => Help, ref _Help, value);
                // HelpVisibility is set on every assignment, so the panel is visible exactly when
                // help is not null.
                HelpVisibility = value != null ? Visibility.Visible : Visibility.Collapsed;
                RaisePropertyChanged(() => Description);
                RaisePropertyChanged(() => Sources);
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => DescriptionVisibility);
                RaisePropertyChanged(() => HelpSourcesVisibility);
                RaisePropertyChanged(() => TitleVisibility);
            }
        }

        public IHelpCallback Callback { get; set; }

        /// <summary>
        /// Design-time instance with no callback. The initializer sets Title again after the
        /// constructor has run.
        /// </summary>
        public static HelpViewModel Sample
        {
            get
            {
                ServiceHelp help = new ServiceHelp("Ax7")
                {
                    Description = "This is a description about the data source for the designer",
                    Sources =
                    {
                        new HelpSource
                        {
                            Title = "Watch a demo for this data source",
                            Icon  = "YouTube"
                        },
                        new HelpSource
                        {
                            Title = "Join a discussion on Yammer",
                            Icon  = "Yammer"
                        },
                        new HelpSource
                        {
                            Title = "View documentation and download sample reports and templates",
                            Icon  = "Web"
                        },
                    }
                };
                return new HelpViewModel(null, help)
                {
                    Title = "Ax7"
                };
            }
        }
        /// <summary>
        /// Read through Help, so it is null when no help is loaded.
        /// </summary>
        public string Description
        {
            get { return Help?.Description; }
        }
        public Visibility TitleVisibility
        {
            get
            {
                if (string.IsNullOrEmpty(Title))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        public Visibility DescriptionVisibility
        {
            get
            {
                if (string.IsNullOrEmpty(Description))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// Collapsed when no source passed the title and url check in LoadHelp.
        /// </summary>
        public Visibility HelpSourcesVisibility
        {
            get
            {
                if (!Sources.Any())
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        public Visibility HelpVisibility
        {
            get
            {
                return _helpVisibility;
            }
            set
            {
                this.Set(() => this.HelpVisibility, ref this._helpVisibility, value);
            }
        }
        /// <summary>
        /// Built with null help, so it has no sources and no title, and the panel is collapsed.
        /// </summary>
        public static HelpViewModel Empty
        {
            get
            {
                return new HelpViewModel(null, null)
                {
                    HelpVisibility = Visibility.Collapsed
                };
            }
        }

        /// <summary>
        /// These static members only delegate to HelpViewModelUtility.
        /// </summary>
        public static HelpViewModel CreateEntityHelp(IAtlasController atlas, DataPlatform dataPlatform, string entityName)
        {
            return HelpViewModelUtility.CreateEntityHelp(atlas, dataPlatform, entityName);
        }

        public static HelpViewModel CreateFeatureHelp(IAtlasController atlas, string featureCode)
        {
            return HelpViewModelUtility.CreateFeatureHelp(atlas, featureCode);
        }

        public static void LoadHelp(HelpViewModel target, IAtlasController atlas, HelpBase loadFrom)
        {
            HelpViewModelUtility.LoadHelp(target, atlas, loadFrom);
        }
    }

    public class HelpSourceViewModel : ViewModelBase
    {
        public HelpViewModel Parent { get; set; }
        public HelpSource Source { get; set; }

        public HelpSourceViewModel(HelpViewModel parent, HelpSource source)
        {
            this.Parent = parent;
            this.Source = source;
            DocumentationIcon icon;
            // The icon name is matched to DocumentationIcon ignoring case; a null or unknown name
            // falls back to Web.
            if (!System.Enum.TryParse(source.Icon, true, out icon))
            {
                icon = DocumentationIcon.Web;
            }
            this.Icon = icon;
        }

        public string Title
        {
            get
            {
                return Source?.Title;
            }
        }
        public string Url
        {
            get
            {
                return Source?.Url;
            }
        }

        public DocumentationIcon Icon
        {
            get;
            set;
        }

        /// <summary>
        /// A new command is created on every read, and it can run only when Url is not empty.
        /// </summary>
        public RelayCommand VisitSourceUrlCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Any failure to open the url is caught and reported, not thrown.
                        Process.Start(Url);
                    }
                    catch (Exception ex)
                    {
                        string message = $"Failed to visit help source url '{Title}' ({Url}): {ex.Message}";
                        // Falls back to the event log when there is no parent or no callback, as
                        // with the Sample and Empty instances.
                        if (Parent != null && Parent.Callback != null)
                        {
                            Parent.Callback.ShowErrorMessage(message, ex);
                        }
                        else
                        {
                            AtlasEventLog.Write(message, ex);
                        }
                    }
                },
                () => !string.IsNullOrEmpty(this.Url));
            }
        }
    }

    public class ViewModelNodeBase : ViewModelBase, INode
    {
        public INode LogicalParent { get; set; }

        /// <summary>
        /// By default every message is forwarded to the logical parent through
        /// NodeHelper.ParentHandle; an override can handle some messages locally.
        /// </summary>
        public virtual void Handle(INodeMessage message)
        {
            this.ParentHandle(message);
        }
    }

    public static class HelpViewModelUtility
    {
        /// <summary>
        /// Returns null, not Empty, when the controller is null or the entity name is empty.
        /// dataPlatform is passed to the lookup as its ToString text.
        /// </summary>
        public static HelpViewModel CreateEntityHelp(IAtlasController atlas, DataPlatform dataPlatform, string entityName)
        {
            if (atlas != null && !string.IsNullOrEmpty(entityName))
            {
                EntityHelp help = atlas.GetDocumentation().GetEntity(dataPlatform.ToString(), entityName);
                return new HelpViewModel(new AtlasHelpCallback(atlas), help);
            }
            return null;
        }
        public static HelpViewModel CreateFeatureHelp(IAtlasController atlas, string featureCode)
        {
            // Unlike CreateEntityHelp, a missing controller gives the collapsed Empty instance,
            // and featureCode is passed on without a check.
            if (atlas != null)
            {
                FeatureHelp help = atlas.GetDocumentation().GetFeature(featureCode);
                return new HelpViewModel(new AtlasHelpCallback(atlas), help);
            }
            return HelpViewModel.Empty;
        }
        public static void LoadHelp(HelpViewModel target, IAtlasController atlas, HelpBase loadFrom)
        {
            // If target already holds a callback, that one is kept and the new AtlasHelpCallback
            // is not used.
            target.LoadHelp(new AtlasHelpCallback(atlas), loadFrom);
        }

        /// <summary>
        /// Forwards a help error message, with any exceptions, to the controller's
        /// ShowErrorMessage.
        /// </summary>
        private class AtlasHelpCallback : IHelpCallback
        {
            public AtlasHelpCallback(IAtlasController atlas)
            {
                this.Atlas = atlas;
            }

            IAtlasController Atlas { get; }

            void IHelpCallback.ShowErrorMessage(string errorMessage, params Exception[] exception)
            {
                this.Atlas.ShowErrorMessage(errorMessage, exception);
            }
        }
    }
}
