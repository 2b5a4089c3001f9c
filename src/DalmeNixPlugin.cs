/*
 * Plugin entry point. The constructor subscribes to kitchen order changes, loads the configured
 * cooking place names and refreshes a LiteDB cache of entities with a positive unit weight. It
 * then probes the scale and starts a one-minute connectivity check. For each item, the change
 * handler reloads the order and filters by kitchen name, processing status, already-sent ids and
 * product presence. It then looks the product up in the cache, reads the scale, builds a
 * RequestObj and shows a modal quality-control dialog. A timestamp map stops the same item from
 * being handled again within five seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Timers;
using System.Windows;
using Get.Front.DalmeNix.ApiClient;
using Get.Front.DalmeNix.Dtos;
using LiteDB;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using BeOpen.Front.UI;
using Get.Front.DalmeNix.WPF;

namespace Get.Front.DalmeNix
{
    [PluginLicenseModuleId(21016318)]
    public class DalmeNixPlugin : IFrontPlugin
    {
        private readonly CompositeDisposable _subscriptions;
        /// <summary>
        /// Compared case-insensitively against each item's kitchen name. An item whose kitchen is
        /// not listed is skipped.
        /// </summary>
        private List<string> _cookingPlaceTypes;
        /// <summary>
        /// Computed once at type initialization. Both the cache fill and the handler open this same
        /// file.
        /// </summary>
        static readonly string _dbPath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "EntitiesCache.db");
        /// <summary>
        /// Maps a kitchen item id to the time its dialog was shown. Entries younger than five
        /// seconds cause the item to be skipped. Older entries are removed so the item can be
        /// processed again.
        /// </summary>
        private readonly Dictionary<Guid, DateTime> _tempKitchenItems = new Dictionary<Guid, DateTime>();
        public DalmeNixPlugin()
        {
            // The filter only requires that at least one item has the configured status. The
            // handler therefore checks the status again for each item.
            _subscriptions = new CompositeDisposable
            {
                PluginContext.Notifications.KitchenOrderChanged
                    .Where(k => k.Entity.Items.Any(i => (int)i.ProcessingStatus == Properties.Settings.Default.ProcessedKithenItemStatus))
                    .Subscribe(o => { KitchenOrderHandler(o.Entity); })
            };

            _cookingPlaceTypes = SplitCookingPlaces();
            // The handler skips any item whose id string is already in this list.
            SendedKitchenItems = new List<string>();
            FillEntitiesCache();
            // On failure GetWeight has already shown its own message and requested shutdown. This
            // branch adds a second message about the cable and the office connection.
            CasHelper.GetWeight(out var isConnected);
            if (!isConnected)
            {
                PluginContext.Operations.AddErrorMessage("Не удалось подлючиться к весам, пожалуйста проверьте подключение кабеля, а так же не подключены ли весы в iiko office!", "DalmeNix");
                PluginContext.Shutdown("Plugin was shutdown, because unable to connect to weight!");
            }
            else
            {
                PluginContext.Operations.AddNotificationMessage("Плагин DalmeNix успешно запущен!", "DalmeNix");
            }
            // The interval is 60000 ms, so connectivity is checked once a minute. The timer starts
            // whether or not the scale probe succeeded.
            CheckInternetConnectionTimer.SetTimer(60000);
        }

        private static QualityControlWpf Dialog { get; set; }

        public static List<string> SendedKitchenItems { get; private set; }

        /// <summary>
        /// Overwritten for every processed item, so it holds only the most recent request.
        /// </summary>
        public static RequestObj RequestObj { get; private set; }

        private void ShowVideoWpf(string entityName, string weight)
        {
            // WPF windows must be created on the UI thread, so the window is built and shown
            // modally inside the dispatcher callback.
            UiDispatcher.DispatcherCallback(() =>
            {
                Dialog = new QualityControlWpf(entityName, weight) { AllowsTransparency = true };
                Dialog.Owner = null;
                Dialog.Topmost = true;
                Dialog.ShowDialog();
            });
        }

        private List<string> SplitCookingPlaces()
        {
            try
            {
                PluginContext.Log.Info("Trying to split cooking places from config...");
                // Example: "Hot;Cold" gives ["Hot", "Cold"]. An empty setting gives a single empty
                // string. A null setting throws and falls through to the empty list.
                var cookingPlaceTypesList = Properties.Settings.Default.CookingPlaceTypesNamesIncluded.Split(';').ToList();
                foreach (var cookingPlaceType in cookingPlaceTypesList)
                {
                    PluginContext.Log.Info("Parse cooking place type => " + cookingPlaceType);
                }

                return cookingPlaceTypesList;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Erroe in {nameof(SplitCookingPlaces)}:\n{e}");
            }
            // With an empty list, every kitchen item fails the cooking place check in the handler.
            return Enumerable.Empty<string>().ToList();
        }

        private void FillEntitiesCache()
        {
            try
            {
                // Only entities with a positive UnitWeight are stored. Products without one are
                // never found in the cache later, and their items are passed over without a
                // dialog.
                var enititiesList = IikoApiClient.Instance.GetEntitiesList().Where(e => e.UnitWeight > 0);
                var sw = new Stopwatch();
                // The handler opens the file with the same connection string. A different password
                // there would fail to open the file.
                using (var db = new LiteDatabase($"Password=0000;Filename={_dbPath}"))
                {
                    sw.Start();
                    var collection = db.GetCollection<EntitiesResponse>("entities");
                    foreach (var entity in enititiesList)
                    {
                        // Inserts the entity when its Id is missing and updates it otherwise.
                        // Entities already in the file that the server no longer returns stay
                        // cached.
                        if (collection.FindById(entity.Id) == null)
                        {
                            collection.Insert(entity);
                        }
                        else
                        {
                            collection.Update(entity);
                        }
                    }
                    sw.Stop();
                    PluginContext.Log.Info($"Database was sucssecfuly created or updated for time {sw.Elapsed}!");
                }
            }
            catch (ApplicationException e)
            {
                PluginContext.Operations.AddErrorMessage("Неверно введены адрес сервера, логин или пароль в конфигурационном файле плагина iiko!\n" + e.Message + "\nПлагин будет остановлен!", "DalmeNix");
                PluginContext.Log.Error($"Error in {nameof(FillEntitiesCache)} {e}\n{e.InnerException}");
                PluginContext.Shutdown("Plugin was disposed, because iiko server address or login or password incorrect!");
            }
            
        }

        private void KitchenOrderHandler(IKitchenOrder kitchenOrder)
        {
            try
            {
                // Replaces the notification's snapshot with a fresh read by id, so item states
                // reflect the order as it is now.
                kitchenOrder = PluginContext.Operations.GetKitchenOrderById(kitchenOrder.Id);
                foreach (var kitchenOrderItem in kitchenOrder.Items.Where(i => !i.Deleted))
                {
                    
                    // Example: an item shown at t=0s that changes again at t=3s is skipped. At
                    // t=6s its entry is removed and the item goes through the checks again.
                    if (_tempKitchenItems.TryGetValue(kitchenOrderItem.Id, out var dateTime))
                    {
                        if (dateTime.AddSeconds(5) > DateTime.Now)
                        {
                            continue;
                        }

                        _tempKitchenItems.Remove(kitchenOrderItem.Id);
                    }
                    
                    if (!_cookingPlaceTypes.Any(c => c.ToLower().Equals(kitchenOrderItem.Kitchen.Name.ToLower(), StringComparison.InvariantCulture)))
                    {
                        PluginContext.Log.Info($"Skip the kitchen order item {kitchenOrderItem.Id}, because his cooking place type name {kitchenOrderItem.Kitchen.Name} not included in this souschief!");
                        continue;
                    }

                    PluginContext.Log.Info($"In KitchenOrderHandler, kitchenOrderItem id: {kitchenOrderItem.Id}");
                    // The cast yields null for items that are not product items. The third branch
                    // below handles that case.
                    var kitchenProductItem = kitchenOrderItem as IKitchenOrderProductItem;

                    if ((int)kitchenOrderItem.ProcessingStatus != Properties.Settings.Default.ProcessedKithenItemStatus)
                    {
                        PluginContext.Log.Info("Return from KitchenOrderHandler, because kitchenOrderItem.ProcessingStatus not equal ProcessingStatus from config!");
                    }
                    else if (SendedKitchenItems.Contains(kitchenOrderItem.Id.ToString()))
                    {
                        PluginContext.Log.Info("Return from KitchenOrderHandler, because SendedKitchenItems contains kitchenOrderItem id");
                    }
                    else if (kitchenProductItem?.Product == null)
                    {
                        PluginContext.Log.Info("Return from KitchenOrderHandler, because can't convert kitchenOrderItem as kitchenProductItem");
                    }
                    else
                    {
                        using (var db = new LiteDatabase($"Password=0000;Filename={_dbPath}"))
                        {
                            var collection = db.GetCollection<EntitiesResponse>("entities");
                            // Loads the whole collection and matches the stored string Id against
                            // the product Guid's string form. The same scan is repeated on the
                            // next line to fetch the entity.
                            if (collection.Query().ToList().Any(e => e.Id == kitchenProductItem.Product.Id.ToString()))
                            {
                                var entity = collection.Query().ToList().First(e => e.Id == kitchenProductItem.Product.Id.ToString());
                                PluginContext.Log.Info("Get product entity from cache " + JsonConvert.SerializeObject(entity));
                                // A failed scale read returns at once, so remaining items in this
                                // order are not processed. GetWeight has also requested shutdown.
                                var weight = CasHelper.GetWeight(out var isConnected);
                                if (!isConnected)
                                {
                                    return;
                                }

                                // The scale reading is multiplied by the item amount. Example:
                                // 0.25 with amount 2 gives 0.5.
                                var currentChartsWeight = weight * Convert.ToDouble(kitchenProductItem.Amount);
                                RequestObj = new RequestObj
                                {
                                    AssemblyChartsWeight = entity.UnitWeight,
                                    CookingPlaceName = kitchenOrderItem.Kitchen.Name,
                                    CurrentDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                                    CurrentWeight = currentChartsWeight,
                                    DishName = kitchenProductItem.Product.Name,
                                    GroupTerminalName = PluginContext.Operations.GetHostTerminalsGroup().Name,
                                    KitchenItemGuid = kitchenOrderItem.Id.ToString(),
                                    Price = kitchenProductItem.Product.Price,
                                    OrderNum = kitchenOrder.Number.ToString()
                                    
                                };

                                PluginContext.Log.Info("Try to send object: " + JsonConvert.SerializeObject(RequestObj));
                                // The dialog gets the cached unit weight, not the measured weight.
                                ShowVideoWpf(entity.Name, entity.UnitWeight.ToString());
                                // An older entry for this id was either removed above or caused a
                                // skip, so Add does not meet a duplicate key.
                                _tempKitchenItems.Add(kitchenOrderItem.Id, DateTime.Now);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The catch wraps the whole loop, so an exception on one item also drops the items
                // after it.
                PluginContext.Log.Error("Error in KitchenOrderHandler " + e.Message + " " + e.StackTrace);
            }
        }

        public void Dispose()
        {
            _subscriptions?.Dispose();
            // Disposing the subscription and the timer leaves the static properties and the cache
            // file as they are.
            CheckInternetConnectionTimer.StopTimer();
        }

    }
}
