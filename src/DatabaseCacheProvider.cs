/*
 * Keeps two persistent caches in a DalmeNix.db file under the plugin data directory: kitchen order
 * item ids already sent, and entity records for weight products. Each query loads the whole
 * collection and searches it in memory.
 */
using System;
using System.IO;
using System.Linq;
using Get.Common.Cache;
using Get.Front.DalmeNix.ApiClient;
using Resto.Front.Api;

namespace Get.Front.DalmeNix
{
    public class DatabaseCacheProvider
    {
        /// <summary>
        /// Static initializers run in textual order, so this database exists before the two
        /// collection properties below are created from it.
        /// </summary>
        private static readonly DataBase Cache = new DataBase(
            Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "DalmeNix.db"));

        public static LiteDatabaseCollection<Guid> SendItems { get; private set; } =
            Cache.CreateNewCollection<Guid>("SendItemsCache");

        public static LiteDatabaseCollection<EntitiesResponse> WeightProducts { get; private set; } =
            Cache.CreateNewCollection<EntitiesResponse>("WeightProductsCache");

        public static bool SendItemsCacheContains(Guid kitchenOrderItemId)
        {
            // Each call reads every stored id and compares them one by one, so its cost grows with
            // the size of the cache.
            return SendItems.GetAllEntities().Any(i => i.Equals(kitchenOrderItemId));
        }

        public static bool WeightProductsCacheTryGet(string itemId, out EntitiesResponse entityFromCache)
        {
            // The Id match ignores case, so "ABC" finds a record stored as "abc". When no record
            // matches, the out value is null and the method returns false.
            entityFromCache = WeightProducts.GetAllEntities().FirstOrDefault(e =>
                string.Equals(e.Id, itemId, StringComparison.InvariantCultureIgnoreCase));

            return entityFromCache != null;
        }

        public static void SendItemsCacheClear()
        {
            SendItems.RemoveAll();
        }
    }
}
