// Stand-in for the AForge camera library (AForge.Video, AForge.Video.DirectShow): a USB camera is
// a device, and this machine has none, so the list of video input devices is always empty.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace AForge.Video
{
    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }

        public Bitmap Frame { get; }
    }
}

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public string MonikerString { get; }
    }

    public class FilterInfoCollection : ReadOnlyCollection<FilterInfo>
    {
        public FilterInfoCollection(Guid category) : base(new List<FilterInfo>())
        {
        }
    }

    public class VideoCaptureDevice
    {
        public VideoCaptureDevice(string deviceMoniker)
        {
            Source = deviceMoniker;
        }

#pragma warning disable CS0067 // no device, so no frame is ever raised
        public event NewFrameEventHandler NewFrame;
#pragma warning restore CS0067

        public string Source { get; set; }

        public void Start()
        {
            throw new InvalidOperationException($"No capture device '{Source}' on this machine.");
        }

        public void SignalToStop()
        {
            // Start never runs a device here, so there is nothing to stop.
        }
    }
}
