/*
 * Lists the snippets of one workspace folder as SnippetNode2 rows and rebuilds the list whenever a
 * row reports a delete, duplicate or rename. Each row gets this instance as its event sink and the
 * shared callback for actions handled elsewhere. A snippet file that fails to load is logged and
 * left out. After a duplicate, the new copy is put straight into rename mode.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.VerifyConnection;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public class SnippetsListManagerViewModel : ViewModelBase, Panes.IUpdateListener, ISnippetNode2Events, IHelpSource
    {
        public SnippetsListManagerViewModel(
            IAtlasController atlas, 
            IWorkspace workspace, 
            DirNode dirNode, 
            ISnippetNode2Callback snippetNodeCallback)
        {
            this.Atlas = atlas;
            this.Workspace = workspace;
            this.DirNode = dirNode;

            this.SnippetNodeCallback = snippetNodeCallback;

            // The list is loaded only when a controller, workspace and folder are all present;
            // Sample passes nulls and fills Snippets itself.
            if (this.Atlas != null)
            {
                if (this.Workspace != null && this.DirNode != null)
                {
                    this.BuildSnippets();
                }

                this.Help = HelpViewModel.CreateFeatureHelp(this.Atlas, HelpFeatureCodes.SnippetsManager.Snippets);
            }
        }
        /// <summary>
        /// Loads into a temporary list first, so a file that fails to load only drops its own row,
        /// and Snippets is replaced in one step at the end.
        /// </summary>
        private void BuildSnippets()
        {
            List<SnippetNode2> snippetsTemp = new List<SnippetNode2>();

            if(this.DirNode != null && this.Workspace != null)
            {
                this.Title = this.DirNode.Name;

                // The folder's name goes to GetSnippets along with its directory, and each file is
                // loaded through the workspace.
                foreach (SnippetFileInfo fileInfo in this.Workspace.GetSnippets(this.DirNode.Dir, this.DirNode.Name))
                {
                    try
                    {
                        AtlasSnippet snippet = this.Workspace.LoadSnippet(fileInfo.FileName);
                        SnippetNode snippetNode = new SnippetNode(fileInfo, snippet);
                        SnippetNode2 snippetNode2 = new SnippetNode2(this.Atlas, snippetNode, this.SnippetNodeCallback, this);

                        snippetsTemp.Add(snippetNode2);
                    }
                    catch (Exception e)
                    {
                        AtlasEventLog.Write("BuildSnippets: Failed to load snippet: " + fileInfo.FileName, e);
                    }
                }
            }

            // Runs even without a folder or workspace, and in that case leaves Snippets empty.
            this.Snippets.Clear();
            this.Snippets.AddRange(snippetsTemp);
        }

        private readonly ObservableCollection<SnippetNode2> _snippets = new ObservableCollection<SnippetNode2>();
        public ObservableCollection<SnippetNode2> Snippets
        {
            get
            {
                return this._snippets;
            }
        }

        private string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                Set(() => Title, ref _title, value);
            }
        }

        private IAtlasController Atlas { get; set; }
        private IWorkspace Workspace { get; set; }
        private DirNode DirNode { get; set; }
        private ISnippetNode2Callback SnippetNodeCallback { get; set; }

        /// <summary>
        /// Builds a filled instance with no controller, with title "Marketing", sample snippets and
        /// a Back command that does nothing.
        /// </summary>
        public static SnippetsListManagerViewModel Sample
        {
            get
            {
                SnippetsListManagerViewModel vm = new SnippetsListManagerViewModel(null, null, null, null);

                vm.Title = "Marketing";

                vm.BackCommand = new RelayCommand(() =>
                {

                });

                vm.Snippets.AddRange(
                    SnippetNode.CreateSamples("Development")
                        .Select(s => new SnippetNode2(null, s, null, vm)));

                return vm;
            }
        }

        public RelayCommand BackCommand { get; set; }

        public void OnSnippetDeleted()
        {
            this.BuildSnippets();
        }

        /// <summary>
        /// Rebuilds first so the new file has a row. The row whose Title equals the new file name
        /// without its extension, compared case-sensitively, is put into rename mode; if no title
        /// matches, nothing enters rename mode.
        /// </summary>
        public void OnSnippetDuplicated(string duplicatedFileName)
        {
            this.BuildSnippets();

            string fileTitle = System.IO.Path.GetFileNameWithoutExtension(duplicatedFileName);

            SnippetNode2 node = this.Snippets.FirstOrDefault(node2 => node2.SnippetNode.Title.Equals(fileTitle));

            if(node != null)
            {
                node.IsInRename = true;
            }
        }

        public void OnSnippetRenamed()
        {
            this.BuildSnippets();
        }

        public void Update()
        {
            this.BuildSnippets();
        }

        public HelpViewModel Help { get; set; }
    }
}
