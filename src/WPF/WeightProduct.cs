/*
 * Holds a product's measured weight and its expected weight from the assembly chart for binding in
 * the UI, and raises PropertyChanged whenever a property is set. IsProductWeightValid compares the
 * two as a percentage deviation against a tolerance read once from settings and shared by all
 * instances.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Resto.Front.Api;
using RestoSettings = Get.Front.DalmeNix.Properties.Settings;

// ReSharper disable ExplicitCallerInfoArgument

namespace Get.Front.DalmeNix.WPF
{
    public class WeightProduct : INotifyPropertyChanged
    {
        private string _productName;
        private double _currentWeight;
        private double _weightFromAssemblyChart;

        /// <summary>
        /// Computed on first use of the type. A parse failure is rethrown from the static
        /// initializer, so that first use fails with a TypeInitializationException.
        /// </summary>
        private static readonly double MaximumWeightTolerancePercent = ParseMaximumTolerancePercent();

        public WeightProduct(string productName, double currentWeight, double weightFromAssemblyChart)
        {
            _productName = productName;
            _currentWeight = currentWeight;
            _weightFromAssemblyChart = weightFromAssemblyChart;
        }

        public string ProductName
        {
            get => _productName;
            set
            {
                _productName = value;
                OnPropertyChanged(nameof(ProductName));
            }
        }

        public double CurrentWeight
        {
            get => _currentWeight;
            set
            {
                _currentWeight = value;
                OnPropertyChanged(nameof(CurrentWeight));
            }
        }

        private static double ParseMaximumTolerancePercent()
        {
            try
            {
                var maximumTolerancePercent = RestoSettings.Default.MaximumWeightTolerancePercent;
                
                // A decimal comma becomes a point before invariant parsing, so "5,5" is read as
                // 5.5 and not misread as a thousands separator.
                if (RestoSettings.Default.MaximumWeightTolerancePercent.Contains(","))
                    maximumTolerancePercent = RestoSettings.Default.MaximumWeightTolerancePercent.Replace(',', '.');

                var parseMaximumTolerancePercent = double.Parse(maximumTolerancePercent,
                    NumberStyles.Any,
                    CultureInfo.InvariantCulture);

                PluginContext.Log.Info(
                    $"Parsed maximum tolerance percent value from config: {parseMaximumTolerancePercent}");

                return parseMaximumTolerancePercent;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in ParseMaximumTolerancePercent", ex);

                throw;
            }
        }

        public bool IsProductWeightValid()
        {
            // The deviation is 100 minus the measured-to-expected ratio as a percent, rounded to
            // two places. For example, 0.45 against 0.5 gives 100 - 90 = 10, which passes when the
            // tolerance is 10 or more. A zero expected weight produces Infinity or NaN, so the
            // check returns false.
            return Math.Abs(Math.Round(100 - _currentWeight / _weightFromAssemblyChart * 100, 2, MidpointRounding.AwayFromZero)) <=
                   MaximumWeightTolerancePercent;
        }

        public double WeightFromAssemblyChart
        {
            get => _weightFromAssemblyChart;
            set
            {
                _weightFromAssemblyChart = value;
                OnPropertyChanged(nameof(WeightFromAssemblyChart));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setters pass their names explicitly, and CallerMemberName fills the name only when no
        /// argument is given. An event is raised on every set, even if the value is unchanged.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}
