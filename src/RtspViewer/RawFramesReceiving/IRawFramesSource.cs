using System;

namespace Get.Front.DalmeNix.RtspViewer.RawFramesReceiving
{
    public interface IRawFramesSource
    {
        /// <summary>
        /// One encoded frame of the stream.
        /// </summary>
        event EventHandler<byte[]> FrameReceived;

        event EventHandler<string> ConnectionStatusChanged;

        void Start();

        void Stop();
    }
}
