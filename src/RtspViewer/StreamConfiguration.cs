/*
 * Holds the RTSP stream's address, login, password and transport, which the constructor fills from
 * the stored settings, with TCP as the protocol.
 */
using Get.Front.DalmeNix.Properties;

namespace Get.Front.DalmeNix.RtspViewer
{
    public class StreamConfiguration
    {
        public string Address { get; set; }

        public ConnectionType Protocol { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public StreamConfiguration()
        {
            Address = Settings.Default.RSTPCAMURL;
            Username = Settings.Default.RTSPLOGIN;
            Password = Settings.Default.RTSPPASSWORD;
            Protocol = ConnectionType.TCP;
        }
    }
}
