using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Get.Front.DalmeNix.Properties;
using Newtonsoft.Json;

namespace Get.Front.DalmeNix.ApiClient
{
    /// <summary>
    /// Reads the products from the iiko server's REST API.
    /// </summary>
    public class IikoApiClient
    {
        public static IikoApiClient Instance { get; } = new IikoApiClient();

        /// <summary>
        /// Signs in with the configured login and password and returns the server's products. Any
        /// failure to reach the server or to sign in throws ApplicationException with the cause
        /// as InnerException.
        /// </summary>
        public List<EntitiesResponse> GetEntitiesList()
        {
            var address = Settings.Default.IikoServerAddress.TrimEnd('/');
            try
            {
                using (var webClient = new WebClient { Encoding = Encoding.UTF8 })
                {
                    var key = webClient.DownloadString(
                        $"{address}/resto/api/auth?login={Uri.EscapeDataString(Settings.Default.IikoLogin)}&pass={Sha1(Settings.Default.IikoPassword)}").Trim();
                    var products = webClient.DownloadString($"{address}/resto/api/v2/entities/products/list?key={Uri.EscapeDataString(key)}");
                    return JsonConvert.DeserializeObject<List<EntitiesResponse>>(products);
                }
            }
            catch (Exception e)
            {
                throw new ApplicationException($"Не удалось получить продукты с сервера iiko {address}: {e.Message}", e);
            }
        }

        /// <summary>
        /// The server takes the password as the hex SHA-1 of its UTF-8 bytes.
        /// </summary>
        private static string Sha1(string password)
        {
            using (var sha1 = SHA1.Create())
            {
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("x2")));
            }
        }
    }
}
