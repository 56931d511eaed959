/*
 * Adapts report properties to the editor-tab interface and decides whether the row insert option
 * is shown: collapsed in any host other than Excel and visible in Excel.
 */
using System.Windows;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query.Presentation;

namespace RalsaZo.Atlas.Controls.MVM.QueryPropertiesEditor
{
	public class NewReportPropertiesViewModel : IQueryPropertiesEditorView
	{
        public NewReportPropertiesViewModel(NewReportProperties properties, IAtlasController atlas)
        {
	        Properties = properties;
	        Atlas = atlas;
        }

        public NewReportProperties Properties { get; }

        private IAtlasController Atlas { get; }

        IQueryProperties IQueryPropertiesEditorView.Properties => Properties;

        public Visibility IsRowInsertVisibility
        {
	        get
	        {
		        // With no controller or no add-in, as in the designer sample built with a null
		        // controller, the option stays visible.
		        if (Atlas is { AtlasAddIn: { } })
		        {
			        return Atlas.AtlasAddIn.HostApplicationType != HostAppType.Excel 
				        ? Visibility.Collapsed 
				        : Visibility.Visible;
		        }
		        
		        return Visibility.Visible;
	        }
        }

        public static NewReportPropertiesViewModel Sample => new NewReportPropertiesViewModel(NewReportProperties.Sample, null);
    }
}
