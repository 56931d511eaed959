/*
 * Text formatting shared by text blocks and table columns: colour, font, size, bold, italic,
 * underline, horizontal and vertical alignment, and wrapping. ToModel stores the colour and both
 * alignments as strings, and FromModel parses them back, so alignment text that does not parse
 * becomes the enum's first value. The font size and family setters ignore values that would leave
 * the style unusable.
 */
using System.Windows.Media;
using Telerik.Windows.Controls;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using TextAlignment = System.Windows.TextAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents
{
    public class TextStyleViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private Color _foreground = Colors.Black;

        private string _fontFamily = "Segoe UI";

        private double _fontSize = 12.0D;

        private bool _isBold;

        private bool _isItalic;

        private bool _isUnderline;

        /// <summary>
        /// Left unset, so it starts as the enum's first value, Left.
        /// </summary>
        private TextAlignment _textAlignment;

        private VerticalAlignment _verticalAlignment = VerticalAlignment.Center;

        private bool _isWrapText;

        public TextStyleViewModel()
        {
            // Only in the designer preview does the sample style show as bold.
            if (IsInDesignMode)
            {
                IsBold = true;
            }
        }

        public Color Foreground
        {
            get
            {
                return _foreground;
            }
            set { Set(() => Foreground, ref _foreground, value); }
        }

        public double FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                // Zero or negative sizes are ignored and the previous size stays, so a stored size
                // of 0 loads as 12.
                if (value > 0)
                {
                    Set(() => FontSize, ref _fontSize, value);
                }
            }
        }

        public bool IsWrapText
        {
            get
            {
                return _isWrapText;
            }
            set { Set(() => IsWrapText, ref _isWrapText, value); }
        }

        public bool IsBold
        {
            get { return _isBold; }
            set { Set(() => IsBold, ref _isBold, value); }
        }

        public bool IsItalic
        {
            get { return _isItalic; }
            set { Set(() => IsItalic, ref _isItalic, value); }
        }

        public bool IsUnderline
        {
            get { return _isUnderline; }
            set { Set(() => IsUnderline, ref _isUnderline, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return _textAlignment; }
            set { Set(() => TextAlignment, ref _textAlignment, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return _verticalAlignment; }
            set { Set(() => VerticalAlignment, ref _verticalAlignment, value); }
        }

        public string FontFamily
        {
            get
            {
                return _fontFamily;
            }
            set
            {
                // Null or empty names are ignored, so a block without a stored family keeps "Segoe
                // UI".
                if (!string.IsNullOrEmpty(value))
                {
                    Set(() => FontFamily, ref _fontFamily, value);
                }
            }
        }

        public TextStyle ToModel()
        {
            // Foreground is written in the colour's "#AARRGGBB" text form and the alignments as
            // enum names such as "Center". These are the forms FromModel reads back with
            // ColorConverter and Enum.TryParse.
            return new TextStyle
            {
                Foreground = Foreground.ToString(),
                FontSize = FontSize,
                IsBold= IsBold,
                IsItalic = IsItalic,
                IsUnderline = IsUnderline,
                TextAlignment = TextAlignment.ToString(),
                VerticalAlignment = VerticalAlignment.ToString(),
                FontFamily = FontFamily,
                IsWrapText = IsWrapText
            };        
        }

        public static TextStyleViewModel FromModel(TextStyle style)
        {
            if (style != null)
            {
                TextAlignment textAlignment;
                
                // If parsing fails, the alignment stays at its default, Left, without an error.
                System.Enum.TryParse(style.TextAlignment, out textAlignment);
                
                // An empty colour gives black; any other text is parsed and must be a colour the
                // converter knows.
                var foreground = string.IsNullOrEmpty(style.Foreground) ? Colors.Black : (Color)ColorConverter.ConvertFromString(style.Foreground);

                VerticalAlignment verticalAlignment;

                // A missing or unparsable value gives Top, the enum's first value, not the Center
                // that a new style starts with.
                System.Enum.TryParse(style.VerticalAlignment, out verticalAlignment);

                return new TextStyleViewModel
                       {
                           Foreground = foreground,
                           FontSize = style.FontSize,
                           IsBold = style.IsBold,
                           IsItalic = style.IsItalic,
                           IsUnderline = style.IsUnderline,
                           TextAlignment = textAlignment,
                           VerticalAlignment = verticalAlignment,
                           FontFamily = style.FontFamily,
                           IsWrapText = style.IsWrapText,
                       };
            }

            // A missing stored style yields the defaults: black Segoe UI at size 12, left-aligned
            // and vertically centred.
            return new TextStyleViewModel();
        }
    }
}
