// Stands for the platform's ISQLiteDb: the app's SQLite database file, here <data>/sdf3.db3.
using System.IO;
using SDF3Konfigurator.Models;
using SQLite;

namespace SDF3Konfigurator.Host
{
    public class SQLiteDb : ISQLiteDb
    {
        readonly SQLiteAsyncConnection connection;

        public SQLiteDb(string dataDir) => connection = new SQLiteAsyncConnection(Path.Combine(dataDir, "sdf3.db3"));

        public SQLiteAsyncConnection GetConnection() => connection;
    }
}
