/*
 * Top-level view model for the setup window: it supplies the two title strings from Labels and
 * reports whether a product is already installed by asking the injected Setup model on every read.
 */
using GalaSoft.MvvmLight;
using Setup_M;

namespace Setup_VM
{
    public class MainViewModel : ViewModelBase
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel(Setup setup)
        {
            Setup = setup;
        }
        #endregion
		
		#region Properties

        public string AtlasTitle => Labels.AtlasTitle;
        public string Title => Labels.Title;
        private Setup Setup { get; }
        #endregion
		
		#region Methods
		public bool IsCurrentlyInstalled => Setup.IsCurrentlyInstalled;
		#endregion

    }
}
