using System;
using System.IO;
using Get.Front.DalmeNix;
using Get.Front.DalmeNix.ApiClients;
using Get.Front.DalmeNix.Dtos;
using Get.Front.DalmeNix.Properties;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class SendDataTests
    {
        [Fact]
        public void RecordWithPhotoIsKeptByServer()
        {
            var front = Stand.StartFront();
            var item = Stand.Item(Stand.Borscht);
            // The order is published while the plug-in is alive, and the test then uses the static
            // RequestObj that the plug-in leaves behind.
            using (new DalmeNixPlugin())
            {
                front.Publish(Stand.Order(item));
            }

            DalmeNixPlugin.RequestObj.Base64Img = Convert.ToBase64String(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });

            Assert.Equal(201, ApiClient.Instance.SendData(DalmeNixPlugin.RequestObj).Result);
            var kept = JObject.Parse(File.ReadAllText(Path.Combine(Stand.Records, item.Id + ".json")));
            Assert.Equal("Борщ", (string)kept["DishName"]);
            Assert.Equal(0.5, (double)kept["CurrentWeight"]);
            Assert.Equal(DalmeNixPlugin.RequestObj.Base64Img, (string)kept["Base64Img"]);
        }

        [Fact]
        public void UnreachableServerAnswers404()
        {
            Settings.Default["QualityControlServerAddress"] = "http://127.0.0.1:1/";
            try
            {
                Assert.Equal(404, ApiClient.Instance.SendData(new RequestObj()).Result);
            }
            finally
            {
                Settings.Default.Reload();
            }
        }
    }
}
