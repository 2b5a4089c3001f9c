/*
 * Starts ffmpeg on the camera's RTSP stream, then reads its standard output on a background
 * thread. It splits that output into JPEG frames at each end marker and raises FrameReceived once
 * per frame. ConnectionStatusChanged reports Connecting from Start, Connected at the first
 * complete frame and Disconnected when the output ends. Every event except Connecting is raised on
 * the reading thread, not on the caller's.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Get.Front.DalmeNix.RtspViewer.RawFramesReceiving
{
    /// <summary>
    /// Runs the ffmpeg that the snapshots use on the camera's stream and reads its output as JPEG
    /// frames.
    /// </summary>
    public class RawFramesSource : IRawFramesSource
    {
        private const string FfmpegPath = @"Plugins\Get.Front.Kitchen\ffmpeg.exe";
        private readonly StreamConfiguration _configuration;
        private Process _process;

        public RawFramesSource(StreamConfiguration configuration)
        {
            _configuration = configuration;
        }

        public event EventHandler<byte[]> FrameReceived;

        public event EventHandler<string> ConnectionStatusChanged;

        public void Start()
        {
            string url = $"rtsp://{_configuration.Username}:{_configuration.Password}@{_configuration.Address.Replace(@"rtsp://", "")}";
            // TCP becomes tcp, the form that ffmpeg takes for -rtsp_transport.
            string transport = _configuration.Protocol.ToString().ToLowerInvariant();
            // ffmpeg re-encodes the stream as MJPEG at quality 5 and writes the images back to
            // back to standard output (the final -), which ReadFrames then splits.
            _process = new Process
            {
                StartInfo = new ProcessStartInfo(FfmpegPath,
                    $@"-rtsp_transport {transport} -i ""{url.Replace("\"", "\\\"")}"" -f image2pipe -c:v mjpeg -q:v 5 -")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            _process.Start();
            ConnectionStatusChanged?.Invoke(this, "Connecting");
            // The stream is taken before the thread starts, so the thread keeps reading this
            // process's output even if _process is replaced later.
            var output = _process.StandardOutput.BaseStream;
            // Being a background thread, the reader does not keep the program running after the
            // program's foreground threads end.
            new Thread(() => ReadFrames(output)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            try
            {
                // If Start never ran, the ?. makes Stop do nothing. Killing ffmpeg closes its
                // output, so ReadFrames reaches the end of the stream.
                _process?.Kill();
            }
            catch (Exception e) when (e is InvalidOperationException || e is Win32Exception)
            {
                // ffmpeg has already exited.
            }
        }

        private void ReadFrames(Stream output)
        {
            // One buffer is reused for every frame: ToArray gives each handler its own copy, and
            // SetLength(0) then empties the buffer for the next frame.
            var frame = new MemoryStream();
            var connected = false;
            using (var reader = new BufferedStream(output))
            {
                int previous = -1, current;
                while ((current = reader.ReadByte()) != -1)
                {
                    // Every byte goes into the frame, the end marker too, so each frame handed out
                    // ends with FF D9.
                    frame.WriteByte((byte)current);
                    // A JPEG ends with the marker FF D9, which its coded data never holds.
                    if (previous == 0xFF && current == 0xD9)
                    {
                        if (!connected)
                        {
                            connected = true;
                            // Raised only once, just before the first frame is handed out.
                            ConnectionStatusChanged?.Invoke(this, "Connected");
                        }

                        FrameReceived?.Invoke(this, frame.ToArray());
                        frame.SetLength(0);
                    }

                    previous = current;
                }
            }

            // Raised when ffmpeg's output ends, whether ffmpeg exited or was killed. Any bytes
            // after the last end marker are dropped.
            ConnectionStatusChanged?.Invoke(this, "Disconnected");
        }
    }
}
