// BraraTor shared core: a view showing a TeeChart Chart model.
using System;
using Steema.TeeChart;
using Xamarin.Forms;

namespace BraraTor.UI.Controls
{
    public class MiracleCartesianChart : View
    {
        public static readonly BindableProperty ChartProperty = Bindable.Create<MiracleCartesianChart, Chart>(nameof(Chart));

        public MiracleCartesianChart()
        {
            // Chart starts as an empty Chart, so it is not null unless it is replaced with null.
            Chart = new Chart();
        }

        public Chart Chart { get { return (Chart)GetValue(ChartProperty); } set { SetValue(ChartProperty, value); } }

        // Raised with the chart to show.
        public event Action<Chart> UpdateChart;

        public void SetupChart()
        {
            UpdateChart?.Invoke(Chart);
        }

        /// <summary>
        /// This is not an override of OnPropertyChanged, so it acts only when called, and it raises
        /// UpdateChart only for the Chart property. Like SetupChart, it passes the current Chart
        /// and does nothing when no handler is subscribed.
        /// </summary>
        public void HandlePropertyChanged(string propertyName)
        {
            if (propertyName == ChartProperty.PropertyName)
                UpdateChart?.Invoke(Chart);
        }
    }
}
