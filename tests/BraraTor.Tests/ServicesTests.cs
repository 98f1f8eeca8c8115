/*
 * Tests of the platform services: the file system, HTTP credentials kept in the app database, page
 * state kept by the app manager, the document viewer and local notifications. Each test resolves
 * the service after TestApp.Start. File results are checked against the real TestApp.Documents and
 * TestApp.Library folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BraraTor.BL;
using BraraTor.Data;
using BraraTor.Platform;
using QuickLook;
using UIKit;
using XLabs.Ioc;
using Xunit;

namespace BraraTor.Tests
{
    public class ServicesTests
    {
        [Fact]
        public void FileSystemSavesLoadsAndDeletesInDocumentsAndLibrary()
        {
            TestApp.Start();
            var files = Resolver.Resolve<IFileSystem>();

            // A true last argument selects Documents. Without it, files go to Library, as the
            // notes.txt checks show.
            Assert.True(files.Save("in/data.bin", new MemoryStream(new byte[] { 1, 2, 3 }), true).Result);
            Assert.True(File.Exists(Path.Combine(TestApp.Documents, "in", "data.bin")));
            using (var stream = files.Load("in/data.bin", true))
                Assert.Equal(3, stream.ReadByte() + stream.ReadByte());
            Assert.Equal(3, files.GetFileSize("in/data.bin", true));

            Assert.True(files.SaveText("notes.txt", "hello").Result);
            Assert.True(File.Exists(Path.Combine(TestApp.Library, "notes.txt")));
            Assert.Equal("hello", files.LoadText("notes.txt"));
            // A missing file loads as an empty string, not an exception.
            Assert.Equal("", files.LoadText("missing.txt"));

            using (var writer = new StreamWriter(files.OpenWrite("w.txt", true)))
                writer.Write("written");
            // The "Documents/" prefix places the path in Documents without the flag.
            using (var reader = new StreamReader(files.OpenRead("Documents/w.txt")))
                Assert.Equal("written", reader.ReadToEnd());
            // OpenRead returns null for a file that does not exist.
            Assert.Null(files.OpenRead("nothing.txt"));

            Assert.True(files.FileExists("w.txt", true));
            Assert.True(files.DeleteFile("w.txt", true));
            Assert.False(files.FileExists("w.txt", true));
            // Deleting a file that is already gone returns false.
            Assert.False(files.DeleteFile("w.txt", true));
            Assert.True(files.DeleteFolder("in", true).Result);
            Assert.False(Directory.Exists(Path.Combine(TestApp.Documents, "in")));
        }

        [Fact]
        public void GetFilePathResolvesEachForm()
        {
            TestApp.Start();
            var files = Resolver.Resolve<IFileSystem>();
            string documents = TestApp.Documents, library = TestApp.Library;

            // With no flags the result is the relative "Library/a.txt". A true third argument
            // returns the full path.
            Assert.Equal(Path.Combine("Library", "a.txt"), files.GetFilePath("a.txt"));
            Assert.Equal(Path.Combine(documents, "a.txt"), files.GetFilePath("a.txt", true, true));
            Assert.Equal(Path.Combine(documents, "x", "a.txt"), files.GetFilePath("Documents/x/a.txt", false, true));
            Assert.Equal(Path.Combine(library, "a.txt"), files.GetFilePath("Library/a.txt", true, true));
            Assert.Equal(Path.Combine(library, "a.txt"), files.GetFilePath(Path.Combine(library, "a.txt"), true, true));
            // Paths from another container are moved under the current folders. In the backslash
            // path the folder nearest the file, Documents, wins over the earlier Library.
            Assert.Equal(Path.Combine(documents, "a.txt"), files.GetFilePath("/old/container/Documents/a.txt", false, true));
            Assert.Equal(Path.Combine(documents, "a.txt"), files.GetFilePath("\\old\\Library\\Documents\\a.txt", false, true));
        }

        [Fact]
        public void CredentialsAreStoredInTheAppDatabase()
        {
            TestApp.Start();
            var controller = AppController.GetInstance();

            controller.SaveHTTPAuthCredentials("ada", "secret", "http://intranet.example/app");
            controller.SaveHTTPAuthCredentials("bob", "pw", "other.example");

            Assert.True(File.Exists(Path.Combine(TestApp.Library, "app.db")));
            var stored = controller.GetHTTPAuthCredentials("intranet.example");
            Assert.Equal("ada", stored.UserName);
            Assert.Equal("secret", stored.Password);
            Assert.Equal("ada", controller.GetHTTPAuthCredentials("http://intranet.example/other").UserName);
            Assert.Equal("bob", controller.GetHTTPAuthCredentials(null).UserName);
            Assert.Null(controller.GetHTTPAuthCredentials("unknown.example"));
            // The entries live in the WebViewCredentialsDO table of app.db in Library.
            using (var connection = Resolver.Resolve<ISQLite>().GetConnection("app.db"))
                Assert.NotNull(connection.Table<BraraTor.Data.DO.WebViewCredentialsDO>().FirstOrDefault(c => c.UserName == "ada"));
        }

        [Fact]
        public void AppManagerRestoresOnlyWhatWasPreservedForTheTarget()
        {
            TestApp.Start();
            var manager = Resolver.Resolve<IAppManager>();
            var page = new object();
            var state = new Dictionary<string, object> { { "query", "pumps" } };
            manager.PreserveState(page, state);
            // Changing the dictionary after PreserveState does not change what is restored, so the
            // state is copied when it is preserved.
            state["query"] = "changed";

            var restored = new Dictionary<string, object>();
            manager.RestoreState(page, restored);
            Assert.Equal("pumps", restored["query"]);

            var untouched = new Dictionary<string, object>();
            // State is kept per target object, so a different object restores nothing into the
            // dictionary.
            manager.RestoreState(new object(), untouched);
            Assert.Empty(untouched);
        }

        [Fact]
        public void DocumentViewerPresentsAnExistingFileOnly()
        {
            TestApp.Start();
            // Only the file's existence matters here; the content is just text.
            File.WriteAllText(Path.Combine(TestApp.Documents, "report.pdf"), "%PDF-1.4");
            var viewer = Resolver.Resolve<IDocumentViewer>();

            // A missing file presents no controller.
            viewer.OpenFile("missing.pdf");
            Assert.Null(TestApp.Root.PresentedViewController);

            viewer.OpenFile("report.pdf");
            var preview = Assert.IsType<QLPreviewController>(TestApp.Root.PresentedViewController);
            // The preview holds a single item titled "Viewing File" that points at the full
            // Documents path.
            Assert.Equal(1, (int)preview.DataSource.PreviewItemCount(preview));
            var item = preview.DataSource.GetPreviewItem(preview, 0);
            Assert.Equal("Viewing File", item.ItemTitle);
            Assert.Equal(Path.Combine(TestApp.Documents, "report.pdf"), item.ItemUrl.Path);
        }

        [Fact]
        public void NotificationIsScheduledFiveSecondsAhead()
        {
            TestApp.Start();
            var before = DateTime.UtcNow;
            Assert.True(Resolver.Resolve<INotification>().RaiseNotification("7", "Title", "Body", "data", "type", 0));
            // Scheduling completes through queued work, so the test waits for the one notification
            // to appear.
            TestApp.DrainUntil(() => UIApplication.SharedApplication.ScheduledLocalNotifications.Length == 1);

            var notification = UIApplication.SharedApplication.ScheduledLocalNotifications[0];
            var fire = (DateTime)notification.FireDate;
            // The fire date is about five seconds after the call; the 4.5 to 6 second window
            // absorbs timing jitter.
            Assert.InRange((fire - before).TotalSeconds, 4.5, 6);
            // The title goes into AlertAction, and the id, data and data type are kept in UserInfo
            // under the keys checked below.
            Assert.Equal("Title", notification.AlertAction);
            Assert.Equal("Body", notification.AlertBody);
            Assert.Equal(1, (int)notification.ApplicationIconBadgeNumber);
            Assert.Equal(UILocalNotification.DefaultSoundName, notification.SoundName);
            Assert.Equal("7", notification.UserInfo["notificationID"].ToString());
            Assert.Equal("data", notification.UserInfo["data"].ToString());
            Assert.Equal("type", notification.UserInfo["dataType"].ToString());
        }
    }
}
