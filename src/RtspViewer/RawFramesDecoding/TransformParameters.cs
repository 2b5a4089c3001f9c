using System.Drawing;

namespace Get.Front.DalmeNix.RtspViewer.RawFramesDecoding
{
    /// <summary>
    /// The size that decoded frames are drawn at.
    /// </summary>
    public class TransformParameters
    {
        public TransformParameters(Size targetFrameSize)
        {
            TargetFrameSize = targetFrameSize;
        }

        public Size TargetFrameSize { get; }
    }
}
