// Stand-in for SQLite.Net (SQLite.Net-PCL): the connection hands on to the served sqlite-net-pcl package.
namespace SQLite.Net.Interop
{
    public partial interface ISQLitePlatform
    {
    }
}

namespace SQLite.Net
{
    public partial class SQLiteConnection : SQLite.SQLiteConnection
    {
        public SQLiteConnection(SQLite.Net.Interop.ISQLitePlatform sqlitePlatform, string databasePath) : base(databasePath)
        {
            Platform = sqlitePlatform;
        }

        public SQLite.Net.Interop.ISQLitePlatform Platform { get; private set; }
    }
}
