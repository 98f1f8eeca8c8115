// BraraTor shared core: the app controller (progress of the app's work, HTTP credentials of the web views).
using System;
using System.Collections.Generic;
using System.Linq;
using BraraTor.Config;
using BraraTor.Data;
using BraraTor.Data.DO;
using BraraTor.UI.Pages.Models;
using SQLite.Net;
using XLabs.Ioc;

namespace BraraTor.BL
{
    public interface IAppManager
    {
        void PreserveState(object appStateTarget, Dictionary<string, object> stateData);
        void RestoreState(object appStateSource, Dictionary<string, object> stateData);
    }

    public class AppController
    {
        static AppController instance;
        static readonly object sync = new object();

        public event EventHandler OnProgressUpdate;

        AppController()
        {
        }

        public static AppController GetInstance()
        {
            lock (sync)
                return instance ?? (instance = new AppController());
        }

        // Reports the app's progress (0..1) to whoever shows it.
        public void UpdateProgress(float progress)
        {
            OnProgressUpdate?.Invoke(this, new AppProgressUpdateEventArgs { progress = progress });
        }

        // The app's database, through the platform's ISQLite, with the credentials table made.
        static SQLiteConnection OpenDb()
        {
            var db = Resolver.Resolve<ISQLite>().GetConnection(AppShellConfig.Settings.DatabaseName);
            db.CreateTable<WebViewCredentialsDO>();
            return db;
        }

        // Credentials are kept per host: a full URL and a bare host name reach the same record.
        static string HostOf(string url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && !string.IsNullOrEmpty(uri.Host))
                return uri.Host.ToLowerInvariant();
            return (url ?? "").Split('/', ':')[0].ToLowerInvariant();
        }

        public void SaveHTTPAuthCredentials(string userName, string password, string url)
        {
            var host = HostOf(url);
            lock (sync)
                using (var db = OpenDb())
                {
                    db.Execute("DELETE FROM WebViewCredentialsDO WHERE Host = ?", host);
                    db.Insert(new WebViewCredentialsDO { Host = host, UserName = userName, Password = password });
                }
        }

        // The credentials stored for the url's host; for a null url the last ones saved.
        public WebViewCredentialsDO GetHTTPAuthCredentials(string url)
        {
            lock (sync)
                using (var db = OpenDb())
                {
                    var found = url == null
                        ? db.Query<WebViewCredentialsDO>("SELECT * FROM WebViewCredentialsDO ORDER BY rowid DESC LIMIT 1")
                        : db.Query<WebViewCredentialsDO>("SELECT * FROM WebViewCredentialsDO WHERE Host = ?", HostOf(url));
                    return found.FirstOrDefault();
                }
        }
    }
}
