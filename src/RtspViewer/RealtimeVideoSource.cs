using System;
using System.Drawing;
using System.IO;
using Get.Front.DalmeNix.RtspViewer.RawFramesDecoding.DecodedFrames;
using Get.Front.DalmeNix.RtspViewer.RawFramesReceiving;

namespace Get.Front.DalmeNix.RtspViewer
{
    /// <summary>
    /// Decodes the raw frames of a source as they arrive; each decoded frame lives until its
    /// handlers return.
    /// </summary>
    public class RealtimeVideoSource : IVideoSource
    {
        public RealtimeVideoSource(IRawFramesSource rawFramesSource)
        {
            rawFramesSource.FrameReceived += OnRawFrameReceived;
        }

        public event EventHandler<IDecodedVideoFrame> FrameReceived;

        private void OnRawFrameReceived(object sender, byte[] rawFrame)
        {
            using (var stream = new MemoryStream(rawFrame))
            using (var image = new Bitmap(stream))
            {
                FrameReceived?.Invoke(this, new DecodedVideoFrame(image));
            }
        }
    }
}
