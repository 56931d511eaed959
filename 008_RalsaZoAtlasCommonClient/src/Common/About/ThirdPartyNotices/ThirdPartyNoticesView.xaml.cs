/*
 * Code-behind for the notices user control. The constructor only loads the XAML. Its DataContext
 * is set by ThirdPartyNoticesViewModel.Show.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalsaZo.Atlas.CommonClient.Common.About.ThirdPartyNotices
{
    /// <summary>
    /// Interaction logic for ThirdPartyNoticesView.xaml
    /// </summary>
    public partial class ThirdPartyNoticesView : UserControl
    {
        public ThirdPartyNoticesView()
        {
            InitializeComponent();
        }
    }
}
