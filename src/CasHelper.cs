/*
 * Reads one weight from the scale on the configured COM port and reports success through the out
 * flag. Any failure is logged, shown to the user and followed by a plugin shutdown request, and
 * 0.0 is returned. The scale is disconnected in the finally block on both paths, so each call
 * opens and closes its own connection.
 */
using System;
using CAS_AD_APLib;
using Resto.Front.Api;

namespace Get.Front.DalmeNix
{
    public static class CasHelper
    {
        public static double GetWeight(out bool connectSuccses)
        {
            IScale _scale = new ScaleClass();
            try
            {
                // The second argument is passed as the connection timeout, so a missing scale is
                // reported by an exception that goes to the catch block.
                _scale.Connect(Properties.Settings.Default.ComPortNumber, 5000);
                _scale.UpdateOnlyWeight();
                PluginContext.Log.Info($"Weight of current product: {_scale.Weight}");
                connectSuccses = true;
                return _scale.Weight;

            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Can't get weight, because " + e.Message + " " + e.StackTrace);
                PluginContext.Operations.AddErrorMessage("Не удалось получить данные о весе блюда, весы недоступны, плагин будет остановлен! Пожалуйста обратитесь в службу технической поддержки!", "DalmeNix");
                connectSuccses = false;
                PluginContext.Shutdown("Plugin will be shutdown, because scale not connected!");
                return 0.0;
            }
            finally
            {
                _scale.Disconnect();
            }

        }
    }
}
