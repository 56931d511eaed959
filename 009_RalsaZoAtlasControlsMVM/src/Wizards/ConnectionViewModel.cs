/*
 * Represents one entry in the connection selector. An entry is either a reporting service or, when
 * built through CreateCache, the cache entry, which has no service and has IsService set to false.
 * Selecting an entry hands it back to the owning selector, which decides what happens next.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.Controls.MVM.Wizards
{
    public class ConnectionViewModel : ViewModelBase
    {
        public ConnectionViewModel(ConnectionSelectorViewModel callback, ServiceViewModel service)
        {
            Callback = callback;
            Service = service;
            IsService = true;
        }

        public ServiceViewModel          Service { get; set; }
        public bool                      IsService { get; set; }
        public bool                      IsSelected { get { return _isSelected; } set { Set(() => IsSelected, ref _isSelected, value); } }
        private bool                     _isSelected;
        private ConnectionSelectorViewModel Callback { get; set; }

        /// <summary>
        /// A fresh command is built on each read. Running it reports this entry to the selector
        /// that was passed in at construction.
        /// </summary>
        public RelayCommand              SelectCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Callback.OnSelectConnection(this);
                });
            }
        }

        public static ConnectionViewModel CreateCache(ConnectionSelectorViewModel callback)
        {
            return new ConnectionViewModel(callback, null) { IsService = false };
        }

    }
}
