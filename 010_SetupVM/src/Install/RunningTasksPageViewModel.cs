/*
 * Shows the Atlas processes still running and keeps the page invalid while any remain. AtlasTasks
 * queries Setup on every read. The RunningTasksRefresh message therefore only re-raises its change
 * notice, so the view fetches a fresh list.
 */
using GalaSoft.MvvmLight.Messaging;
using Setup_M;
using System.Collections.Generic;
using System.Linq;
using Message = Setup_VM.Messages.Message;

namespace Setup_VM.Install
{
    public class RunningTasksPageViewModel : WizardPageViewModelBase
    {
        Setup Setup { get; set; }

        public RunningTasksPageViewModel(IMessenger messengerInstance, Setup setup) : base(Message.PageActivatedRunningTasks, messengerInstance)
        {
            Setup = setup;
            Messenger.Default.Register<bool>(this, Message.RunningTasksRefresh, RunningTasksRefresh);
        }

        public override void Cleanup()
        {
            Messenger.Default.Unregister<bool>(this, Message.RunningTasksRefresh, RunningTasksRefresh);
        }

        private void RunningTasksRefresh(bool obj)
        {
            RaisePropertyChanged(nameof(AtlasTasks));
        }

        public IEnumerable<string> AtlasTasks => Setup.AtlasProcessList();

        public override string DisplayName => Labels.RunningTasks;

        public string Caption0 => Labels.RunningTasksCaption0;

        public string Caption1 => Labels.RunningTasksCaption1;

        public override bool IsValid
        {
            get
            {
                // Each read lists the processes again; the page is valid only when the base is
                // valid and the list is empty.
                return base.IsValid && AtlasTasks.Count().Equals(0);
            }
            set => base.IsValid = value;
        }
    }
}
