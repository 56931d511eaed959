/*
 * Holds a wizard's help text (instructions, an external link and that link's label) for binding,
 * and copies it to and from a MetaData model. Load pulls the values in and UpdateModel writes them
 * back, and both ignore a null model. The getters turn nulls into empty strings, so a round trip
 * through this class always hands the model empty strings rather than nulls.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Common
{
    /// <summary>
    /// View model of <see cref="MetaData"/> class.
    /// </summary>
    public class MetaDataViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private string _externalLink;
        private string _instructions;
        /// <summary>
        /// Used twice: as the starting label of a new instance and as the fallback that
        /// DisplayExternalLinkLabel shows when the stored label is empty.
        /// </summary>
        private const string DEFAULT_EXTERNAL_LINK_LABEL =
            "Click for more information...";

        /// <summary>
        /// Gets or sets the instructions.
        /// </summary>
        /// <value>The instructions.</value>
        public string Instructions
        {
            get { return _instructions ?? string.Empty; }
            set { _instructions = value; }
        }

        /// <summary>
        /// Gets or sets the external link.
        /// </summary>
        /// <value>The external link.</value>
        public string ExternalLink
        {
            get { return _externalLink ?? string.Empty; }
            set { Set(() => ExternalLink, ref _externalLink, value); }
        }
        
        private string _externalLinkLabel = DEFAULT_EXTERNAL_LINK_LABEL;

        /// <summary>
        /// Gets or sets the external link label.
        /// </summary>
        /// <value>The external link label.</value>
        public string ExternalLinkLabel
        {
            get
            {
                // A blank or whitespace-only label reads as empty. For example "  " comes back as
                // "", which UpdateModel then writes to the model and DisplayExternalLinkLabel
                // replaces with the default text.
                if (string.IsNullOrWhiteSpace(_externalLinkLabel))
                {
                    return string.Empty;
                }

                return _externalLinkLabel;
            }
            set { Set(() => ExternalLinkLabel, ref _externalLinkLabel, value); }
        }

        /// <summary>
        /// Gets the external link label for display.
        /// </summary>
        /// <value>The label.</value>
        public string DisplayExternalLinkLabel
        {
            get
            {
                if (!string.IsNullOrEmpty(ExternalLinkLabel))
                {
                    return ExternalLinkLabel;
                }
                // Reached when the label is empty, for example after Load copied a null label from
                // the model.
                return DEFAULT_EXTERNAL_LINK_LABEL;
            }
        }

        /// <summary>
        /// Loads the specified meta data.
        /// </summary>
        /// <param name="metaData">The meta data.</param>
        public void Load(MetaData metaData)
        {
            if (metaData != null)
            {
                Instructions = metaData.Instructions;
                ExternalLink = metaData.ExternalLink;
                ExternalLinkLabel = metaData.ExternalLinkLabel;
            }
        }
        
        /// <summary>
        /// Updates the model.
        /// </summary>
        /// <param name="metaData">The meta data.</param>
        public void UpdateModel(MetaData metaData)
        {
            if (metaData != null)
            {
                metaData.Instructions = Instructions;
                metaData.ExternalLink = ExternalLink;
                metaData.ExternalLinkLabel = ExternalLinkLabel;
            }
        }
        
    }

}
