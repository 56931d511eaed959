using System.Collections.Generic;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient
{
    /// <summary>
    /// We'd like to keep track of the state of the AI (Administration Interface), but there isn't actually an AI object to
    /// attach the data to. So, we'll create our own object to do this. This object will probably be easier for tracking state,
    /// because it will allow us to persist changes if necessary.
    /// </summary>
    public class AIState
    {
        /// <summary>
        /// Is the apply changes button enabled?
        /// </summary>
        public bool IsButtonsEnabled { get { return _isButtonsEnabled; } set {} }

        /// <summary>
        /// The public setter of IsButtonsEnabled discards its value, so this field stays true
        /// unless code inside the class changes it.
        /// </summary>
        private bool _isButtonsEnabled = true;

        private HostAppType _hostAppType;

        /// <summary>
        /// The type of Atlas instance the AI is currently connected to.
        /// </summary>
        public HostAppType HostAppType
        {
            get { return _hostAppType; }
            set { _hostAppType = value; }
        }

        private List<string> _styles = new List<string>();
        /// <summary>
        /// A list of avaliable styles the user can select from.
        /// </summary>
        public List<string> Styles
        {
            get { return _styles; }
            // The assigned list is sorted in place, so the caller's own list is reordered too.
            // Assigning null throws here.
            set { _styles = value;
                _styles.Sort();
            }
        }

        public int OfficeVersion { get; set; }

        /// <summary>
        /// True only when OfficeVersion is exactly 15; the default of 0 and every other version
        /// return false.
        /// </summary>
        public bool IsOffice15()
        {
            return this.OfficeVersion.Equals(15);
        }
    }
}
