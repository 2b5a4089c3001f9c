namespace Get.Front.DalmeNix.RtspViewer
{
    /// <summary>
    /// The RTSP transport, given to ffmpeg as -rtsp_transport.
    /// </summary>
    public enum ConnectionType
    {
        TCP
    }
}
