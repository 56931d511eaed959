/*
 * Fixed English texts for the setup wizard, held as static strings that view models hand to
 * bindings. Most are literals. Several are built once, at type initialization, from the company
 * name in ProductInfo and from Version, which is derived from AtlasVersion.Current and cached on
 * first read. Static initializers run top to bottom, so every composed string is fixed when the
 * class is first touched and does not follow later changes to its parts.
 */
using System;
using static RalsaZo.Atlas.Common.PCL.Constants;
using RalsaZo.Atlas.Common.PCL;

namespace Setup_VM
{
    public static class Labels
    {
		#region Private Properties
		
        /// <summary>
        /// Cache for Version; null means not yet computed. Its initializer sits above every field
        /// that reads Version, so it has already run when those initializers call the getter and
        /// cannot wipe the cached value.
        /// </summary>
        internal static string _version { get; set; } = null;

        internal static string Version
        {
            get
            {
                // ReSharper disable once ConvertIfStatementToNullCoalescingAssignment
                if (_version == null)
                    _version = AtlasVersion.Current.Major + "." + AtlasVersion.Current.Minor +
                               AtlasVersion.Current.Config;
                return _version;
            }
        }
        #endregion
        
        #region Fields

        internal static readonly string AtlasTitle = "Jet Uploader";
        
        
        internal static readonly string Back = "Back";
        internal static readonly string Cancel = "Cancel";
        internal static readonly string Close = "Close";
        internal static readonly string Destination = "Destination Folder";
        internal static readonly string Finish = "Finish";
        internal static readonly string Finished = "Completed";


        internal static readonly string InstallCaption0 = "Install";
        internal static readonly string InstallCaption1 = "Click the 'Install' button below to Install Jet Uploader:";
        internal static readonly string Install = "Install";
        internal static readonly string InstallProgress = "Install in progress - please wait ...";

        internal static readonly string InstallWelcomePageLine0 =
            "Welcome to the " + ProductInfo.CompanyName + " wizard";

        /// <summary>
        /// Reading Version here triggers its first computation during type initialization of
        /// Labels, so AtlasVersion.Current must be usable by then.
        /// </summary>
        internal static readonly string InstallWelcomePageLine1 = "for Jet Uploader " + Version + " Setup";

        internal static readonly string InstallWelcomePageLine2 = "The " + ProductInfo.CompanyName +
                                                                  " wizard will install Jet Uploader " + Version +
                                                                  " on this computer.";

        internal static readonly string LaunchAMSMessage = "Open Jet Uploader Management Studio";

        internal static readonly string License = "License";
        internal static readonly string LicenseAccept = "I have read and agree to the terms of this End User License Agreement.";
        internal static readonly string LicenseAcceptDirectionsLabel = "To continue, you must agree to the terms of this End User License Agreement. Please scroll and read all text before agreeing.";
        internal static readonly string LicenseAcceptButton = "Accept";
        internal static readonly string LicenseAcceptToolTip = "Read the agreement to the end to enable license acceptance";

        internal static readonly string Next = "Next";

        internal static readonly string ReadMe = "Read Me";

        /// <summary>
        /// These four lines are exposed one-to-one as InstallCaption0–3 by
        /// RestartRequiredPageViewModel.
        /// </summary>
        internal static readonly string RestartRequiredCaption0 = "Update and restart required.";
        internal static readonly string RestartRequiredCaption1 = "Your system has had a previous version of Jet Uploader installed";
        internal static readonly string RestartRequiredCaption2 = "and will require some settings be updated and the system";
        internal static readonly string RestartRequiredCaption3 = "restarted before this version of Jet Uploader can be installed.";
        internal static readonly string RestartRequired = "Restart";
        internal static readonly string UpdateRestart = "Update and Restart";


        internal static readonly string RunningTasks = "Running Tasks";
        internal static readonly string RunningTasksCaption0 = "These Jet Uploader tasks are currently running and will be stopped.";
        internal static readonly string RunningTasksCaption1 = "Click the 'Next' button below to stop these Jet Uploader processes.";
        internal static readonly string SetupType = "Setup Type";

        /// <summary>
        /// Relies on AtlasTitle being declared above it. Static initializers run in textual order,
        /// so if this line moved above AtlasTitle the title would be built from a null and end with
        /// " - ".
        /// </summary>
        internal static readonly string Title = ProductInfo.CompanyName + " - " + AtlasTitle;

        internal static readonly string Uninstall = "Uninstall";
        internal static readonly string UninstallCaption0 = "Uninstall previous version";
        internal static readonly string UninstallCaption1 = "Click the 'Next' button below to Uninstall your current version of Jet Uploader:";

        internal static readonly string UninstallProgress = "Uninstall in progress - please wait ...";

        internal static readonly string UninstallRemoveSettings = "Remove Settings";
        internal static readonly string UninstallRemoveSettingsToolTip = "Remove settings will remove remove your licenses and settings";

        internal static readonly string UninstallWelcomePageLine0 =
            "Welcome to the " + ProductInfo.CompanyName + " wizard";

        internal static readonly string UninstallWelcomePageLine1 =
            "Your current version of Jet Uploader will need to be uninstalled before installing Atlas " + Version + ".";

        internal static readonly string UninstallWelcomePageLine2 =
            "Your license and settings will be preserved during the update process.";

        internal static readonly string UninstallWelcomePageLine2RemoveSettings =
            "Your license and settings will NOT be preserved during the update process.";

        internal static readonly string ViewLogMessage = "View installation log";

        internal static readonly string ViewReadMeMessage = "View ReadMe pdf";
        internal static readonly string Welcome = "Welcome";
        #endregion

        /// <summary>
        /// Unlike the fields above, these three are public and not readonly, so any code can
        /// replace them after initialization. Their initial values are still composed once from
        /// CompanyName and Version.
        /// </summary>
        public static string FinishedPageLine0 =
            "The " + ProductInfo.CompanyName+ " wizard";

        public static string FinishedPageLine1 = "for Jet Uploader " + Version + " Setup";

        public static string FinishedPageLine2 = "has completed the install Jet Uploader " +
                                                Version + " on this computer.";
    }
}
