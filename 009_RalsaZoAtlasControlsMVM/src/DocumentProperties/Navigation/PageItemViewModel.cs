/*
 * Holds one page node of the document navigation tree: its title, whether its tree node is
 * expanded, and the control entries listed under it. Title and IsExpanded go through the inherited
 * Set helper, so bound views are told when they change. Controls is a plain list with an
 * auto-property, so replacing it or adding to it after binding sends no notification to the view.
 */
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Controls.MVM.DocumentProperties.Navigation
{
    /// <summary>
    /// Class PageItemViewModel.
    /// </summary>
    /// <seealso cref="RalsaZo.Atlas.Controls.MVM.DocumentProperties.Navigation.ItemBaseViewModel" />
    /// /// <seealso cref="ItemBaseViewModel" />
    public class PageItemViewModel : ItemBaseViewModel
    {
        /// <summary>
        /// The title
        /// </summary>
        private string _title;
        /// <summary>
        /// The is expanded
        /// </summary>
        private bool _isExpanded;

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get => _title;
            set => Set(() => Title, ref _title, value);
        }

        /// <summary>
        /// Gets or sets the controls.
        /// </summary>
        /// <value>The controls.</value>
        public System.Collections.Generic.List<ControlEntryViewModel> Controls { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded.
        /// </summary>
        /// <value><c>true</c> if this instance is expanded; otherwise, <c>false</c>.</value>
        public bool IsExpanded
        {
            get => _isExpanded;
            set => Set(() => IsExpanded, ref _isExpanded, value);
        }
    }
}
