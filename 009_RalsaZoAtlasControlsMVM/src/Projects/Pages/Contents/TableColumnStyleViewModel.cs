/*
 * Style of one table column: text style, background colour, width and sparkline settings. ToModel
 * flattens these into a TableColumnStyle with colour and width as strings, and FromModel parses
 * them back. When a stored value cannot be read, FromModel logs it and falls back to Auto width
 * and a transparent background. Clone copies a style by a round trip through the model.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using Telerik.Windows.Controls;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents
{
    public class TableColumnStyleViewModel : ViewModelNodeBase
    {
        private Color _background;
        private GridViewLength _width;

        public TableColumnStyleViewModel()
        {
            TextStyle = new TextStyleViewModel();
            SparklineStyle = new SparklineStyleViewModel();
        }

        public TextStyleViewModel TextStyle { get; set; }

        public Color Background
        {
            get
            {
                return _background;
            }
            set { Set(() => Background, ref _background, value); }
        }

        public TableColumnStyle ToModel()
        {
            // Width is written with the invariant culture, so FromModel can parse it back with the
            // same culture.
            var style = new TableColumnStyle
            {
                TextStyle = TextStyle.ToModel(),
                Background = Background.ToString(),
                Width = Width.ToString(CultureInfo.InvariantCulture)
            };
            
            // The sparkline settings are written into the same model object after the other
            // properties.
            SparklineStyle.BuildModel(style);
            
            return style;
        }

  
        public GridViewLength Width
        {
            get
            {
                return _width;
            }
            set { Set(() => Width, ref _width, value); }
        }

        public TableColumnStyleViewModel Clone()
        {
            // Only what ToModel stores survives the copy, and FromModel builds every nested view
            // model anew.
            return FromModel(ToModel());
        }

        public static TableColumnStyleViewModel FromModel(TableColumnStyle style)
        {
            // A column saved without a style gets a default one.
            if (style ==  null)
            {
                return new TableColumnStyleViewModel();
            }
            
            GridViewLength width;
            
            try
            {
                var o = new Telerik.Windows.Controls.GridView.GridViewLengthConverter().ConvertFromString(null, CultureInfo.InvariantCulture, style.Width);
            
                if (o != null)
                {
                    width = (GridViewLength)o;
                }
                else
                {
                    // A null converter result, like a parse failure below, gives Auto width.
                    width = GridViewLength.Auto;
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(string.Format("Failed to parse column width: '{0}'", style.Width), ex);
                width = GridViewLength.Auto;
            }

            // Stays transparent when the stored background is empty or cannot be parsed.
            var b = Colors.Transparent;

            if (! String.IsNullOrEmpty(style.Background))
            {
                try
                {
                    var o = ColorConverter.ConvertFromString((string)style.Background);
            
                    if (o != null)
                    {
                        b = (Color)o;
                    }
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(string.Format("Failed to parse column background colour: '{0}'", style.Background), ex);
                }
            }
            
            var m = new TableColumnStyleViewModel
            {
                TextStyle = TextStyleViewModel.FromModel(style.TextStyle),
                Width = width,
                Background = b
            };

            // Sparkline settings are read from the same stored style after the view model is
            // built.
            m.SparklineStyle.LoadModel(style);

            return m;
        }

        public SparklineStyleViewModel SparklineStyle
        {
            get;
            set;
        }
    }
}
