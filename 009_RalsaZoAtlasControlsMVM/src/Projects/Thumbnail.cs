/*
 * Decodes a stored PNG image into a frozen bitmap frame and pairs it with the width and height
 * recorded on that image.
 */
namespace RalsaZo.Atlas.Controls.MVM.Projects
{
    using System.IO;
    using System.Windows.Media.Imaging;
    using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;

    public class Thumbnail
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public BitmapSource ImageSource { get; set; }

        public static Thumbnail Load(Image image)
        {
            // convert bitmapImage
            var stream = new MemoryStream(image.ImageData);
            // OnLoad decodes the pixels during construction, so the frame does not depend on the
            // stream afterwards; only the first frame is used.
            var decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat,
                                               BitmapCacheOption.OnLoad);
            var bitmapFrame = decoder.Frames[0];
            // Freezing makes the frame immutable so it can be used from threads other than the one
            // that decoded it.
            bitmapFrame.Freeze();

            // Width and Height come from the Image record, not from the decoded pixels, so they
            // can differ from the bitmap's real size.
            return new Thumbnail() { Width = image.Width, Height = image.Height, ImageSource = bitmapFrame };
        }
    }
}
