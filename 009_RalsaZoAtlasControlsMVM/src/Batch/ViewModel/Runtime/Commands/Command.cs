/*
 * Declares four command types for reset, resume, run and skip; none adds anything to
 * CommandViewModel, so they differ only by their type.
 */
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Runtime.Commands
{
    public class ResetCommand : CommandViewModel
    {
        public ResetCommand(): base()
        {
        }
    }

    public class ResumeCommand : CommandViewModel
    {
        public ResumeCommand(): base()
        {
        }
    }

    public class RunCommand : CommandViewModel
    {
        public RunCommand(): base()
        {
        }
    }

    public class SkipCommand : CommandViewModel
    {
        public SkipCommand(): base()
        {
        }
    }
}
