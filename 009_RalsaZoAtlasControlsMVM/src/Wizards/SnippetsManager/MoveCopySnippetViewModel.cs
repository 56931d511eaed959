/*
 * Backs the first step of the move-or-copy wizard. The view binds IsMove to the user's choice, and
 * MoveCopyCommand hands that choice to the callback supplied by the wizard, which then builds the
 * location step. Failures inside the callback are reported with move or copy wording.
 */
using System;

using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Controls.MVM.Common;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager 
{
    /// <summary>
    /// The ViewModel for moving/copying a snippet. This prompts the user for destinaton workspace.
    /// </summary>
    public class MoveCopySnippetViewModel : ViewModelBase, IHelpSource
    {
        public MoveCopySnippetViewModel(IAtlasController atlas, SnippetNode snippet, Action<bool> nextCallback)
        {
            // A null snippet is rejected at once with an exception.
            if(snippet == null) {
                throw new NullReferenceException("Snippet cannot be null when Moving/Copying snippet");
            }
            this.Atlas = atlas;
            this.Snippet = snippet;
            this.NextCallback = nextCallback;

            // Help is created only when a controller is present.
            if (this.Atlas != null) {
                this.Help = HelpViewModel.CreateFeatureHelp(this.Atlas, HelpFeatureCodes.SnippetsManager.MoveCopy);
            }

        }

        private IAtlasController Atlas { get; set; }

        public SnippetNode Snippet { get; set; }

        private Action<bool> NextCallback { get; set; }

        public static MoveCopySnippetViewModel Sample
        {
            get {
                return new MoveCopySnippetViewModel(null, SnippetNode.CreateSample("Test", SnippetPresentationType.Balance), null)
                {
                    Snippet = SnippetNode.CreateSample("Test", SnippetPresentationType.Balance),
                };
            }
        }

        private bool _isMove;
        public bool IsMove
        {
            get{return _isMove;}
            set
            {
                Set(() => this.IsMove, ref _isMove, value);
            }
        }

        /// <summary>
        /// A new command is returned on each read; it can run whenever a snippet is set.
        /// </summary>
        public RelayCommand MoveCopyCommand
        {
            get
            {
                return new RelayCommand(OnMoveCompleted, () => this.Snippet != null);
            }
        }

        /// <summary>
        /// Passes the current IsMove value. For example, with IsMove true the wizard labels its
        /// location step "Move" or "Move and replace".
        /// </summary>
        private void OnMoveCompleted()
        {
            try {
                this.NextCallback.Invoke(IsMove);
            }
            catch (Exception ex) {
                Atlas.ShowErrorMessage(string.Format("Failed to {0} the snippet", IsMove ? "move" : "copy"), ex);
            }
        }

        /// <summary>
        /// The help context to show in help panel when this panel is active.
        /// </summary>
        public HelpViewModel Help
        {
            get;
        }
    }
}
