/*
 * Formatting state for the rich-text editor's selection: bullet, numbering and border flags and a
 * background colour. It also exposes commands that forward image, hyperlink, indent and bookmark
 * actions to the IRtfContentView assigned to RtfView.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents
{
    public class RtfTextStyleViewModel : TextStyleViewModel
    {
        private System.Windows.Media.Color _background;
        private bool _isBullet;
        private bool _isNumbered;
        private bool _isShowBorder;

        public bool IsBullet
        {
            get { return _isBullet; }
            set { Set(() => IsBullet, ref _isBullet, value); }
        }

        public bool IsNumbered
        {
            get { return _isNumbered; }
            set { Set(() => IsNumbered, ref _isNumbered, value); }
        }

        public IRtfContentView RtfView { get; set; }

        public RelayCommand InsertImageCommand
        {
            get
            {
                // A new command object is built on every read, and it can execute only while
                // RtfView is set.
                return new RelayCommand(() =>
                                        {
                                            RtfView.InsertImage();
                                        }, () =>
                                           {
                                               return RtfView != null;
                                           });
            }
        }

        public ICommand InsertHyperlinkCommand
        {
            get
            {
                // With no view attached, the binding gets no command.
                if (RtfView == null)
                {
                    return null;
                }
                return RtfView.InsertHyperlinkCommand;
            }
        }

        public bool IsShowBorder
        {
            get { return _isShowBorder; }
            set { Set(() => IsShowBorder, ref _isShowBorder, value); }
        }

        public RelayCommand IndentCommand
        {
            get
            {
                // Same pattern as InsertImageCommand: the view's own Indent runs, enabled only
                // while RtfView is set.
                return new RelayCommand(() => RtfView.Indent(), () => RtfView != null);
            }
        }
        
        public RelayCommand UnindentCommand
        {
            get
            {
                return new RelayCommand(() => RtfView.Unindent(), () => RtfView != null);                
            }
        }

        /// <summary>
        /// Copied to and from the stored background colour string by RtfContentViewModel.
        /// </summary>
        public System.Windows.Media.Color Background
        {
            get { return _background; }
            set { Set(() => Background, ref _background, value); }
        }

        public ICommand InsertBookmarkCommand
        {
            get
            {
                // Hands out the view's bookmark-managing command as it is, so RtfView has to be
                // set before this is read.
                return RtfView.ManageBookmarksCommand;
            }
        }
    }
}
