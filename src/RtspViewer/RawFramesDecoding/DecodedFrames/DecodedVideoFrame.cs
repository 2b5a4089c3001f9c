/*
 * Wraps a decoded image as a frame; the frame holds that same image object, not a copy.
 */
using System.Drawing;

namespace Get.Front.DalmeNix.RtspViewer.RawFramesDecoding.DecodedFrames
{
    public class DecodedVideoFrame : IDecodedVideoFrame
    {
        public DecodedVideoFrame(Image image)
        {
            Image = image;
        }

        public Image Image { get; }
    }
}
