using System;
using System.IO;
using System.Linq;
using System.Threading;
using Resto.Front.Api.Data.Kitchen;
using Stubs;

// The plug-in keeps its state in statics (PluginContext, the settings, its cache path).
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// What the tests share: the server stand-in at the address that example/App.config names, and
    /// the front's stand-in, always on the same data folder, since the plug-in keeps its cache path
    /// in a static.
    /// </summary>
    internal static class Stand
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), $"dalmenix-tests-{Environment.ProcessId}");
        public static readonly string Records = Path.Combine(Folder, "records");
        public static readonly Guid Borscht = Guid.Parse("3f0c2a52-8d1e-4c61-9a57-1b2f3c4d5e01");
        public static readonly Guid Bread = Guid.Parse("3f0c2a52-8d1e-4c61-9a57-1b2f3c4d5e03");

        private static readonly StandInServer Server = new StandInServer("http://127.0.0.1:18085/",
            Path.Combine(AppContext.BaseDirectory, "products.json"), Records, "admin", "secret");

        static Stand()
        {
            // The server stand-in runs in this process beside the plug-in's blocking requests (the
            // connection timer's among them): enough pool threads keep them from starving each other.
            ThreadPool.SetMinThreads(32, 32);
        }

        public static FrontHost StartFront(string scaleWeight = "0.25")
        {
            Environment.SetEnvironmentVariable("CAS_SCALE_WEIGHT", scaleWeight);
            return new FrontHost(Path.Combine(Folder, "data"), "Кухня 1");
        }

        public static KitchenOrderProductItem Item(Guid product, string kitchen = "Горячий цех",
            KitchenOrderItemProcessingStatus status = KitchenOrderItemProcessingStatus.Processed, bool deleted = false)
        {
            return new KitchenOrderProductItem
            {
                Id = Guid.NewGuid(),
                Deleted = deleted,
                ProcessingStatus = status,
                Kitchen = new Kitchen { Name = kitchen },
                Product = new Product { Id = product, Name = "Борщ", Price = 350 },
                Amount = 2
            };
        }

        public static KitchenOrder Order(params KitchenOrderProductItem[] items)
        {
            return new KitchenOrder { Id = Guid.NewGuid(), Number = 17, Items = items.ToList() };
        }
    }
}
