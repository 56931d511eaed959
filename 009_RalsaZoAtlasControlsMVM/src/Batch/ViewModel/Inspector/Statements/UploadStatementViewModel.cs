/*
 * Batch step view model for running an upload template. It is backed by an
 * UploadCommonStatementViewModel that holds the statement, its upload query, the split-by column
 * key and the skip flag. The Statement and Title overrides read through that common model. The
 * custom edit command hands this step to the host's OnInspectUploadStatement.
 */
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Common;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements
{
    public class UploadStatementViewModel : StatementViewModel
    {
        /// <summary>
        /// Starts with an empty common model; the other constructor wraps an existing
        /// UploadStatement. Both allow editing.
        /// </summary>
        public UploadStatementViewModel()
        {
            Common = new UploadCommonStatementViewModel();
            CanEdit = true;
        }

        public UploadStatementViewModel(UploadStatement statement)
        {
            Common = new UploadCommonStatementViewModel(statement);
            CanEdit = true;
        }

        public UploadCommonStatementViewModel Common { get; }

        public override CommonStatementViewModel CommonStatement
        {
            get { return Common; }
        }

        public override Statement Statement
        {
            get { return Common.Statement; }
        }

        public override string Title
        {
            get { return Common.InspectorTitle; }
        }

        public override RelayCommand CustomEditCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // A failure while opening the inspector is reported through HandleError,
                        // which needs ParentHost to be set.
                        ParentHost.OnInspectUploadStatement(this);
                    }
                    catch (System.Exception e)
                    {
                        HandleError("Unexpected error when inspecting upload.", e);
                    }
                });
            }
        }

        public override string CustomEditToolTip
        {
            get
            {
                return "Inspect upload template";
            }
        }
    }
}
