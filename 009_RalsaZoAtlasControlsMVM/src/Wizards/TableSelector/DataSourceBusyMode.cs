/*
 * What the table picker shows while it looks a table up on the server (DataSourcePaneState.Busy).
 */
using GalaSoft.MvvmLight;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.TableSelector
{
    public class DataSourceBusyMode : ViewModelBase
    {
    }
}
