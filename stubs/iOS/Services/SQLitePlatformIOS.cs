// Stand-in for SQLite.Net.Platform.XamarinIOS (SQLite.Net-PCL): sqlite-net-pcl does the native work.
using SQLite.Net.Interop;

namespace SQLite.Net.Platform.XamarinIOS
{
    public partial class SQLitePlatformIOS : ISQLitePlatform
    {
    }
}
