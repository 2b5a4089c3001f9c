/*
 * Checks connectivity on a repeating timer by sending an HTTP request to the configured address.
 * The result counts as available only when an HTTP 200 OK comes back. Every failed check adds an
 * error message on the front screen. SetTimer creates and starts the timer, and StopTimer disposes
 * it.
 */
using System.Net;
using System.Timers;
using Resto.Front.Api;

namespace Get.Front.DalmeNix
{
    public static class CheckInternetConnectionTimer
    {

        private static Timer _checkConnectionTimer;
        private static bool _isInternetAvailable;

        public static void SetTimer(double interval)
        {
            _checkConnectionTimer = new Timer(interval);
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the check runs off
            // the UI thread.
            _checkConnectionTimer.Elapsed += (s, e) => CheckInternetConnection();
            // AutoReset makes the check repeat every interval until the timer is disposed.
            _checkConnectionTimer.AutoReset = true;
            _checkConnectionTimer.Enabled = true;

        }

        public static void StopTimer()
        {
            _checkConnectionTimer?.Dispose();
        }

        private static void CheckInternetConnection()
        {
            try
            {
                var webRequest = WebRequest.Create(Properties.Settings.Default.CheckConnectionAddress);
                // HttpWebRequest.GetResponse throws WebException for error statuses and network
                // failures, and that exception lands in the catch block below.
                var response = (HttpWebResponse)webRequest.GetResponse();
                if (HttpStatusCode.OK == response.StatusCode)
                {
                    response.Close();
                    _isInternetAvailable = true;

                }
                else
                {
                    response.Close();
                    _isInternetAvailable = false;

                }
            }
            catch (WebException)
            {
                _isInternetAvailable = false;
            }

            // This runs after both branches and the catch block, so every failed check shows the
            // message again, once per interval.
            if (!_isInternetAvailable)
            {
                PluginContext.Operations.AddErrorMessage("Соединение с интернетом потеряно, плагин временно остановлен!", "VeltetecPlugin");
            }
        }
    }
}
