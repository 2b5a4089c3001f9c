/*
 * Reads the weight from a CAS scale and returns it in kilograms. The constructor connects, takes
 * the device's reported unit once and reads the configured unit, so both are fixed for the
 * instance's lifetime. GetWeight uses the configured unit to decide whether the raw reading is
 * already in kilograms or must be divided by 1000. Any failure while reading stops the plugin and
 * disconnects the scale, and GetWeight then returns 0.
 */
using System;
using System.Threading;
using Resto.CashServer.ScaleManagement.CASScale;
using Resto.Front.Api;


namespace Get.Front.DalmeNix.ScaleLogic
{
    public class ScaleProvider : IDisposable
    {
        private readonly CASScaleDevice _casScaleDevice;
        private readonly CASScaleDevice.ScaleUnit _casScaleUnit;
        private readonly UnitWeight _unitWeightFromConfig;

        /// <summary>
        /// A failed connect throws ScaleConnectException. An unparsable configured unit throws
        /// FormatException after disconnecting.
        /// </summary>
        public ScaleProvider(int port, int timeout)
        {
            _casScaleDevice = new CASScaleDevice();

            if (_casScaleDevice.Connect(port, timeout))
            {
                PluginContext.Log.Info($"Scale successfully connected to com port: {port}");

                // Update runs before Unit is read, so the unit comes from a fresh reading and not
                // from the device's initial state.
                _casScaleDevice.Update();
                _casScaleUnit = _casScaleDevice.Unit;
                _unitWeightFromConfig = ParseUnitWeightFromConfig();

                PluginContext.Log.Info($"Unit weight from config: {_unitWeightFromConfig:G}");
                PluginContext.Log.Info($"Scale weight unit: {_casScaleUnit:G}");
            }
            else
                throw new ScaleConnectException($"Scale can't connect to com port: {port}");
        }

        public double GetWeight(string productName)
        {
            try
            {
                // на некоторых весах зависал вывод значения при первой попытке, лишняя попытка убирает зависания
                _casScaleDevice.Update(); 
                Thread.Sleep(200);
                _casScaleDevice.Update();
                Thread.Sleep(300);
                _casScaleDevice.Update();
                
                PluginContext.Log.Info($"Is scale stable: {_casScaleDevice.Stable}");
                PluginContext.Log.Info($"Weight of product {productName}: {(_casScaleUnit == CASScaleDevice.ScaleUnit.Kg ? _casScaleDevice.Weight : ConvertGramsToKilograms(_casScaleDevice.Weight))} {_casScaleUnit:G}");
                
                // The configured unit takes precedence over the device unit. Only None relies on
                // what the scale itself reports.
                switch (_unitWeightFromConfig)
                {
                    case UnitWeight.None:
                        PluginContext.Log.Info($"Weight of product {productName}: {(_casScaleUnit == CASScaleDevice.ScaleUnit.Kg ? _casScaleDevice.Weight : ConvertGramsToKilograms(_casScaleDevice.Weight))} {_casScaleUnit:G}");
                        // When the device reports in Kg, the value is returned as is; any other
                        // unit goes through ConvertGramsToKilograms.
                        return _casScaleUnit == CASScaleDevice.ScaleUnit.Kg ? _casScaleDevice.Weight : ConvertGramsToKilograms(_casScaleDevice.Weight);
                    
                    // Kg means the raw reading is taken as kilograms with no conversion.
                    case UnitWeight.Kg:
                        PluginContext.Log.Info($"Weight of product {productName}: {_casScaleDevice.Weight}");
                        return _casScaleDevice.Weight;

                    // Gr means the raw reading is in grams, so a reading of 250 is returned as
                    // 0.25.
                    case UnitWeight.Gr:
                        PluginContext.Log.Info($"Weight of product {productName}: {ConvertGramsToKilograms(_casScaleDevice.Weight)}");
                        return ConvertGramsToKilograms(_casScaleDevice.Weight);

                    // This ArgumentException is caught by the handler below, so an unexpected enum
                    // value also ends in plugin shutdown and a return of 0.
                    default:
                        throw new ArgumentException("Unknown unit weight!");
                }
            }
            catch (Exception ex)
            {
                // The error is logged, a message is shown to the user, the plugin is shut down and
                // then the port is released, in that order. Callers get 0 rather than an
                // exception.
                PluginContext.Log.Error("Can't get weight, get exception!", ex);
                PluginContext.Operations.AddErrorMessage("Не удалось получить данные о весе блюда, весы недоступны, плагин будет остановлен! Пожалуйста обратитесь в службу технической поддержки!", "DalmeNix");
                PluginContext.Shutdown("Plugin will be shutdown, because scale not connected!");
                _casScaleDevice.Disconnect();

                return 0;
            }
        }

        private double ConvertGramsToKilograms(double currentWeight)
        {
            return currentWeight / 1000;
        }

        private UnitWeight ParseUnitWeightFromConfig()
        {
            // Matching ignores case, so "kg", "Kg" and "KG" all give UnitWeight.Kg.
            if (Enum.TryParse(Properties.Settings.Default.ScaleUnit, ignoreCase: true, out UnitWeight unitWeight))
            {
                return unitWeight;
            }
            
            // Called after a successful connect: the port is released before the constructor throws.
            _casScaleDevice.Disconnect();
            throw new FormatException(@"Failed to parse the UnitWeight value from the config, check the filled value in the ScaleUnit field!");
        }

        /// <summary>
        /// Releases the port. Disposal is the normal way to free the device outside the failure
        /// path in GetWeight.
        /// </summary>
        public void Dispose()
        {
            _casScaleDevice.Disconnect();
        }
    }
}
