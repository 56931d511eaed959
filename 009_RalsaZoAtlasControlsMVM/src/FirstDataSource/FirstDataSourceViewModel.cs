/*
 * Holds the application state and the connection name entered for a first data source, and can
 * build a sample from sample application state.
 */
using GalaSoft.MvvmLight;

namespace RalsaZo.Atlas.Controls.MVM.FirstDataSource
{
    public class FirstDataSourceViewModel : ViewModelBase
    {
        public FirstDataSourceViewModel(ApplicationState state)
        {
            State = state;
        }
        public ApplicationState State { get; }

        public string _connectionName;
        public string ConnectionName {
            get { return _connectionName; }
            // The change notice is raised on every assignment, even of the same value.
            set { _connectionName = value;
                RaisePropertyChanged(() => ConnectionName);
            }
        }

        public static FirstDataSourceViewModel Sample
        {
            get { return new FirstDataSourceViewModel(ApplicationState.CreateSample()); }
        }
    }
}
