// Stand-in for Steema.TeeChart.TChart (TeeChart for Xamarin.iOS): the native view showing a Chart model.
using UIKit;

namespace Steema.TeeChart
{
    public partial class TChart : UIView
    {
        public Chart Chart { get; set; }
    }
}
