/*
 * Exposes Excel formula preferences for binding, writing each change straight into the wrapped
 * settings object and saving through the shared callback.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient;
using System;

namespace RalsaZo.Atlas.Controls.MVM
{
    public class ExcelUserSettingsViewModel : UserSettingsBaseViewModel
    {
        public ExcelUserSettingsViewModel(ExcelUserSettings settings, Action saveCallback) : base(saveCallback)
        {
            Settings = settings;
        }

        private ExcelUserSettings Settings { get; }

        public FormulaInsertMethod DefaultFormulaInsertMethod
        {
            get
            {
                return Settings.DefaultFormulaInsertMethod;
            }
            set
            {
                // Comparing first means notification and saving happen only on a real change.
                if (Settings.DefaultFormulaInsertMethod != value)
                {
                    Settings.DefaultFormulaInsertMethod = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool DefaultFormulaIsMultiThreaded
        {
            get
            {
                return Settings.DefaultFormulaIsMultiThreaded;
            }
            set
            {
                // As with the insert method, an unchanged value neither notifies nor triggers a
                // save.
                if (Settings.DefaultFormulaIsMultiThreaded != value)
                {
                    Settings.DefaultFormulaIsMultiThreaded = value;
                    OnPropertyChanged();
                }
            }
        }
    }
}
