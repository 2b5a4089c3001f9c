/*
 * Declares a source that raises each decoded video frame as an event.
 */
using System;
using Get.Front.DalmeNix.RtspViewer.RawFramesDecoding.DecodedFrames;

namespace Get.Front.DalmeNix.RtspViewer
{
    public interface IVideoSource
    {
        event EventHandler<IDecodedVideoFrame> FrameReceived;
    }
}
