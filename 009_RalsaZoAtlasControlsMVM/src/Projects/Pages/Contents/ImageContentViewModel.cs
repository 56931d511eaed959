/*
 * Holds image content as a frozen bitmap, along with its stretch and alignment settings and the
 * source file name. Bytes are decoded on construction or through Load. A decode failure leaves no
 * image and sets an error message, which also drives HasError. FromModel reads enum settings from
 * their stored names with fallbacks, and ToModel re-encodes the current bitmap as PNG bytes, or
 * keeps the bytes last loaded when there is no bitmap or encoding fails.
 */
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Contracts;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Projects.Messages;
using System.IO;
using System.Windows.Media.Imaging;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents
{

    public class ImageContentViewModel : ContentViewModelBase
    {
        private BitmapImage _imageSource;
        private byte[] _data;

        public BitmapImage ImageSource
        {
            get => _imageSource;
            set => Set(() => ImageSource, ref _imageSource, value);
        }

        /// <summary>
        /// These defaults match the fallbacks used in FromModel, so new content and content with
        /// unreadable stored settings look the same.
        /// </summary>
        private Stretch _stretch = Stretch.Uniform;
        private HorizontalAlignment _horizontalAlignment = HorizontalAlignment.Stretch;
        private VerticalAlignment _verticalAlignment = VerticalAlignment.Stretch;

        public ImageContentViewModel(byte[] data)
        {
            Load(data);
        }


        private void Load(byte[] data)
        {
            _data = data;

            try
            {
                // The error is cleared first, so a successful reload removes an earlier failure
                // message.
                ErrorMessage = string.Empty;

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // EndInit decodes from the stream. Freeze makes the bitmap read-only so it can be
                // used from other threads. Null data makes the MemoryStream constructor throw, and
                // that lands in the catch below.
                bitmapImage.StreamSource = new MemoryStream(data);
                bitmapImage.EndInit();
                bitmapImage.Freeze();

                ImageSource = bitmapImage;
            }
            catch
            {
                ImageSource = null;
                ErrorMessage = "Failed to load image";
            }
        }

        private string _errorMessage;
        private string _sourceFileName;

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                Set(() => ErrorMessage, ref _errorMessage, value);
                // HasError is computed from ErrorMessage, so its change is raised here.
                RaisePropertyChanged(() => HasError);
            }
        }

        public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

        public string SourceFileName
        {
            get => _sourceFileName;
            set => Set(() => SourceFileName, ref _sourceFileName, value);
        }

        public void Load(string file, byte[] data)
        {
            Load(data);

            // The file name is recorded even when decoding failed.
            SourceFileName = file;
        }

        public static ImageContentViewModel FromModel(ImageContent content)
        {
            var data = content.ImageData;

            // Stored values are enum names. "UniformToFill" parses to that value, while null or an
            // unknown string falls back to Uniform. The alignments use Stretch as their fallback.
            if (!System.Enum.TryParse(content.Stretch, out Stretch stretch))
            {
                stretch = Stretch.Uniform;
            }

            if (!System.Enum.TryParse(content.HorizontalAlignment, out HorizontalAlignment horizontalAlignment))
            {
                horizontalAlignment = HorizontalAlignment.Stretch;
            }

            if (!System.Enum.TryParse(content.VerticalAlignment, out VerticalAlignment verticalAlignment))
            {
                verticalAlignment = VerticalAlignment.Stretch;
            }

            return new ImageContentViewModel(data)
            {
                Stretch = stretch,
                SourceFileName = content.SourceFileName,
                HorizontalAlignment = horizontalAlignment,
                VerticalAlignment = verticalAlignment
            };
        }

        public void GotFocused()
        {
            // Reports that this content was selected, using the message path provided by the base
            // class.
            Handle(new ContentSelectionChangedMessage(this));
        }

        public ImageContent ToModel()
        {
            byte[] data;

            try
            {
                // The bitmap is re-encoded as PNG whatever its original format was. If ImageSource
                // is null or encoding fails, the bytes last loaded are stored as ImageData while the
                // other settings are still saved.
                var encoder = new PngBitmapEncoder();

                var frame = BitmapFrame.Create(ImageSource);
                encoder.Frames.Add(frame);

                var ms = new MemoryStream();
                encoder.Save(ms);

                data = ms.ToArray();
            }
            catch
            {
                data = _data;
            }

            return new ImageContent
            {
                ImageData = data,
                Stretch = Stretch.ToString(),
                SourceFileName = SourceFileName,
                HorizontalAlignment = HorizontalAlignment.ToString(),
                VerticalAlignment = VerticalAlignment.ToString()
            };
        }

        public Stretch Stretch
        {
            get => _stretch;
            set => Set(() => Stretch, ref _stretch, value);
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get => _horizontalAlignment;
            set => Set(() => HorizontalAlignment, ref _horizontalAlignment, value);
        }

        public VerticalAlignment VerticalAlignment
        {
            get => _verticalAlignment;
            set => Set(() => VerticalAlignment, ref _verticalAlignment, value);
        }
    }
}
