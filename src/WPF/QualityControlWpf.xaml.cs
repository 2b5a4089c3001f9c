/*
 * Shows a live camera picture beside a dish name and weight, and on the photo button grabs one
 * image, sends it as base64 with the plugin's shared request to an API, and shows the outcome in a
 * notification. Settings.Default.IsRtspProtocol chooses the path everywhere. When it is false, a
 * DirectShow capture device's frames become the BitmapImage shown, and that image is encoded to
 * PNG for the photo. When it is true, RawFramesSource and RealtimeVideoSource feed decoded frames
 * into one reused Bitmap, and the photo comes from an external ffmpeg run. Start and Stop attach
 * and detach the stream's event handlers together, guarded by Started.
 */
using AForge.Video.DirectShow;
using BeOpen.Front.UI;
using Get.Front.DalmeNix.ApiClients;
using Get.Front.DalmeNix.Dtos;
using Get.Front.DalmeNix.Properties;
using Get.Front.DalmeNix.RtspViewer;
using Get.Front.DalmeNix.RtspViewer.Extensions;
using Get.Front.DalmeNix.RtspViewer.RawFramesDecoding.DecodedFrames;
using Get.Front.DalmeNix.RtspViewer.RawFramesReceiving;
using Resto.Front.Api;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
namespace Get.Front.DalmeNix.WPF
{
    /// <summary>
    /// Логика взаимодействия для QualityControlWpf.xaml
    /// </summary>
    public partial class QualityControlWpf : Window
    {
        /// <summary>
        /// Static, so it is shared by every window instance and replaced by each notification
        /// shown.
        /// </summary>
        private static NotificationWndow Dialog { get; set; }

        FilterInfoCollection videoDevices;
        VideoCaptureDevice videoSource;
        /// <summary>
        /// Latest frame from the capture device; the photo button encodes whatever is here when
        /// clicked.
        /// </summary>
        BitmapImage bitmapImage;
         
        /// <summary>
        /// Counts decoded RTSP frames since the last Start; Stop resets it to zero.
        /// </summary>
        public long FramesReceived { get; private set; }
        public bool Started { get; private set; }
        public string ConnectionStatus { get; set; } = "Disconnect";

        private IRawFramesSource _rawFramesSource;
        private IVideoSource _videoSource;
        /// <summary>
        /// Created once per Start at the image control's size; each frame is drawn into this same
        /// bitmap.
        /// </summary>
        private System.Drawing.Bitmap _bitmap;
        /// <summary>
        /// Captured in the constructor so that frame events can run their drawing on the window's
        /// own thread.
        /// </summary>
        private Dispatcher _dispatcher;
        private RtspViewer.RawFramesDecoding.TransformParameters _transformParameters;
        private DateTime _startTime;

        public QualityControlWpf(string entityName, string weight)
        {
            InitializeComponent();
            // Must be set before ShowVideo, which can start frames arriving at once.
            _dispatcher = Dispatcher.CurrentDispatcher;

            if (!Settings.Default.ShowWpfClose)
            {
                closeWindow.Visibility = Visibility.Collapsed;
            }

            labelEntity.Text = entityName;
            labelWeigh.Content = weight;
            // Video starts during construction; any failure is only logged and the window still
            // opens.
            ShowVideo();
        }

