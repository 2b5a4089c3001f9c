// Stand-in for the front, the host program that loads the plug-in: the parts it hands the
// plug-in, kept in memory and printed to the console as the front would show them. The example
// and the tests share it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Subjects;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Stubs
{
    public class FrontHost : IOperationService, INotificationService, ILog, IIntegrationService
    {
        private readonly Subject<EntityChangedEventArgs<IKitchenOrder>> kitchenOrderChanged =
            new Subject<EntityChangedEventArgs<IKitchenOrder>>();
        private readonly ConcurrentDictionary<Guid, IKitchenOrder> orders = new ConcurrentDictionary<Guid, IKitchenOrder>();
        private readonly string dataFolder;
        private readonly TerminalsGroup terminalsGroup;

        /// <summary>
        /// Points PluginContext at this host, as the front does before it creates a plug-in.
        /// </summary>
        public FrontHost(string dataFolder, string terminalsGroupName)
        {
            this.dataFolder = Directory.CreateDirectory(dataFolder).FullName;
            terminalsGroup = new TerminalsGroup { Name = terminalsGroupName };
            PluginContext.Initialize(this, this, this, this, Shutdown);
        }

        public ConcurrentQueue<string> ErrorMessages { get; } = new ConcurrentQueue<string>();

        public ConcurrentQueue<string> NotificationMessages { get; } = new ConcurrentQueue<string>();

        public string ShutdownReason { get; private set; }

        public IObservable<EntityChangedEventArgs<IKitchenOrder>> KitchenOrderChanged => kitchenOrderChanged;

        /// <summary>
        /// Stores the order for GetKitchenOrderById and publishes its change.
        /// </summary>
        public void Publish(KitchenOrder order)
        {
            orders[order.Id] = order;
            kitchenOrderChanged.OnNext(new EntityChangedEventArgs<IKitchenOrder>(order));
        }

        public IKitchenOrder GetKitchenOrderById(Guid id) => orders[id];

        public ITerminalsGroup GetHostTerminalsGroup() => terminalsGroup;

        public string GetDataStorageDirectoryPath() => dataFolder;

        public void AddErrorMessage(string message, string title, TimeSpan? timeout = null)
        {
            ErrorMessages.Enqueue(message);
            Console.WriteLine($"[error message] {title}: {message}");
        }

        public void AddNotificationMessage(string message, string title)
        {
            NotificationMessages.Enqueue(message);
            Console.WriteLine($"[notification] {title}: {message}");
        }

        public void Info(string message) => Console.WriteLine($"[log] {message}");

        public void Error(string message, Exception exception = null) => Console.WriteLine($"[log error] {message} {exception}");

        private void Shutdown(string reason)
        {
            ShutdownReason = reason;
            Console.WriteLine($"[shutdown] {reason}");
        }
    }

    public class TerminalsGroup : ITerminalsGroup
    {
        public string Name { get; set; }
    }

    public class Kitchen : IKitchen
    {
        public string Name { get; set; }
    }

    public class Product : IProduct
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public decimal Price { get; set; }
    }

    public class KitchenOrder : IKitchenOrder
    {
        public Guid Id { get; set; }

        public int Number { get; set; }

        public List<KitchenOrderProductItem> Items { get; set; } = new List<KitchenOrderProductItem>();

        IReadOnlyList<IKitchenOrderItem> IKitchenOrder.Items => Items;
    }

    public class KitchenOrderProductItem : IKitchenOrderProductItem
    {
        public Guid Id { get; set; }

        public bool Deleted { get; set; }

        public KitchenOrderItemProcessingStatus ProcessingStatus { get; set; }

        public Kitchen Kitchen { get; set; }

        public Product Product { get; set; }

        public decimal Amount { get; set; }

        IKitchen IKitchenOrderItem.Kitchen => Kitchen;

        IProduct IKitchenOrderProductItem.Product => Product;
    }
}
