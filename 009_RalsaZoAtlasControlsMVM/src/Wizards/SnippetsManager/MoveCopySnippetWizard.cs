/*
 * Drives a two-step move or copy of one snippet between workspace folders. The first step asks
 * whether to move or copy. Its completion adds a location step whose selector edits the shared
 * ImportSnippetContext. When that step finishes, the snippet is saved through the callback to the
 * chosen workspace and folder, the source file is deleted for a move, and a summary is shown. The
 * Next label of the location step follows both the move choice and the context's IsSnippetExists
 * flag, which is watched through a weak property-change subscription.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.ComponentModel;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager 
{
    /// <summary>
    /// A wizard for moving/copying snippets to a new workspace/directory
    /// </summary>
    public class MoveCopySnippetWizard : ViewModelBase, INavigation
    {
        /// <summary>
        /// Step titles and Next labels; UpdateWizardLabel picks one of the four labels from the
        /// move choice and from whether the target already holds a snippet with that title.
        /// </summary>
        private const string MoveCopySnippetTitle = "Move/Copy Snippet";
        private const string SelectLocationTitle = "Select Location";
        private const string MoveLabel = "Move";
        private const string CopyLabel = "Copy";
        private const string MoveReplaceLabel = "Move and replace";
        private const string CopyReplaceLabel = "Copy and replace";

        public MoveCopySnippetWizard(IAtlasController atlas, CommonClient.IWorkspace workspace, SnippetNode snippet, IMoveCopySnippetWizardCallback callback) : base()
        {
            Atlas = atlas;
            Snippet = snippet;
            Callback = callback;
            // The context starts with the snippet's current title and workspace, so the location
            // step opens on them and the user can change either.
            Context = new ImportSnippetContext() {SnippetTitle = snippet.Title, Workspace = workspace};
            // The weak event manager reacts only to IsSnippetExists changes and does not keep this
            // wizard alive through the context.
            PropertyChangedEventManager.AddHandler(Context, OnSnippetExistStateChanged, GetPropertyName(() => Context.IsSnippetExists));

            Wizard = new Wizard();
            MoveCopySnippetViewModel moveCopySnippet = new MoveCopySnippetViewModel(this.Atlas, snippet, OnMoveCompleted);

            // Navigation is read through Callback here, so Callback must be assigned above; Back
            // on this first step leaves the wizard through the host navigation.
            WizardItem moveCopySnippetItem = new WizardItem(Wizard)
            {
                Title = MoveCopySnippetTitle,
                Content = moveCopySnippet,
                NextCommand = moveCopySnippet.MoveCopyCommand,
                BackCommand = this.Navigation.BackCommand
            };

            this.Wizard.NumSteps = 2;
            this.Wizard.Items.Add(moveCopySnippetItem);
            this.Wizard.SetActive(moveCopySnippetItem, true);
        }

        private void OnSnippetExistStateChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateWizardLabel();
        }

        /// <summary>
        /// The context object which encapuslates the content of the wizard
        /// </summary>
        private ImportSnippetContext Context
        {
            get;
            set;
        }

        public Wizard Wizard { get; set; }

        private SnippetNode Snippet { get; set; }

        private IMoveCopySnippetWizardCallback Callback { get; set; }

        private IAtlasController Atlas { get; set; }

        public Navigation Navigation
        {
            get { return this.Callback.Navigation; }
        }

        private WizardItem SelectLocationStep { get; set; }

        /// <summary>
        /// Runs when the first step's Next fires, with isMove taken from the user's choice on that
        /// step.
        /// </summary>
        private void OnMoveCompleted(bool isMove)
        {
            // Stored before the label update below, so the new step shows Move or Copy wording
            // from the start.
            this.IsMoveSnippet = isMove;

            WorkspaceFolderSelectorViewModel wkspaceSelector = new WorkspaceFolderSelectorViewModel(this.Atlas, this.Navigation, this.Context, this.OnSelectLocationCompleted);
            wkspaceSelector.Help = HelpViewModel.CreateFeatureHelp(this.Atlas, HelpFeatureCodes.SnippetsManager.MoveCopyLocation);
            WizardItem nextStep = new WizardItem(this.Wizard)
            {
                Title = SelectLocationTitle,
                Content = wkspaceSelector,
                NextCommand = wkspaceSelector.NextCommand,
                BackCommand = this.Wizard.PreviousItemCommand
            };

            this.SelectLocationStep = nextStep;
            this.UpdateWizardLabel();

            this.Wizard.ClearForwardHistory();
            this.Wizard.Items.Add(nextStep);
            this.Wizard.SetActive(nextStep, true);

        }

        private bool IsMoveSnippet { get; set; }

        /// <summary>
        /// Does nothing until the location step exists. Example: a move into a folder that already
        /// has the title gives "Move and replace", and a copy to a free title gives "Copy".
        /// </summary>
        private void UpdateWizardLabel()
        {
            if (this.SelectLocationStep != null && Context != null) {
                if (Context.IsSnippetExists)
                {
                    this.SelectLocationStep.NextLabel = IsMoveSnippet ? MoveReplaceLabel : CopyReplaceLabel;
                }
                else
                {
                    this.SelectLocationStep.NextLabel = IsMoveSnippet ? MoveLabel : CopyLabel;
                }
            }
        }

        /// <summary>
        /// Reads the wizard's own Context, which is the object the selector was given, rather than
        /// the argument.
        /// </summary>
        private void OnSelectLocationCompleted(ImportSnippetContext context)
        {
            try {
                CommonClient.IWorkspace workspace = this.Context.Workspace;
                bool move = IsMoveSnippet;
                AtlasSnippet snippet = Snippet.Snippet;
                string title = this.Context.SnippetTitle;
                ImportDirNode dir = Context.Directory;
                SnippetFileInfo file = Snippet.File;

                // The save runs first; if it throws, the catch below reports the failure and the
                // source file is left in place.
                Callback.SaveSnippet(workspace, dir, snippet, title);

                // Only a move removes the original file, and only when the file is still on disk.
                if (move && File.Exists(file.FileName))
                {
                    File.Delete(file.FileName);
                }

                StringBuilder msg = new StringBuilder();
                if(move) {
                    msg.AppendLine(string.Format("Moved snippet '{0}' to:", title));
                } else {
                    msg.AppendLine(string.Format("Copied snippet '{0}' to:", title));
                }
                msg.AppendLine(string.Format("Workspace: {0}", workspace.Title));
                // Joining a one-element array yields just the folder name.
                msg.AppendLine(string.Format("Folder: {0}", string.Join(", ", new string[] { dir.Name })));
                this.Atlas.View.ShowInfoMessage(msg.ToString());;

                // The callback hears of completion only after a successful save and message.
                Callback.OnMoveCompleted();
            }
            catch (Exception ex) {
                Atlas.ShowErrorMessage(string.Format("Failed to {0} the snippet", IsMoveSnippet ? "move" : "copy"), ex);
            }
        }
    }
}
