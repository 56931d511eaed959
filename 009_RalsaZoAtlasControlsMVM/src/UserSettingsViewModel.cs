/*
 * Wraps user settings for binding, and the nested Excel settings view model shares its save
 * callback.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.CommonClient;
using System;

namespace RalsaZo.Atlas.Controls.MVM
{
    public class UserSettingsViewModel : UserSettingsBaseViewModel
    {
        public bool IsDefault { get; set; }
        public UserSettingsViewModel(AtlasUserSettings userSettings, Action saveCallback) :
            base(saveCallback)
        {
            Settings = userSettings;
            // Passing the same callback means Excel preference edits save the whole settings
            // object. A null userSettings throws here.
            Excel = new ExcelUserSettingsViewModel(userSettings.Excel, SaveCallback);
        }

        private ExcelUserSettingsViewModel _excel;

        public ExcelUserSettingsViewModel Excel
        {
            get { return _excel; }
            set
            {
                Set(() => Excel, ref _excel, value);
            }
        }

        private AtlasUserSettings Settings { get; set; }
        public static UserSettingsViewModel Default()
        {
            // The null callback means OnPropertyChanged skips saving for default settings.
            return new UserSettingsViewModel(new AtlasUserSettings(), null) { IsDefault = true };
        }

        public bool IsDefaultDrillDownEnabled
        {
            get
            {
                // An unset value counts as enabled.
                return Settings.IsDefaultDrillDownEnabled ?? true;
            }
            set
            {
                // This writes and saves on every set, even when the value is unchanged.
                Settings.IsDefaultDrillDownEnabled = value;
                OnPropertyChanged();
            }
        }
    }
}
