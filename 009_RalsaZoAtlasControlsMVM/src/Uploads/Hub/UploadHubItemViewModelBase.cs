/*
 * Base for hub list entries that holds the title, selection and rename state. Each command passes
 * the item itself to the IUploadHubItemCallback, which performs the delete, inspect, run, copy,
 * preview or rename. Design commands are enabled only when the callback allows designing uploads.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Hub
{
    public abstract class UploadHubItemViewModelBase : ViewModelBase
    {
        private bool _isSelected;
        private bool _isRenaming;

        protected UploadHubItemViewModelBase(IUploadHubItemCallback callback)
        {
            Callback = callback;
        }


        public IUploadHubItemCallback Callback { get; set; }

        /// <summary>
        /// Returns false when there is no callback, so sample items built without one get their
        /// design commands disabled instead of throwing.
        /// </summary>
        private bool CallbackCanDesignUpload()
        {
            return Callback?.CanDesignUpload ?? false;
        }

        public RelayCommand DeleteQueryCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    Callback.Delete(this);
                }, CallbackCanDesignUpload);
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                this.Set(() => IsSelected, ref _isSelected, value);
            }
        }

        public RelayCommand ShowInspectorCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    Callback.Inspect(this);
                }, CallbackCanDesignUpload);
            }
        }

        /// <summary>
        /// Runtime and preview have no can-execute check, so they stay enabled even when designing
        /// uploads is not allowed.
        /// </summary>
        public RelayCommand ShowRuntimeCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    Callback.Runtime(this);
                });
            }
        }

        public RelayCommand CopyCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    Callback.CopySnippet(this);
                }, CallbackCanDesignUpload);
            }
        }

        /// <summary>
        /// Returns the callback's shared paste command rather than one made per item.
        /// </summary>
        public RelayCommand PasteCommand
        {
            get { return Callback?.PasteSnippetCommand; }
        }

        public RelayCommand PreviewCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    Callback.PreviewTemplate(this);
                });
            }
        }

        public string Title { get; set; }
        public bool IsRenaming
        {
            get
            {
                return _isRenaming;
            }
            set
            {
                this.Set(() => IsRenaming, ref _isRenaming, value);
            }
        }

        /// <summary>
        /// Only switches the item into rename mode; the new title is submitted through
        /// RenameTitleCommand.
        /// </summary>
        public RelayCommand BeginRenameCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    IsRenaming = true;
                }, CallbackCanDesignUpload);
            }
        }

        /// <summary>
        /// Can execute only when designing is allowed and the entered title is non-empty and
        /// differs from the current one. The comparison is case-sensitive, so with Title "Sales"
        /// the entry "Sales" is rejected and "sales" is accepted. Title and IsRenaming are not
        /// changed here.
        /// </summary>
        public RelayCommand<string> RenameTitleCommand
        {
            get
            {
                return new RelayCommand<string>(delegate (string title)
                {
                    Callback.Rename(this, title);
                }, delegate (string title)
                {
                    return (CallbackCanDesignUpload() && !string.IsNullOrEmpty(title) && !Title.Equals(title));
                });
            }
        }
    }
}
