// Stand-in for the front's plug-in API (Resto.Front.Api): the front is the host program, and no
// registry serves its API, so this holds only the members that the plug-in calls. FrontHost.cs
// beside it plays the front's part.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface IOperationService
    {
        void AddErrorMessage(string message, string title, TimeSpan? timeout = null);

        void AddNotificationMessage(string message, string title);

        ITerminalsGroup GetHostTerminalsGroup();

        IKitchenOrder GetKitchenOrderById(Guid id);
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IKitchenOrder>> KitchenOrderChanged { get; }
    }

    public interface ILog
    {
        void Info(string message);

        void Error(string message, Exception exception = null);
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }

    /// <summary>
    /// What the front hands the plug-in; the front fills it before it creates the plug-in.
    /// </summary>
    public static class PluginContext
    {
        private static Action<string> shutdown;

        public static IOperationService Operations { get; private set; }

        public static INotificationService Notifications { get; private set; }

        public static ILog Log { get; private set; }

        public static IIntegrationService Integration { get; private set; }

        public static void Initialize(IOperationService operations, INotificationService notifications, ILog log,
            IIntegrationService integration, Action<string> shutdownHandler)
        {
            Operations = operations;
            Notifications = notifications;
            Log = log;
            Integration = integration;
            shutdown = shutdownHandler;
        }

        /// <summary>
        /// Asks the front to stop the plug-in.
        /// </summary>
        public static void Shutdown(string reason) => shutdown(reason);
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>
    /// The licence module that the front checks before it loads the plug-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Data.Common
{
    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; }
    }
}

namespace Resto.Front.Api.Data.Kitchen
{
    public enum KitchenOrderItemProcessingStatus
    {
        Idle,
        Processing,
        Processed,
        Served
    }

    public interface IKitchen
    {
        string Name { get; }
    }

    public interface IKitchenOrder
    {
        Guid Id { get; }

        int Number { get; }

        IReadOnlyList<IKitchenOrderItem> Items { get; }
    }

    public interface IKitchenOrderItem
    {
        Guid Id { get; }

        bool Deleted { get; }

        KitchenOrderItemProcessingStatus ProcessingStatus { get; }

        IKitchen Kitchen { get; }
    }

    public interface IKitchenOrderProductItem : IKitchenOrderItem
    {
        IProduct Product { get; }

        decimal Amount { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IProduct
    {
        Guid Id { get; }

        string Name { get; }

        decimal Price { get; }
    }
}

namespace Resto.Front.Api.UI
{
    public interface ITerminalsGroup
    {
        string Name { get; }
    }
}
