/*
 * Hosts a TeeChart TChart for a MiracleCartesianChart. The renderer subscribes to the element's
 * UpdateChart event, then asks the element to SetupChart. Each raise of UpdateChart makes SetChart
 * throw away the current native chart and build a new TChart bound to the element's Chart model.
 * Property changes go to the base renderer and then to the element's HandlePropertyChanged.
 */
using System.ComponentModel;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Tools;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using BraraTor.UI.Controls;
using Chart = Steema.TeeChart.Chart;
using Color = Xamarin.Forms.Color;
using Font = Xamarin.Forms.Font;
using BraraTor.Logging;

namespace BraraTor.iOS.UI.Renderers
{
    public class MiracleCartesianChartRenderer : ViewRenderer<MiracleCartesianChart, TChart>
    {
		private static Logger log = Logger.GetInstance ("MiracleCartesianChartRenderer");

		private Chart chartModel;
        private TChart chart;

        protected override void OnElementChanged(ElementChangedEventArgs<MiracleCartesianChart> e)
        {
            // Unsubscribes the old element so its updates no longer rebuild this renderer's chart.
            if (e.OldElement != null)
            {
                e.OldElement.UpdateChart -= Element_UpdateChart;
            }

            if (e.NewElement != null)
            {
                e.NewElement.UpdateChart += Element_UpdateChart;
                // Because the subscription comes first, an UpdateChart raised during SetupChart
                // already reaches SetChart.
                e.NewElement.SetupChart();
            }

            base.OnElementChanged(e);
        }

        /// <summary>
        /// The event argument is ignored; SetChart reads the model from Element.Chart instead.
        /// </summary>
        void Element_UpdateChart(Chart obj)
        {
            SetChart();
        }

        void SetChart()
        {
            chartModel = Element.Chart;
            // The previous TChart is removed from the view tree and disposed, so the renderer
            // holds only one native chart at a time.
            if (chart != null) { chart.RemoveFromSuperview(); chart.Dispose(); }
            chart = new TChart();
            chart.Chart = chartModel;
            this.SetNativeControl(chart);


        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            Element.HandlePropertyChanged(e.PropertyName);
        }
    }
}
