/*
 * View model for a plain text content block: the text, a border flag and a text style, converted
 * to and from the stored TextContent. Edits to Text are announced up the node tree as a
 * ContentValueChangedMessage, and focus as a selection message.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents
{
    public class TextContentViewModel : ContentViewModelBase
    {
        private string _text;

        private bool _isShowBorder;

        /// <summary>
        /// Starts with a default style, so a new block can be saved before any style is chosen.
        /// </summary>
        private TextStyleViewModel _style = new TextStyleViewModel();

        public TextContentViewModel()
        {

        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // A message goes out only when the value actually changes; setting the same text
                // again sends nothing.
                if (SetText(value))
                {
                    Handle(new Messages.ContentValueChangedMessage(this));
                }
            }
        }

        /// <summary>
        /// Sets the text and raises PropertyChanged without the content-changed message.
        /// </summary>
        private bool SetText(string value)
        {
            return Set(() => Text, ref _text, value);
        }

        public TextStyleViewModel Style
        {
            get { return _style; }
            set { Set(() => Style, ref _style, value); }
        }

        public static TextContentViewModel FromModel(TextContent text)
        {
            var vm = new TextContentViewModel
            {
                Id = text.Title,
                IsShowBorder = text.IsShowBorder,
                Style = TextStyleViewModel.FromModel(text.Style)
            };

            // Goes through SetText so that loading a stored block does not report an edit.
            vm.SetText(text.Text);

            return vm;
        }

        public TextContent ToModel()
        {
            var text = new TextContent
            {
                Title = Id,
                Text = Text,
                IsShowBorder = IsShowBorder,
                Style = Style.ToModel()                
            };

            return text;
        }

        public bool IsShowBorder
        {
            get { return _isShowBorder; }
            set { Set(() => IsShowBorder, ref _isShowBorder, value); }
        }

        public void GotFocused()
        {
            Handle(new Messages.ContentSelectionChangedMessage(this));
        }
    }
}
