/*
 * Supplies the platform's async SQLite connection to shared code.
 */
using SQLite;

namespace SDF3Konfigurator.Models
{
    public interface ISQLiteDb
    {
        SQLiteAsyncConnection GetConnection();
    }
}
