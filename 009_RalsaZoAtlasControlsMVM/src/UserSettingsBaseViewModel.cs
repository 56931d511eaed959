/*
 * Base for preference view models: each change raises a property notification and then runs the
 * save callback.
 */
using GalaSoft.MvvmLight;
using System;
using System.Runtime.CompilerServices;

namespace RalsaZo.Atlas.Controls.MVM
{
    public class UserSettingsBaseViewModel : ViewModelBase
    {
        protected UserSettingsBaseViewModel(Action saveCallback)
        {
            SaveCallback = saveCallback;
        }

        protected Action SaveCallback { get; }
        protected void OnPropertyChanged([CallerMemberName] string memberName = "")
        {
            // CallerMemberName supplies the calling setter's name, so listeners see the right
            // property. Notification happens before the save.
            RaisePropertyChanged(memberName);
            SaveCallback?.Invoke();
        }
    }
}
