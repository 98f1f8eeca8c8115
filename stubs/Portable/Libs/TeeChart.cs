// Stand-in for Steema TeeChart's portable Chart model: the core only creates one and hands it to the TChart view.
namespace Steema.TeeChart
{
    public partial class Chart
    {
    }
}

namespace Steema.TeeChart.Drawing
{
    public partial class ChartFont
    {
    }
}

namespace Steema.TeeChart.Tools
{
    public abstract partial class Tool
    {
    }
}
