/*
 * Opens a SQLite.Net connection to a database file in the app's Library folder, reached as
 * Documents/../Library, using the Xamarin iOS platform adapter. Every call creates a new
 * connection, which the caller owns.
 */
using System;
using BraraTor.Data;
using System.IO;
using SQLite.Net;
using SQLite.Net.Platform.XamarinIOS;
using BraraTor.iOS.Data;

namespace BraraTor.iOS.Data
{
    public class SQLite_iOS : ISQLite
    {
        public SQLite_iOS()
        {
        }
        public SQLiteConnection GetConnection(string dbFileName)
        {
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal); // Documents folder
            string libraryPath = Path.Combine(documentsPath, "..", "Library"); // Library folder
            var path = Path.Combine(libraryPath, dbFileName);
            // Create the connection
            var plat = new SQLitePlatformIOS();
            var conn = new SQLiteConnection(plat, path);
            // Return the database connection
            return conn;
        }
    }
}
