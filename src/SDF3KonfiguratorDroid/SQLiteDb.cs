/*
 * Android implementation of ISQLiteDb, registered with DependencyService; each call opens a new
 * async connection to sdf3konfigurator.db3 in the app's personal folder.
 */
using System;
using System.IO;
using SQLite;
using SDF3Konfigurator.Models;

[assembly: Xamarin.Forms.Dependency(typeof(SDF3Konfigurator.Droid.SQLiteDb))]
namespace SDF3Konfigurator.Droid
{
    public class SQLiteDb : ISQLiteDb
    {
        public SQLiteAsyncConnection GetConnection()
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var path = Path.Combine(documentsPath, "sdf3konfigurator.db3");
            return new SQLiteAsyncConnection(path);
        }
    }
}
