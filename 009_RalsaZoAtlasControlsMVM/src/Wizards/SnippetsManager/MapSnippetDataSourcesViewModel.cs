/*
 * Shows and checks the data connections used by a snippet's queries during import. Built with a
 * controller and a snippet, it starts connection verification for those queries at once. Next
 * applies the chosen replacement connections and passes the snippet on to the callback. Next is
 * enabled only while the verifier reports that the connections can be replaced.
 */
using System;
using System.Windows;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using Microsoft.Win32;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.VerifyConnection;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;
using System.Collections.Generic;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    /// <summary>
    /// This ViewModel maps up all the data-sources used in the chosen snippet. This includes all queries which its children.
    /// The view will show this mapping and request the user to verify the data-sources before the dependent
    /// </summary>
    public class MapSnippetDataSourcesViewModel : ViewModelNodeBase, IHelpSource
    {

        public MapSnippetDataSourcesViewModel(IAtlasController atlas, IMapSnippetDataSourcesCallback callback, SnippetNode snippet)
        {
            this.Atlas = atlas;
            this.Callback = callback;
            this.Snippet = snippet;

            // With no controller, as in the design-time sample, neither verification nor help is
            // set up.
            if (this.Atlas != null)
            {
                if (Snippet != null)
                {
                    this.Verify =  new VerifyConnectionViewModelHost(this.Atlas).Create();
                    // All of the snippet's queries are passed to the verifier, and
                    // AlwaysShowDialog(false) leaves it to the verifier whether to prompt.
                    VerifyConnectionParameter verifyParam = new VerifyConnectionParameter(Snippet.Snippet.Queries)
                                    .AlwaysShowDialog(false);
                    this.Verify.VerifyConnections(verifyParam);
                }
                this.Help = HelpViewModel.CreateFeatureHelp(this.Atlas, HelpFeatureCodes.ImportSnippets.MapDataSources);
            }
        }

        /// <summary>
        /// The callback to raise when all queries are mapped (e.i. Go to next step in wizard)
        /// </summary>
        private IMapSnippetDataSourcesCallback Callback { get; set; }

        public VerifyConnectionViewModel Verify
        {
            get;
            private set;
        }

        private IAtlasController Atlas
        {
            get;
            set;
        }

        /// <summary>
        /// The Snippet involved in the mapping.
        /// </summary>
        private SnippetNode Snippet
        {
            get;
            set;
        }

        /// <summary>
        /// A new command is built on each read; its can-execute asks the verifier, so Next stays
        /// disabled until the verifier allows the replacement.
        /// </summary>
        public RelayCommand NextCommand
        {
            get {
                return new RelayCommand(() => {
                    try {
                        // The replacement runs before the snippet is handed on, so the callback is
                        // not reached if it throws; errors from either call are reported here.
                        this.Verify.OnReplaceConnections();
                        AtlasSnippet snippet = this.Snippet.Snippet;
                        this.Callback.OnMapDataSourcesCompleted(snippet);
                    } catch (Exception ex) {
                        this.Atlas.ShowErrorMessage("Unexpected error when mapping snippet data sources.", ex);
                    }
                }
                , () => this.Verify.CanReplaceConnections());
            }
        }


        /// <summary>
        /// Design-time instance: built without a controller so nothing is verified, then given a
        /// sample snippet and three named connection groups to display.
        /// </summary>
        public static MapSnippetDataSourcesViewModel Sample
        {
            get {

                try {
                    MapSnippetDataSourcesViewModel mapDataSources = new MapSnippetDataSourcesViewModel(null, null, null);
                    mapDataSources.Snippet = SnippetNode.CreateSample("Test", SnippetPresentationType.Balance);
                    mapDataSources.Verify =  new VerifyConnectionViewModelHost(null).Create();
                    mapDataSources.Verify.Connections = new List<ConnectionGroup>();
                    mapDataSources.Verify.Connections.Add(new ConnectionGroup("AX2012"));
                    mapDataSources.Verify.Connections.Add(new ConnectionGroup("AX2009"));
                    mapDataSources.Verify.Connections.Add(new ConnectionGroup("AXSalesCube"));
                    return mapDataSources;
                }
                catch (Exception ex) {
                    // Rethrows with the full text of the original exception, including its stack
                    // trace, as the message.
                    throw new Exception(ex.ToString());
                }
            }
        }

        public HelpViewModel Help
        {
            get;
            set;
        }

    }
}
