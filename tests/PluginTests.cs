/*
 * Runs the plug-in against the front that Stand.StartFront builds for each test, covering start-up
 * and the handling of kitchen orders. The tests check that products are cached, that a wrong iiko
 * password or a missing scale shuts the plug-in down, and that only a qualifying item becomes a
 * weighing record. Settings changed for a test are reloaded in a finally block, so later tests see
 * the saved values.
 */
using System.IO;
using System.Linq;
using Get.Front.DalmeNix;
using Get.Front.DalmeNix.ApiClient;
using Get.Front.DalmeNix.Properties;
using LiteDB;
using Resto.Front.Api.Data.Kitchen;
using Xunit;

namespace Tests
{
    public class PluginTests
    {
        [Fact]
        public void StartCachesProductsWithRecipeWeight()
        {
            var front = Stand.StartFront();
            // The test relies on creating and then disposing the plug-in to run its whole
            // start-up, whose effects the asserts then read.
            new DalmeNixPlugin().Dispose();

            Assert.Contains("Плагин DalmeNix успешно запущен!", front.NotificationMessages);
            Assert.Null(front.ShutdownReason);
            var dbPath = Path.Combine(front.GetDataStorageDirectoryPath(), "EntitiesCache.db");
            using (var db = new LiteDatabase($"Password=0000;Filename={dbPath}"))
            {
                // Stand.Borscht is expected among the cached product ids and Stand.Bread is not,
                // which ties caching to a recipe weight.
                var ids = db.GetCollection<EntitiesResponse>("entities").FindAll().Select(e => e.Id).ToList();
                Assert.Contains(Stand.Borscht.ToString(), ids);
                Assert.DoesNotContain(Stand.Bread.ToString(), ids);
            }
        }

        [Fact]
        public void StartShutsDownOnWrongIikoPassword()
        {
            var front = Stand.StartFront();
            // Only the in-memory value changes; Reload below puts back the saved password even
            // when start-up throws.
            Settings.Default["IikoPassword"] = "wrong";
            try
            {
                new DalmeNixPlugin().Dispose();
            }
            finally
            {
                Settings.Default.Reload();
            }

            Assert.Contains(front.ErrorMessages, m => m.StartsWith("Неверно введены адрес сервера, логин или пароль"));
            Assert.Equal("Plugin was disposed, because iiko server address or login or password incorrect!", front.ShutdownReason);
        }

        [Fact]
        public void StartShutsDownWithoutScale()
        {
            var front = Stand.StartFront(scaleWeight: null);
            new DalmeNixPlugin().Dispose();

            Assert.Contains(front.ErrorMessages, m => m.StartsWith("Не удалось получить данные о весе блюда"));
            Assert.Contains(front.ErrorMessages, m => m.StartsWith("Не удалось подлючиться к весам"));
            // The exact shutdown reason is checked, not only that a shutdown happened.
            Assert.Equal("Plugin was shutdown, because unable to connect to weight!", front.ShutdownReason);
        }

        [Fact]
        public void OnlyProcessedCachedItemAtIncludedPlaceIsWeighed()
        {
            var front = Stand.StartFront("0.25");
            var weighed = Stand.Item(Stand.Borscht, "ГОРЯЧИЙ ЦЕХ");
            using (new DalmeNixPlugin())
            {
                // Of the five items, only the last is expected to be weighed. The others are at
                // Бар, still Processing, deleted, or bread, which has no cached recipe weight.
                front.Publish(Stand.Order(
                    Stand.Item(Stand.Borscht, "Бар"),
                    Stand.Item(Stand.Borscht, status: KitchenOrderItemProcessingStatus.Processing),
                    Stand.Item(Stand.Borscht, deleted: true),
                    Stand.Item(Stand.Bread),
                    weighed));
            }

            // The handler stops at the window, which can't open here: an earlier item weighed
            // wrongly would stand here instead.
            var record = DalmeNixPlugin.RequestObj;
            Assert.Equal(weighed.Id.ToString(), record.KitchenItemGuid);
            Assert.Equal(0.5, record.CurrentWeight);
            Assert.Equal(0.35, record.AssemblyChartsWeight);
            Assert.Equal("Борщ", record.DishName);
            Assert.Equal(350m, record.Price);
            Assert.Equal("ГОРЯЧИЙ ЦЕХ", record.CookingPlaceName);
            Assert.Equal("Кухня 1", record.GroupTerminalName);
            Assert.Equal("17", record.OrderNum);
        }

        [Fact]
        public void DisposedPluginNoLongerHandlesChanges()
        {
            var front = Stand.StartFront();
            new DalmeNixPlugin().Dispose();
            // RequestObj is static, so the value left after start-up serves as the baseline.
            var before = DalmeNixPlugin.RequestObj;

            front.Publish(Stand.Order(Stand.Item(Stand.Borscht)));

            // Same compares references, so any record built after Dispose fails the test, even one
            // equal to the old one.
            Assert.Same(before, DalmeNixPlugin.RequestObj);
        }
    }
}
