/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;
using RalsaZo.Atlas.CommonClient.Common.Controls.Window;

namespace RalsaZo.Atlas.CommonClient.Common.About
{
	public partial class AboutAtlasView : UserControl
	{
		public AboutAtlasView()
		{
			InitializeComponent();
		}
	}
}
