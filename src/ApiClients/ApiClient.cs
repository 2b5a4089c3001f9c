using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Get.Front.DalmeNix.Dtos;
using Get.Front.DalmeNix.Properties;
using Newtonsoft.Json;

namespace Get.Front.DalmeNix.ApiClients
{
    /// <summary>
    /// Sends weighing records to the quality-control server.
    /// </summary>
    public class ApiClient
    {
        private static readonly HttpClient HttpClient = new HttpClient();

        public static ApiClient Instance { get; } = new ApiClient();

        /// <summary>
        /// Posts the record as JSON and returns the HTTP status code: 404 where the server can't be
        /// reached and 504 where the request times out. The window waits on Result on its own
        /// thread, so the send never resumes on the caller's context.
        /// </summary>
        public async Task<int> SendData(RequestObj requestObj)
        {
            try
            {
                using (var content = new StringContent(JsonConvert.SerializeObject(requestObj), Encoding.UTF8, "application/json"))
                using (var response = await HttpClient.PostAsync(Settings.Default.QualityControlServerAddress, content).ConfigureAwait(false))
                {
                    return (int)response.StatusCode;
                }
            }
            catch (HttpRequestException)
            {
                return (int)HttpStatusCode.NotFound;
            }
            catch (TaskCanceledException)
            {
                return (int)HttpStatusCode.GatewayTimeout;
            }
        }
    }
}
