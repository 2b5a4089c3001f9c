/*
 * Declares a decoded frame as the image it exposes.
 */
using System.Drawing;

namespace Get.Front.DalmeNix.RtspViewer.RawFramesDecoding.DecodedFrames
{
    public interface IDecodedVideoFrame
    {
        Image Image { get; }
    }
}
