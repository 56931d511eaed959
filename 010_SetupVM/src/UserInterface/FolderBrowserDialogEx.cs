using System;
using System.Windows.Forms;

namespace RalsaZo.Atlas.Common.UserInterface
{
    /// <summary>
    /// Folder picker over the sealed WinForms FolderBrowserDialog, with the options the setup sets.
    /// The standard dialog has no edit box, so ShowEditBox and ShowFullPathInEditBox are kept but not shown.
    /// </summary>
    public class FolderBrowserDialogEx
    {
        public string Description { get; set; }
        public bool ShowNewFolderButton { get; set; }
        public bool ShowEditBox { get; set; }
        public bool ShowFullPathInEditBox { get; set; }
        public string SelectedPath { get; set; }
        public Environment.SpecialFolder RootFolder { get; set; } = Environment.SpecialFolder.Desktop;

        public DialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog
                   {
                       Description = Description,
                       ShowNewFolderButton = ShowNewFolderButton,
                       RootFolder = RootFolder,
                       SelectedPath = SelectedPath
                   })
            {
                var result = dialog.ShowDialog();
                if (result == DialogResult.OK) SelectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }
}
