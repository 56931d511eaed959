/*
 * Settings for a sparkline drawn in a table column: chart type, line colour, optional negative and
 * last point markers with their colours, and an axis flag. BuildModel writes them into a
 * TableColumnStyle and LoadModel reads them back. Each optional colour is stored as an invariant
 * colour string, and an unset colour as an empty string.
 */
using System.Windows.Media;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents
{
    public class SparklineStyleViewModel : ViewModelBase
    {
        private SparkLineType _type;
        private Color? _color;
        /// <summary>
        /// Starts true for a fresh column, but LoadModel overwrites it with the stored value.
        /// </summary>
        private bool _negativePoint = true;
        private Color? _negativeColor;
        private Color? _lastColor;
        private bool _lastPoint;
        private bool _showAxis;

        public SparkLineType Type
        {
            get { return _type; }
            set { Set(() => Type, ref _type, value); }
        }

        public Color? Color
        {
            get { return _color; }
            set { Set(() => Color, ref _color, value); }
        }

        public bool NegativePoint
        {
            get { return _negativePoint; }
            set { Set(() => NegativePoint, ref _negativePoint, value); }
        }

        public Color? NegativeColor
        {
            get { return _negativeColor; }
            set { Set(() => NegativeColor, ref _negativeColor, value); }
        }

        public Color? LastColor
        {
            get { return _lastColor; }
            set { Set(() => LastColor, ref _lastColor, value); }
        }

        public bool LastPoint
        {
            get { return _lastPoint; }
            set { Set(() => LastPoint, ref _lastPoint, value); }
        }

        public bool ShowAxis
        {
            get { return _showAxis; }
            set { Set(() => ShowAxis, ref _showAxis, value); }
        }

        public void BuildModel(TableColumnStyle model)
        {
            // A new SparklineStyle replaces any existing one on the model, so no stale values from
            // an earlier save survive.
            var sparklineStyle = new SparklineStyle();
            model.SparklineStyle = sparklineStyle;

            sparklineStyle.Type = Type;

            var colorConverter = new ColorConverter();
            // A null colour is written as "", which toColorFromInvariant turns back into null on
            // load.
            sparklineStyle.Color = Color.HasValue ? colorConverter.ConvertToInvariantString(Color) : "";
            sparklineStyle.LastPoint = LastPoint;
            sparklineStyle.LastColor = LastColor.HasValue ? colorConverter.ConvertToInvariantString(LastColor) : "";
            sparklineStyle.NegativePoint = NegativePoint;
            sparklineStyle.NegativeColor = NegativeColor.HasValue ? colorConverter.ConvertToInvariantString(NegativeColor) : "";
            sparklineStyle.ShowAxis = ShowAxis;
        }

        public void LoadModel(TableColumnStyle model)
        {
            // A model without sparkline settings loads the defaults of a new SparklineStyle
            // instead of failing.
            var sparklineStyle = model.SparklineStyle ?? new SparklineStyle();

            //get the type
            Type = sparklineStyle.Type;

            // Null or empty strings map to no colour; any other string must be a colour the
            // converter accepts, for example "#FFFF0000" gives opaque red.
            Color? toColorFromInvariant(string color)
            {
                if (!string.IsNullOrEmpty(color))
                {
                    return (Color) new ColorConverter().ConvertFromInvariantString(color);
                }
                
                return null;
            }

            Color = toColorFromInvariant(sparklineStyle.Color);

            LastPoint = sparklineStyle.LastPoint;
            LastColor = toColorFromInvariant(sparklineStyle.LastColor);

            NegativePoint = sparklineStyle.NegativePoint;
            NegativeColor = toColorFromInvariant(sparklineStyle.NegativeColor);
            
            ShowAxis = sparklineStyle.ShowAxis;
        }
    }
}