        /// <summary>
        /// Make a photo from camera
        /// </summary>        
        private void btnMakePhoto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string base64Img = string.Empty;
                if (Settings.Default.IsRtspProtocol)
                {
                    string ffmpegPath = @"Plugins\Get.Front.Kitchen\ffmpeg.exe";
                    string login = Settings.Default.RTSPLOGIN;
                    string password = Settings.Default.RTSPPASSWORD;
                    string url = Settings.Default.RSTPCAMURL.Replace(@"rtsp://", "");
                    string fullUrl = $"rtsp://{login}:{password}@{url}";
                    // Escapes double quotes so the URL stays a single quoted ffmpeg argument.
                    string quotedUrl = fullUrl.Replace("\"", "\\\"");

                    using (Process process = new Process())
                    {
                        process.StartInfo.FileName = ffmpegPath;

                        // A new name in the temp folder, so File.Exists below holds only if ffmpeg
                        // wrote the frame. The extension also tells ffmpeg to write a JPEG.
                        string tempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpeg");

                        // The ffmpeg options read the stream over TCP, keep only keyframes (the
                        // comma is escaped inside the filter), scale to 1280 pixels wide with the
                        // height following the aspect ratio, write one frame at high JPEG quality
                        // and stop.
                        process.StartInfo.Arguments = $@"-rtsp_transport tcp -i ""{quotedUrl}"" -vf ""select=eq(pict_type\,I),scale=1280:-1"" -vframes 1 -q:v 2 ""{tempPath}""";

                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.CreateNoWindow = false;
                        process.Start();
                        // The window waits for ffmpeg at most 10 seconds; a stream that doesn't
                        // answer by then gives no photo.
                        if (!process.WaitForExit(10000))
                        {
                            process.Kill();
                        }

                        // Whether the file exists is the only success test; on failure base64Img
                        // stays empty and the check below reports it.
                        if (File.Exists(tempPath))
                        {
                            byte[] newImage = File.ReadAllBytes(tempPath);
                            File.Delete(tempPath);
                            base64Img = Convert.ToBase64String(newImage);
                        }
                        else
                        {
                            PluginContext.Log.Info("Failed to get a screenshot of camera");
                        }
                    }
                }
                else
                {
                    videoSource.Source = null;
                    byte[] array;
                    // Encodes the last displayed frame; if no frame has arrived yet, bitmapImage
                    // is null, BitmapFrame.Create throws and the outer catch leaves the window
                    // open.
                    using (MemoryStream outStream = new MemoryStream())
                    {
                        BitmapEncoder enc = new PngBitmapEncoder();
                        enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                        enc.Save(outStream);
                        array = outStream.ToArray();
                    }

                    base64Img = Convert.ToBase64String(array);
                    // Only the first 20 characters are logged; Math.Min keeps Substring in range
                    // for shorter strings, including the empty one.
                    PluginContext.Log.Info($"Get base64 image {base64Img.Substring(0, Math.Min(20, base64Img.Length))}");
                    videoSource.SignalToStop();
                }

                PluginContext.Log.Info($"Get base64 image {base64Img.Substring(0, Math.Min(20, base64Img.Length))}");

                // Empty here means neither capture path produced an image, so nothing is sent.
                if (string.IsNullOrEmpty(base64Img))
                {
                    PluginContext.Log.Error("Error when trying to convert base64image!");

                    PluginContext.Operations.AddErrorMessage(
                        "Не удалось сделать фото или его конвертировать!" +
                        "Пожалуйста обратитесь в службу технической поддержки", "DalmeNix");
                }
                else
                {
                    try
                    {
                        // The image is attached to the plugin-wide request object, so it is sent
                        // with the fields already set there.
                        DalmeNixPlugin.RequestObj.Base64Img = base64Img;

                        RequestObj requestObj = DalmeNixPlugin.RequestObj;

                        // Reading Result blocks the window's thread until the API call finishes;
                        // the value is compared as an HTTP status code.
                        var responseResult = ApiClients.ApiClient.Instance.SendData(requestObj).Result;

                        PluginContext.Log.Info($"Get result from api client: {responseResult}");

                        // 200 and 201 both count as success and put the kitchen item's GUID into
                        // the plugin's sent-items collection; 504 and 404 get their own messages,
                        // and any other code is shown to the user.
                        switch (responseResult)
                        {
                            case (int)HttpStatusCode.OK:
                                DalmeNixPlugin.SendedKitchenItems.Add(requestObj.KitchenItemGuid);
                                PluginContext.Log.Info($"Adding kithen item: {requestObj.KitchenItemGuid} in cache!");
                                ShowNotification("Данные успешно отправлены на сервер!");
                                break;
                            case (int)HttpStatusCode.Created:
                                DalmeNixPlugin.SendedKitchenItems.Add(requestObj.KitchenItemGuid);
                                PluginContext.Log.Info($"Adding kithen item: {requestObj.KitchenItemGuid} in cache!");
                                ShowNotification("Данные успешно отправлены на сервер!");
                                break;
                            case (int)HttpStatusCode.GatewayTimeout:
                                ShowNotification("Не удалось отправить данные на сервер, пожалуйста повторите отправку позже!");
                                break;
                            case (int)HttpStatusCode.NotFound:
                                ShowNotification("Не удалось отправить данные на сервер, проверьте доступ в интернет!");
                                break;
                            default:
                                ShowNotification($"Не удалось отправить данные на сервер, код ошибки: {responseResult}!");
                                break;
                        }

                    }
                    catch (Exception ex)
                    {
                        // A send failure is only logged; the window still closes below.
                        PluginContext.Log.Error(ex.Message);
                    }
                }

