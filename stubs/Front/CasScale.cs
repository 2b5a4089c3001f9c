// Stand-in for the CAS scale's COM driver (CAS_AD_APLib): the scale is a device, so none is
// driven here. At each reading the weight that the scale shows, in kilograms, is taken from the
// environment variable CAS_SCALE_WEIGHT; where that is unset, no scale answers on the port.
using System;
using System.Globalization;

namespace CAS_AD_APLib
{
    public interface IScale
    {
        double Weight { get; }

        void Connect(int port, int timeout);

        void UpdateOnlyWeight();

        void Disconnect();
    }

    public class ScaleClass : IScale
    {
        private const string WeightVariable = "CAS_SCALE_WEIGHT";
        private bool connected;

        public double Weight { get; private set; }

        public void Connect(int port, int timeout)
        {
            if (Environment.GetEnvironmentVariable(WeightVariable) == null)
            {
                throw new TimeoutException($"No scale answered on COM{port} within {timeout} ms.");
            }

            connected = true;
        }

        public void UpdateOnlyWeight()
        {
            if (!connected)
            {
                throw new InvalidOperationException("The scale is not connected.");
            }

            Weight = double.Parse(Environment.GetEnvironmentVariable(WeightVariable), CultureInfo.InvariantCulture);
        }

        public void Disconnect()
        {
            connected = false;
        }
    }
}
