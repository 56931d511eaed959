/*
 * Holds shared view-model state for the add-in: host feature flags, licence permissions, the
 * selected query and user preferences. Call Initialize first, because it sets the host type that
 * RestrictAddInRibbon branches on and resets the permission flags. Call LoadLicense after
 * Initialize so its licence values are not overwritten. LoadUserSettings swaps the default
 * preferences for a view model whose edits call the save action passed to the constructor.
 */
using System;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM
{
    public class ApplicationState : ViewModelBase
    {
        public ApplicationState(Action<AtlasUserSettings> saveUserSettings)
        {
            // A null action becomes a no-op, so the save lambda built in LoadUserSettings can
            // always call it without a null check.
            SaveUserSettings = saveUserSettings ?? (a => { });
            // Default preferences have no save callback, so edits made before LoadUserSettings are
            // never saved.
            UserSettings = UserSettingsViewModel.Default();
        }

        private Action<AtlasUserSettings> SaveUserSettings { get; }
        public ApplicationStateChangedDelegate OnChanged { get; set; }


        private bool _isShowSystemNames;
        public bool IsShowSystemNames
        {
            get { return _isShowSystemNames; }
            // Set returns true only when the value actually changed, so OnChanged fires once per
            // real change and not on repeated writes.
            set { if (Set(() => IsShowSystemNames, ref _isShowSystemNames, value)) OnChanged?.Invoke(this); }
        }
        public bool IsManagedColumnSupported { get; set; }
        public bool IsBalanceStyleFormatOptions { get; set; }
        public bool IsOutputColumnFormatSupported { get; set; }
        public bool IsMatrixSideColumnFormatSupported { get; set; }
        public bool IsMatrixValueColumnFormatSupported { get; set; }
        public bool IsUseFormulaAddDrillDown { get; set; }

        public bool IsExcel { get; set; }
        public bool IsStyleInspectorChartsSupported { get; set; }
        public bool IsFormulaManualRefreshOptionsSupported { get; set; }
        public bool IsFormulaMetadataOptionsSupported { get; set; }
        public bool IsFormulaRefreshOnDocumentOpenOptionsSupported { get; set; }
        public bool IsReportRetainFullFormattingSupported { get; set; }
        private ClientQuery _queryInSelection;
        public ClientQuery QueryInSelection
        {
            get
            {
                return _queryInSelection;
            }

            set
            {
                Set(() => QueryInSelection, ref _queryInSelection, value);
                // Always raised, even if the value did not change, so bindings to IsQuerySelected
                // stay in step with the selection.
                RaisePropertyChanged(() => IsQuerySelected);
            }
        }
        public bool IsQuerySelected
        {
            get
            {
                return QueryInSelection != null;
            }
        }
        public FilterCriteriaState UnresolvedFilterState { get; set; }
        public bool IsSparkLineReportSupported { get; set;  }
        public bool CanCreateLookup { get; set; }
        public bool CanCreateField { get; set; }
        public bool CanCreateCache { get; set; }

        /// <summary>
        /// Only Initialize sets this; before that it holds the enum's default value.
        /// </summary>
        HostAppType HostAppType { get; set; }

        /// <summary>
        /// The second block of assignments runs after the first, so its values are the ones that
        /// remain. For example, IsOutputColumnFormatSupported ends false and
        /// IsManagedColumnSupported ends true.
        /// </summary>
        public void Initialize(HostAppType hostApplicationType)
        {
            HostAppType = hostApplicationType;
            IsOutputColumnFormatSupported = true;
            IsMatrixSideColumnFormatSupported = true;
            IsMatrixValueColumnFormatSupported = true;
            IsStyleInspectorChartsSupported = false;
            IsUseFormulaAddDrillDown = false;
            UnresolvedFilterState = FilterCriteriaState.Warning;
            IsSparkLineReportSupported = false;

            IsDeleteControlSupported = false;
            IsManagedColumnSupported = false;
            CanCreateLookup = true;
            CanCreateField = true;
            CanCreateCache = true;

            IsBalanceStyleFormatOptions = true;
            IsReportRetainFullFormattingSupported = false;

            IsExcel = true;
            IsManagedColumnSupported = true;
            IsFormulaManualRefreshOptionsSupported = false;
            IsFormulaRefreshOnDocumentOpenOptionsSupported = false;
            IsFormulaMetadataOptionsSupported = false;
            IsBalanceStyleFormatOptions = false;
            IsOutputColumnFormatSupported = false;
            IsReportRetainFullFormattingSupported = true;
            IsMatrixSideColumnFormatSupported = false;
            IsMatrixValueColumnFormatSupported = false;
            IsUseFormulaAddDrillDown = true;
            IsDeleteControlSupported = true;
        }

        public bool CanInteractWithContents { get; set; }
        public bool CanAddUpload { get; set;  }
        public bool IsDeleteControlSupported { get; set; }
        public bool IsUploadLicensed { get; set;  }

        public void RestrictAddInRibbon(IAddInRibbon ribbon)
        {
            // For an Excel host, RefreshFormulas is disabled and hidden. Any other host type hides
            // the native and UDF refresh buttons instead.
            if (HostAppType == HostAppType.Excel)
            {
                ribbon.RefreshFormulas.IsEnabled = false;
                ribbon.RefreshFormulas.IsVisible = false;
            }
            else
            {
                ribbon.RefreshFormulasNative.IsEnabled = false;
                ribbon.RefreshFormulasNative.IsVisible = false;

                ribbon.RefreshFormulasUdf.IsEnabled = false;
                ribbon.RefreshFormulasUdf.IsVisible = false;
            }
        }
        public void LoadLicense(LicTypeAccessVisibility capabilities, bool isUploadLicensed)
        {
            // A single designer flag decides three permissions. CanCreateCache here replaces the
            // value that Initialize set.
            var designer = capabilities.IsDesigner;
            CanCreateCache = designer;
            CanAddUpload = designer;
            CanInteractWithContents = designer;
            IsUploadLicensed = isUploadLicensed;
        }

        public delegate void ApplicationStateChangedDelegate(ApplicationState state);
        public static ApplicationState CreateSample()
        {
            return new ApplicationState(null);
        }

        public void LoadUserSettings(AtlasUserSettings userSettings)
        {
            // The lambda captures the same settings object that the view models edit, so saving it
            // persists their changes.
            UserSettings = new UserSettingsViewModel(userSettings, () => SaveUserSettings(userSettings));
        }

        private UserSettingsViewModel _userSettings;
        public UserSettingsViewModel UserSettings
        {
            get
            {
                return _userSettings;
            }
            set
            {
                Set(() => UserSettings, ref _userSettings, value);
            }
        }

        private bool _isDeveloperMode;
        public bool IsDeveloperMode
        {
            get
            {
                return _isDeveloperMode;
            }
            set
            {
                Set(() => IsDeveloperMode, ref _isDeveloperMode, value);
            }
        }
    }
}
