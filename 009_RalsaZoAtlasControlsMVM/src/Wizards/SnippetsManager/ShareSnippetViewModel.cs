/*
 * Drives the page that exports one snippet to a file. Two ShareSnippetModeViewModel options ("Save
 * to PC", selected at start, and "Attach to an email") report selection changes to OnShareChanged.
 * For a real snippet, the constructor starts connection verification at once, and ShareCommand
 * depends on its state. ShareCommand replaces connections through Verify, asks for a target file,
 * writes the serialized snippet and then runs CompletedCallback. Verify must be set before
 * ShareCommand is evaluated, because both its action and its can-execute read it without a null
 * check.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;
using RalsaZo.Atlas.Controls.MVM.VerifyConnection;
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Controls.MVM.Common;
using System.IO;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public class ShareSnippetViewModel : ViewModelBase, IHelpSource
    {
        public ShareSnippetViewModel(IAtlasController atlas, SnippetNode snippet, Action completedCallback)
        {
            this.Atlas = atlas;
            this.Snippet = snippet;
            this.CompletedCallback = completedCallback;

            // The object initializer runs after the constructor has stored OnShareChanged, so
            // setting IsSelected to true here calls OnShareChanged once during construction.
            SharePC = new ShareSnippetModeViewModel("Save to PC", OnShareChanged)
            {
                IsSelected = true
            };

            ShareEmail = new ShareSnippetModeViewModel("Attach to an email", OnShareChanged);

            // With a null snippet, as Sample passes, the title and verification are skipped and
            // Verify stays null until it is assigned.
            if (this.Snippet != null)
            {
                this.SnippetTitle = snippet.Title;

                // Verification runs over every query of the snippet now, so the connection state
                // is ready before ShareCommand first asks CanReplaceConnections.
                Verify = new VerifyConnectionViewModelHost(this.Atlas).Create();
                VerifyConnectionParameter p = new VerifyConnectionParameter(this.Snippet.Snippet.Queries).AlwaysShowDialog(false);
                Verify.VerifyConnections(p);
            }

            if (this.Atlas != null)
            {
                this.Help = HelpViewModel.CreateFeatureHelp(this.Atlas, HelpFeatureCodes.SnippetsManager.Share);
            }
        }
        private void OnShareChanged(ShareSnippetModeViewModel share)
        {

        }

        public IAtlasController Atlas { get; set; }
        public SnippetNode Snippet { get; set; }
        public Action CompletedCallback { get; set; }
        public ShareSnippetModeViewModel SharePC { get; set; }
        public ShareSnippetModeViewModel ShareEmail { get; set; }

        public VerifyConnectionViewModel Verify { get; set; }

        private string _snippetTitle;
        public string SnippetTitle
        {
            get
            {
                return _snippetTitle;
            }
            set
            {
                Set(() => SnippetTitle, ref _snippetTitle, value);
            }
        }

        public RelayCommand BackCommand { get; set; }

        /// <summary>
        /// Builds a filled instance with no controller: two sample AX services and three connection
        /// groups. Any failure is rethrown as a new Exception whose message is the full text of the
        /// original exception.
        /// </summary>
        public static ShareSnippetViewModel Sample
        {
            get
            {
                try
                {
                    ShareSnippetViewModel vm = new ShareSnippetViewModel(null, null, null)
                    {
                        BackCommand = new RelayCommand(() =>
                        {

                        })
                    };

                    vm.Snippet = SnippetNode.CreateSample("Test", SnippetPresentationType.Balance);

                    vm.SnippetTitle = vm.Snippet.Title;

                    vm.Verify = new VerifyConnectionViewModelHost(null).Create();
                    vm.Verify.LiveServices = new List<ServiceViewModel>();
                    vm.Verify.LiveServices.Add(ServiceBaseViewModel.CreateServiceSample(DataPlatform.Ax7, "D365 Test1"));
                    vm.Verify.LiveServices.Add(ServiceBaseViewModel.CreateServiceSample(DataPlatform.Ax7, "D365 Test2"));
                    vm.Verify.Connections = new List<ConnectionGroup>();
                    // The first two groups get a target service and the third gets none, so the
                    // sample shows mapped and unmapped connections side by side.
                    vm.Verify.Connections.Add(new ConnectionGroup("D365 Test1") { TargetServiceName = vm.Verify.LiveServices.First().Name });
                    vm.Verify.Connections.Add(new ConnectionGroup("D365 Test2") { TargetServiceName = "D365 Test2" });
                    vm.Verify.Connections.Add(new ConnectionGroup("AXSalesCube"));

                    return vm;
                }
                catch(Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }

        /// <summary>
        /// A new command is made on every get. It can run when email is selected, or when PC is
        /// selected with a non-empty title and Verify reports that connections can be replaced.
        /// </summary>
        public RelayCommand ShareCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        if (this.SharePC.IsSelected)
                        {
                            // Connections are replaced before the save dialog opens, so they stay
                            // replaced even if the dialog is cancelled.
                            this.Verify.OnReplaceConnections();

                            // The suggested file name is the title plus the snippet extension; for
                            // example, title "Sales" gives "Sales." followed by
                            // AtlasIO.SnippetExtension.
                            FileInfo fileInfo = this.Atlas.View.ShowSaveDialog(
                                "Export snippet",
                                this.Atlas.IO.GetDialogFilter(typeof(AtlasSnippet)),
                                string.Format("{0}.{1}", this.SnippetTitle, AtlasIO.SnippetExtension));

                            if (fileInfo != null)
                            {
                                // FileInfo.OpenWrite does not truncate an existing file, so a
                                // shorter new snippet would leave old bytes at the end; deleting
                                // the file first prevents that.
                                if (fileInfo.Exists)
                                {
                                    fileInfo.Delete();
                                }

                                using(FileStream fileStream = fileInfo.OpenWrite())
                                {
                                    AtlasIO.Serialize(Snippet.Snippet, fileStream);
                                }

                                // The callback runs only after a successful write. A cancelled
                                // dialog returns null, and then the page stays open and nothing is
                                // called.
                                if (this.CompletedCallback != null)
                                {
                                    this.CompletedCallback();
                                }
                            }
                        }
                        else
                        {
                            this.Atlas.ShowErrorMessage("Unsupported share mode");
                        }
                    }
                    catch(Exception e)
                    {
                        this.Atlas.ShowErrorMessage("Failed to shared snippet", e);
                    }
                }, () => (this.Verify.CanReplaceConnections() && !string.IsNullOrEmpty(this.SnippetTitle) && this.SharePC.IsSelected) || this.ShareEmail.IsSelected);
            }
        }

        public HelpViewModel Help { get; }
    }
}
