using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Controls.MVM.Wizards
{
    public class ConnectionSelectorViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once in the constructor and may be null, as it is in Sample.
        /// </summary>
        public Action<ServiceViewModel> SelectConnectionCallback { get; private set; }

        private ConnectionViewModel _selectedConnection;

        public ConnectionSelectorViewModel(IAtlasController atlas,
            Action<ServiceViewModel> selectConnection,
            Func<List<ServiceViewModel>> getServices,
            string connectionName)
        {
            this.SelectConnectionCallback = selectConnection;
            Atlas = atlas;
            OtherDataSources = new List<ConnectionViewModel>();
            // OtherDataSources is always empty at this point, so the visibility starts Collapsed.
            // It is not updated if the list is replaced later.
            OtherDataSourceVisibility = OtherDataSources.Any() ? Visibility.Visible : Visibility.Collapsed;

            if (getServices != null) Services = getServices().Select(s => new ConnectionViewModel(this, s)).ToList();
            else Services = new List<ConnectionViewModel>();

            // Select initial connection
            if (!string.IsNullOrEmpty(connectionName))
            {
                SelectedConnection =
                    Services.FirstOrDefault(service => service.Service.EqualsConnection(connectionName))
                    ?? Services.FirstOrDefault();
            }
        }

        public Visibility OtherDataSourceVisibility { get; set; }
        public IAtlasController Atlas { get; set; }
        /// <summary>
        /// Must be set before a non-service entry is chosen, because SelectConnection calls it
        /// without a null check.
        /// </summary>
        public Action<ServiceViewModel> SelectCacheCallback { get; set; }
        public bool IsCacheSupported { get; set; }

        public List<ConnectionViewModel> Services { get; set; }

        public List<ConnectionViewModel> OtherDataSources { get; set; }

        /// <summary>
        /// A new command is built on every get, and it can execute only while a connection is
        /// selected.
        /// </summary>
        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(() => OnSelectConnection(SelectedConnection),
                    () => SelectedConnection != null);
            }
        }

        /// <summary>
        /// Builds one wrapper per DataPlatform value. The name passed to the constructor selects
        /// nothing, because Services is still empty there and is replaced afterwards. Any exception
        /// is rethrown as a plain Exception whose message holds the original's full text.
        /// </summary>
        public static ConnectionSelectorViewModel Sample
        {
            get
            {
                try
                {
                    var vm = new ConnectionSelectorViewModel(null, null, null, "Ax2012");
                    var services = Enum.GetValues(typeof(DataPlatform))
                        .OfType<DataPlatform>()
                        .Select((DataPlatform plat) => ServiceBaseViewModel.CreateServiceSample(plat, plat.ToString()))
                        .Where(s => s != null)
                        .Select(s => new ConnectionViewModel(vm, s)).ToList();
                    vm.Services = services;
                    return vm;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Clears IsSelected on the previous item before assigning and sets it on the new one
        /// afterwards, so at most one wrapper is flagged. Assigning null only clears the flag.
        /// </summary>
        public ConnectionViewModel SelectedConnection
        {
            get { return _selectedConnection; }
            set
            {
                if (_selectedConnection != null)
                {
                    _selectedConnection.IsSelected = false;
                }

                Set(() => SelectedConnection, ref _selectedConnection, value);
                if (_selectedConnection != null)
                {
                    _selectedConnection.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Any exception, including one caused by a null connection or callback, is shown through
        /// Atlas.View rather than propagated.
        /// </summary>
        public void OnSelectConnection(ConnectionViewModel connection)
        {
            try
            {
                SelectConnection(connection);
            }
            catch (Exception ex)
            {
                this.Atlas.View.ShowErrorMessage("Failed to select connection", ex);
            }
        }

        /// <summary>
        /// Service entries go to the service callback. Other entries go to the cache callback with
        /// the first service's model, so Services must not be empty.
        /// </summary>
        private void SelectConnection(ConnectionViewModel connection)
        {
            if (connection.IsService)
            {
                SelectConnectionCallback(connection.Service);
            }
            else
            {
                SelectCacheCallback(Services.First().Service);
            }
        }
    }
}
