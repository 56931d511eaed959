/*
 * Lets the user pick a snippet file and shows a preview of it. When the user continues, the chosen
 * file goes to the callback. Browsing stores the file, deserializes it as an AtlasSnippet and
 * loads it into Preview. Next is enabled once a file has been chosen, and the callback receives
 * only the FileInfo, not the parsed snippet.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public class BrowseSnippetViewModel :
        ViewModelBase,
        IHelpSource
    {
        /// <summary>
        /// Preview is always created, even with a null atlas; help is set up only when an atlas is
        /// given.
        /// </summary>
        public BrowseSnippetViewModel(IAtlasController atlas, IBrowseSnippetCallback callback)
        {
            Atlas = atlas;
            Callback = callback;

            Preview = new SnippetPreviewViewModel(Atlas);

            if (Atlas != null)
            {
                Help = HelpViewModel.CreateFeatureHelp(
                    Atlas,
                    HelpFeatureCodes.ImportSnippets.Browse);
            }
        }

        public IAtlasController Atlas { get; set; }

        public IBrowseSnippetCallback Callback { get; set; }

        public RelayCommand BrowseFileCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        try
                        {
                            System.IO.FileInfo file = Atlas.View.ShowOpenDialog(
                                "Browse snippet to import",
                                Atlas.IO.GetDialogFilter(typeof (AtlasSnippet)));

                            // The file is stored before parsing, so Next becomes enabled even when
                            // the preview fails to load. A cancelled dialog leaves the earlier
                            // choice in place.
                            if (file != null)
                            {
                                SnippetFile = file;

                                try
                                {
                                    // The snippet is wrapped in a SnippetNode with no parent, only
                                    // so the preview can display it. A parse failure gets its own
                                    // message, apart from dialog errors.
                                    AtlasSnippet snippet;
                                    using (System.IO.FileStream stream = file.OpenRead())
                                    {
                                        snippet = AtlasIO.Deserialize<AtlasSnippet>(stream);
                                    }

                                    Preview.LoadSnippet(new SnippetNode(null, snippet));
                                }
                                catch (Exception ex)
                                {
                                    Atlas.ShowErrorMessage("Failed to load snippet", ex);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Atlas.ShowErrorMessage("Unexpected error when browsing for snippets.", ex);
                        }
                    });
            }
        }

        public SnippetPreviewViewModel Preview { get; set; }

        public System.IO.FileInfo SnippetFile { get { return _snippetFile; } set { Set(() => SnippetFile, ref _snippetFile, value); } }
        private System.IO.FileInfo _snippetFile;

        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        try
                        {
                            // Hands over the file itself; the callback decides how to read it.
                            Callback.OnBrowseCompleted(SnippetFile);
                        }
                        catch (Exception ex)
                        {
                            Atlas.ShowErrorMessage("Unexpected error when continuing.", ex);
                        }
                    },
                    () => SnippetFile != null);
            }
        }

        /// <summary>
        /// Design-time instance with no controller or callback; it shows an empty preview and no
        /// chosen file.
        /// </summary>
        public static BrowseSnippetViewModel Sample
        {
            get
            {
                return new BrowseSnippetViewModel(null, null);
            }
        }

        public HelpViewModel Help { get; set; }
    }
}
