// The example start: it does the front's part and no more. It points PluginContext at the
// front's stand-in, creates the plug-in as the front does, publishes each kitchen order of the
// JSON file named on its command line, and disposes the plug-in at the end or after a shutdown.
// The front checks the plug-in's licence module id before it loads the plug-in; this start begins
// behind that check and claims no licence.
using System;
using System.Collections.Generic;
using System.IO;
using Get.Front.DalmeNix;
using Newtonsoft.Json;
using Stubs;

var host = new FrontHost(Path.Combine(AppContext.BaseDirectory, "data"), "Кухня 1");
using (new DalmeNixPlugin())
{
    foreach (var order in JsonConvert.DeserializeObject<List<KitchenOrder>>(File.ReadAllText(args[0])))
    {
        if (host.ShutdownReason != null)
        {
            break;
        }

        host.Publish(order);
    }
}
