/*
 * Lets the user pick the install folder and shows space figures for it. Everything is read from
 * and written to the shared Setup object. Browsing opens a folder dialog at the last chosen folder
 * and asks before accepting an existing folder that is not empty. The choice is stored through
 * DestinationFolder, which writes Setup and raises change notices for the bound view.
 */
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.UserInterface;
using Setup_M;
using System;
using System.IO;
using System.Windows.Forms;

namespace Setup_VM.Install
{
    public class DestinationPageViewModel : WizardPageViewModelBase
    {
        string _folderName;

        Setup Setup { get; set; }
        public RelayCommand BrowseForFolderCommand { get; private set; }

        public DestinationPageViewModel(Setup setup) : base(null)
        {
            Setup = setup;

            // The command can always execute; browsing has no precondition.
            BrowseForFolderCommand = new RelayCommand(() => BrowseForFolder(), () => true);
        }

        void BrowseForFolder()
        {

            // _folderName is null until the first pick, and Directory.Exists returns false for
            // null, so the first dialog opens at Constant.DestinationFolder; a folder removed
            // since it was picked falls back the same way.
            _folderName = Directory.Exists(_folderName) ? _folderName : Constant.DestinationFolder;

            var dlg = new FolderBrowserDialogEx
            {
                Description = "Select a folder where to install Atlas:",
                ShowNewFolderButton = true,
                ShowEditBox = true,
                SelectedPath = _folderName,
                ShowFullPathInEditBox = false,
                RootFolder = Environment.SpecialFolder.MyComputer,
            };

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                if (Directory.Exists(dlg.SelectedPath))
                {
                    // An existing folder with any subfolder or file needs confirmation, and No is
                    // the default button. A path that does not exist is accepted without asking.
                    if (!Directory.GetDirectories(dlg.SelectedPath).Length.Equals(0) ||
                        !Directory.GetFiles(dlg.SelectedPath).Length.Equals(0))
                    {
                        if (MessageBox.Show("Are you sure you want to install into '" + dlg.SelectedPath + "'? \n\r '" + dlg.SelectedPath + "' already contains files or directories which may not be compatible with Atlas,",
                            "Atlas Setup",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question,
                            MessageBoxDefaultButton.Button2).Equals(DialogResult.Yes))
                        {
                            FolderSet(dlg.SelectedPath);
                        }
                    }
                    else
                    {
                        FolderSet(dlg.SelectedPath);
                    }
                }
                else
                {
                    FolderSet(dlg.SelectedPath);
                }
            }
        }

        void FolderSet(string folderName)
        {
            _folderName = folderName;

            DestinationFolder = _folderName;
        }

        public override string DisplayName => Labels.Destination;

        public DestinationPageViewModel ViewModel => this;

        public string DestinationFolder
        {
            get => Setup.DestinationFolder;
            set
            {
                Setup.DestinationFolder = value;
                RaisePropertyChanged(nameof(DestinationFolder));
                // SpaceAvailable is re-raised because it is read from Setup, whose destination has
                // just changed.
                RaisePropertyChanged(nameof(SpaceAvailable));
            }
        }

        public string SpaceAvailable => Mb(Setup.SpaceAvailable);

        string Mb(long space)
        {
            // Integer division by 1,000,000 truncates, and the format adds group separators with
            // at least one digit: 1,234,567,890 gives "1,234", and anything below 1,000,000 gives
            // "0".
            return (space / 1000000).ToString("###,###,###,###,###,###,##0");
        }

        public string SpaceRequired => Mb(Setup.SpaceRequired);

        public string SpaceRemaining => Mb(Setup.SpaceRemaining);
    }
}
