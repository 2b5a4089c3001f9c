/*
 * Carries decoded camera frames to WPF. A frame is drawn into a GDI+ bitmap at the size held in
 * TransformParameters, and the bitmap is then copied into a frozen WPF image.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Get.Front.DalmeNix.RtspViewer.RawFramesDecoding;
using Get.Front.DalmeNix.RtspViewer.RawFramesDecoding.DecodedFrames;

namespace Get.Front.DalmeNix.RtspViewer.Extensions
{
    public static class BitmapExtensions
    {
        public static TransformParameters GetTransformParameters(this Bitmap bitmap)
        {
            // The target is the bitmap's whole size, so UpdateBitmap with these parameters fills
            // the whole bitmap.
            return new TransformParameters(bitmap.Size);
        }

        /// <summary>
        /// Draws the frame into the bitmap, scaled to the parameters' size.
        /// </summary>
        public static void UpdateBitmap(this Bitmap bitmap, IDecodedVideoFrame frame, TransformParameters parameters)
        {
            using (var graphics = Graphics.FromImage(bitmap))
            {
                // DrawImage scales the frame to fit the rectangle, so a 1920×1080 frame drawn at
                // 640×360 is shrunk by three on each side.
                graphics.DrawImage(frame.Image, new Rectangle(Point.Empty, parameters.TargetFrameSize));
            }
        }

        /// <summary>
        /// A frozen copy of the bitmap for the window's Image control.
        /// </summary>
        public static ImageSource ConvertToImage(this Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Bmp);
                stream.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad makes EndInit read the whole stream, so the image keeps its pixels after
                // the using block disposes the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                // A frozen image can be used on a thread other than the one that made it.
                image.Freeze();
                return image;
            }
        }
    }
}