                // Reached after any send attempt or empty image; an exception caught by the outer
                // catch skips it, leaving the window open.
                Close();
                Stop();
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Error when trying to get photo!\n{ex}");
            }
        }

        private void ShowVideo()
        {
            try
            {
                if (!Settings.Default.IsRtspProtocol)
                {
                    videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                    // Uses the first video input found; with none, the index throws and the
                    // exception is logged, leaving the picture empty.
                    videoSource = new VideoCaptureDevice(videoDevices[0].MonikerString);

                    videoSource.NewFrame += (s, e) =>
                    {
                        // Each frame is saved as BMP and copied into a new stream for a fresh
                        // BitmapImage, all on the window's thread because the image control
                        // belongs to it.
                        Dispatcher.Invoke(() =>
                        {
                            MemoryStream ms = new MemoryStream();
                            e.Frame.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                            bitmapImage = new BitmapImage();
                            bitmapImage.BeginInit();
                            bitmapImage.StreamSource = new MemoryStream(ms.ToArray());
                            bitmapImage.EndInit();
                            showVideo.Source = bitmapImage;
                        });
                    };
                    videoSource.Start();
                }
                else
                {
                    GetAnImageFromStream();
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message);
            }
        }

        private void btn_CloseWindow_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // videoSource is null in RTSP mode, hence the null-conditional call.
            videoSource?.SignalToStop();
            Stop();
        }

        private void ShowNotification(string message)
        {
            // ShowDialog blocks until the user closes it; Topmost with no owner keeps the notice
            // visible after this window has closed.
            UiDispatcher.DispatcherCallback(() =>
            {
                Dialog = new NotificationWndow(message) { AllowsTransparency = true };
                Dialog.Owner = null;
                Dialog.Topmost = true;
                Dialog.ShowDialog();
            });
        }

        /// <summary>
        /// Get an image form rtsp stream.
        /// </summary>
        private void GetAnImageFromStream()
        {
            // The configuration's constructor takes the address and credentials from the stored
            // settings.
            var streamConfiguration = new StreamConfiguration();
            InitialiseStream(streamConfiguration);
            Start();
        }

        private void InitialiseStream(StreamConfiguration config)
        {
            // Stops any running stream first so its handlers are detached before the fields are
            // replaced.
            Stop();

            _rawFramesSource = new RawFramesSource(config);
            _videoSource = new RealtimeVideoSource(_rawFramesSource);
        }

        public void Stop()
        {
            // Does nothing unless started, so calling it twice or before Start is harmless;
            // handlers are removed so a later Start does not subscribe twice.
            if (Started && _rawFramesSource != null)
            {
                Started = false;
                _rawFramesSource.Stop();
                _rawFramesSource.ConnectionStatusChanged -= RawFramesSource_OnConnectionStatusChanged;
                _videoSource.FrameReceived -= VideoSource_FrameReceived;
                ConnectionStatus = "Disconnected";
                FramesReceived = 0;
            }
        }

        private void Start()
        {
            if (!Started && _rawFramesSource != null)
            {
                Started = true;
                _rawFramesSource.ConnectionStatusChanged += RawFramesSource_OnConnectionStatusChanged;
                _videoSource.FrameReceived += VideoSource_FrameReceived;
                // The control's size fixes the bitmap's size, and the transform parameters
                // computed from it are reused for every frame.
                _bitmap = new System.Drawing.Bitmap((int)showVideo.Width, (int)showVideo.Height);
                _transformParameters = _bitmap.GetTransformParameters();
                // Handlers are attached before the source starts so early status changes and
                // frames are not missed.
                _rawFramesSource.Start();
                _startTime = DateTime.UtcNow;
            }
        }

        private void VideoSource_FrameReceived(object sender, IDecodedVideoFrame frame)
        {
            // Counted on the calling thread, before drawing is handed to the window.
            FramesReceived++;

            // Invoke at Send priority runs the drawing ahead of other queued work and makes the
            // caller wait until the frame is shown, so frames are drawn one at a time.
            _dispatcher.Invoke(() =>
            {
                _bitmap.UpdateBitmap(frame, _transformParameters);
                showVideo.Source = _bitmap.ConvertToImage();
            }, DispatcherPriority.Send);
        }

        private void RawFramesSource_OnConnectionStatusChanged(object sender, string status)
        {
            // Only stored; nothing shown reads it back.
            ConnectionStatus = status;
        }
    }
}
