// Stand-in for SQLite.Net-PCL's SQLite.Net.Interop.ISQLitePlatform. The app only passes it on to the
// SQLiteConnection constructor; the stand-in connection needs nothing from it (Microsoft.Data.Sqlite
// brings its own native SQLite), so this is an empty marker.
namespace SQLite.Net.Interop
{
    public interface ISQLitePlatform
    {
    }
}
