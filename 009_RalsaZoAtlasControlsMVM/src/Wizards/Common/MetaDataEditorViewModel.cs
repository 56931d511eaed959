/*
 * Lets the user fill the help text's external link by picking a file. The command opens the
 * controller's open-file dialog and, when a file is chosen, stores its full path in the wrapped
 * MetaDataViewModel. Any failure is shown through the controller's error message instead of
 * escaping the command.
 */
using System;
using System.IO;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Common
{
    /// <summary>
    /// Editor view model for <see cref="MetaData"/>
    /// </summary>
    public class MetaDataEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MetaDataEditorViewModel"/> class.
        /// </summary>
        /// <param name="atlas">The hosting atlas controller.</param>
        /// <param name="metaData">The meta data to be edited.</param>
        public MetaDataEditorViewModel(IAtlasController atlas, MetaDataViewModel metaData)
        {
            this.Atlas = atlas;
            this.MetaData = metaData;
        }

        /// <summary>
        /// Gets or sets the atlas.
        /// </summary>
        /// <value>The atlas.</value>
        IAtlasController Atlas { get; set; }

        /// <summary>
        /// Gets or sets the meta data.
        /// </summary>
        /// <value>The meta data.</value>
        public MetaDataViewModel MetaData { get; set; }

        /// <summary>
        /// Gets the pick external file command.
        /// </summary>
        /// <value>
        /// The pick external file command.
        /// </value>
        public RelayCommand PickExternalFileCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        try
                        {
                            FileInfo file = Atlas.View.ShowOpenDialog("Select a file", "All files (*.*)|*.*");

                            // A null result means no file was chosen, and the existing link is
                            // left as it is.
                            if (file != null)
                            {
                                // ExternalLink raises a change through Set, so a bound link view
                                // updates with the absolute path.
                                this.MetaData.ExternalLink = file.FullName;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The catch covers every exception from the dialog or the assignment,
                            // including a missing View or MetaData.
                            Atlas.ShowErrorMessage("Failed to pick file for external link", ex);
                        }
                    });
            }
        }
    }
}
