/*
 * Holds one rich-text content block for the page designer: the document text as a XAML string, a
 * selection style with border and background, and the interactive flag and last opened file name.
 * ToModel and FromModel convert to and from the stored RtfContent, where the text travels as
 * base64 of its UTF-16 bytes and the background as an invariant colour string. Focus is reported
 * upward as a selection message through Handle.
 */
using System;
using System.Windows.Media;
using RalsaZo.Atlas.Controls.MVM.Projects.Messages;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents
{
    /// <summary>
    /// a view model for rich text contents
    /// </summary>
    public class RtfContentViewModel : ContentViewModelBase
    {
        public RtfContentViewModel()
        {
            // SelectionStyle is created here so FromModel can set border and background on it
            // right after construction.
            SelectionStyle = new RtfTextStyleViewModel();
        }

        private string _lastOpenedFile;

        private string _rtf;

        private bool _isInteractive = true;

        /// <summary>
        /// Never returns null: an unset value reads as an empty string, so ToModel can always
        /// encode it.
        /// </summary>
        public string Xaml
        {
            get { return _rtf ?? string.Empty; }
            set
            {
                Set(() => Xaml, ref _rtf, value);
            }
        }

        public RtfTextStyleViewModel SelectionStyle { get; set; }

        public IRtfContentView RtfView { get; set; }

        public bool IsInteractive
        {
            get { return _isInteractive; }
            set { Set(() => IsInteractive, ref _isInteractive, value); }
        }

        public string LastOpenedFile
        {
            get { return _lastOpenedFile ?? string.Empty; }
            set { Set(() => LastOpenedFile, ref _lastOpenedFile, value); }
        }

        public RtfContent ToModel()
        {
            // UTF-16 bytes, then base64, which is the inverse of the decoding in FromModel.
            var b64 = Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(Xaml));

            var colorConverter = new ColorConverter();

            return new RtfContent
            {
                Title = Id,
                Content = b64,
                IsShowBorder = SelectionStyle.IsShowBorder,
                IsInteractive = IsInteractive,
                LastOpenedFile = LastOpenedFile,
                Background = colorConverter.ConvertToInvariantString(SelectionStyle.Background),
            };
        }

        public static RtfContentViewModel FromModel(RtfContent content)
        {
            var b64 = content.Content;

            string text;
            
            try
            {
                // A null stored value loads as empty text; content that is not valid base64 falls
                // through to the catch below and is used as the text unchanged.
                text = b64 == null ? "" : System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(b64));
            }
            catch
            {
                text = b64;
            }

            var vm = new RtfContentViewModel
            {
                Id = content.Title,
                Xaml = text,
                IsInteractive = content.IsInteractive,
                LastOpenedFile = content.LastOpenedFile,
            };
            
            vm.SelectionStyle.IsShowBorder = content.IsShowBorder;

            var colorConverter = new ColorConverter();
            
            // An empty background leaves the selection style's own default colour in place.
            if (!string.IsNullOrEmpty(content.Background))
            {
                var c = (Color)colorConverter.ConvertFromInvariantString(content.Background);
                vm.SelectionStyle.Background = c;
            }
            
            return vm;
        }
        
        public void GotFocus()
        {
            Handle(new ContentSelectionChangedMessage(this));
        }

        public void LoadContent(string content)
        {
            // Kept so that, if assigning the new document throws (for example from a
            // PropertyChanged handler), the failure is logged and the previous document is
            // restored.
            var originalXaml = Xaml;

            try
            {
                Xaml = content;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to load rtf", ex, AtlasEventLog.EventType.Error);

                Xaml = originalXaml;
            }
        }
    }
}
