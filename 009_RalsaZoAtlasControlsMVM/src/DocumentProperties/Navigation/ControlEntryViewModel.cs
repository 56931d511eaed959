/*
 * Wraps one control of the document for the navigation tree and turns user actions into calls on
 * the owning navigation view model. Every command and a true IsSelected forward to ParentHost,
 * which does the real renaming, deleting, navigating and selection handling, so ParentHost must be
 * non-null before any of them is used. Query, QueryType, ConnectionName and TableName are plain
 * auto-properties that the code creating the entry fills in. Unlike the flags and Description,
 * they raise no change notifications.
 */
using System.Windows;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Controls.MVM.DocumentProperties.Navigation
{
    /// <summary>
    /// Class ControlEntry.
    /// </summary>
    /// <seealso cref="RalsaZo.Atlas.Controls.MVM.DocumentProperties.Navigation.ItemBaseViewModel" />
    /// /// <seealso cref="ItemBaseViewModel" />
    public class ControlEntryViewModel : ItemBaseViewModel
    {
        /// <summary>
        /// The is in edit mode
        /// </summary>
        private bool _isInEditMode;

        /// <summary>
        /// The is selected
        /// </summary>
        private bool _isSelected;

        private bool _IsAtlasObject;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlEntryViewModel" /> class.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="parentHost">The parent host.</param>
        public ControlEntryViewModel(ControlEntry control, DocumentNavigationViewModel parentHost)
        {
            // Both references are assigned only here, since their setters are private, so an entry
            // stays tied to one control and one host for its whole life.
            ParentHost = parentHost;
            Control = control;
        }

        /// <summary>
        /// Raises a change notification through Set like the other flags, so a view can restyle
        /// entries for these objects when the flag is set after creation.
        /// </summary>
        public bool IsAtlasObject
        {
            get => _IsAtlasObject;
            set => Set(() => IsAtlasObject, ref _IsAtlasObject, value);
        }

        /// <summary>
        /// Gets the control.
        /// </summary>
        /// <value>The control.</value>
        public ControlEntry Control { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in edit mode.
        /// </summary>
        /// <value><c>true</c> if this instance is in edit mode; otherwise, <c>false</c>.</value>
        public bool IsInEditMode
        {
            get => _isInEditMode;
            set => Set(() => IsInEditMode, ref _isInEditMode, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get => _isSelected;

            set
            {
                // The flag is stored before the host is told, so IsSelected already reads true
                // inside OnSelectedControl. Only selecting is reported to the host; setting the
                // flag to false is stored without telling the host.
                Set(() => IsSelected, ref _isSelected, value);
                if (value) { ParentHost.OnSelectedControl(this); }
            }
        }

        /// <summary>
        /// Gets the navigate to command.
        /// </summary>
        /// <value>The navigate to command.</value>
        public RelayCommand NavigateToCommand
            => new RelayCommand(() => ParentHost.NavigateTo(this));

        /// <summary>
        /// Gets the parent host.
        /// </summary>
        /// <value>The parent host.</value>
        public DocumentNavigationViewModel ParentHost { get; private set; }

        /// <summary>
        /// Gets the set edit mode command.
        /// </summary>
        /// <value>The set edit mode command.</value>
        public RelayCommand SetEditModeCommand
            => new RelayCommand(() => IsInEditMode = true);

        /// <summary>
        /// Gets the set title command.
        /// </summary>
        /// <value>The set title command.</value>
        public RelayCommand<string> SetTitleCommand
            => new RelayCommand<string>(title => ParentHost.RenameControl(Control, title));

        /// <summary>
        /// Gets the delete command.
        /// </summary>
        /// <value>The delete command.</value>
        public RelayCommand DeleteCommand
            => new RelayCommand(() => ParentHost.DeleteControl(Control), () => ParentHost.Atlas.State.IsDeleteControlSupported);

        /// <summary>
        /// Each read of this property builds a fresh RelayCommand, as with the other commands here,
        /// so a binding keeps whichever instance it read first. The delete and its enabled check
        /// both receive this entry, while DeleteCommand passes only Control and asks the host's
        /// state whether deleting is supported.
        /// </summary>
        public RelayCommand DeleteQueryCommand
            => new RelayCommand(() => ParentHost.DeleteQuery(this), () => ParentHost.CanDeleteQuery(this));

        /// <summary>
        /// These strings and Query are not set by the constructor and stay null until the code that
        /// builds the entry assigns them.
        /// </summary>
        public string QueryType { get; set; }
        public string ConnectionName { get; set; }
        public string TableName { get; set; }

        
        public ClientQuery Query { get; set; }

       
        /// <summary>
        /// The _description
        /// </summary>
        private string _description;

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get => _description;
            set => Set(() => Description, ref _description, value);
        }
    }
}
