// BraraTor shared core: the data services the platform implements, and the data objects.
using System.IO;
using System.Threading.Tasks;
using SQLite.Net;

namespace BraraTor.Data
{
    /// <summary>
    /// Every method takes an isPublic flag that defaults to false and is passed on to the platform
    /// implementation.
    /// </summary>
    public interface IFileSystem
    {
        Task<bool> SaveText(string filename, string text);
        string LoadText(string filename);
        Task<bool> Save(string filename, Stream stream, bool isPublic = false);
        Stream Load(string filename, bool isPublic = false);
        string GetFilePath(string filename, bool isPublic = false, bool absolute = false);
        bool FileExists(string filename, bool isPublic = false);
        bool DeleteFile(string filename, bool isPublic = false);
        /// <summary>
        /// MiracleImagePicker.SetNewImage uses this to size an annotated image, passing the same
        /// path it stores.
        /// </summary>
        long GetFileSize(string fileName, bool isPublic = false);
        Stream OpenRead(string filename, bool isPublic = false);
        Stream OpenWrite(string filename, bool isPublic = false);
        Task<bool> DeleteFolder(string folderName, bool isPublic = false);
    }

    public interface ISQLite
    {
        /// <summary>
        /// AppController.OpenDb calls this with AppShellConfig's DatabaseName, creates the
        /// credentials table on the connection and disposes it after each use.
        /// </summary>
        SQLiteConnection GetConnection(string dbFileName);
    }

    public interface INotification
    {
        /// <summary>
        /// badgeNumber is 1 unless the caller gives another value.
        /// </summary>
        bool RaiseNotification(string ID, string title, string message, string data, string dataType, int badgeNumber = 1);
    }
}

namespace BraraTor.Data.DO
{
    // HTTP authentication credentials of a web view, one row per host.
    public class WebViewCredentialsDO
    {
        /// <summary>
        /// AppController stores the lower-cased host here and deletes the host's old row before
        /// inserting, which keeps one row per host.
        /// </summary>
        public string Host { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}

namespace BraraTor.Data.Models
{
    public class FileData
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public long FileSize { get; set; }
        /// <summary>
        /// MiracleSignaturePad.SetNewSignature sets this to true, while
        /// MiracleImagePicker.SetNewImage leaves it false.
        /// </summary>
        public bool IsPrivate { get; set; }
        /// <summary>
        /// MiracleUploader.clearFileName disposes this stream when it drops the FileData, so the
        /// FileData holds the open file until then.
        /// </summary>
        public Stream Stream { get; set; }
    }
}

namespace BraraTor.Platform
{
    public interface IDocumentViewer
    {
        void OpenFile(string fileName);
    }

    public interface ISaveGallery
    {
        Task<bool> SaveImage(string fileName);
    }
}

namespace BraraTor.Telephony
{
    public interface IMiraclePhoneManager
    {
        Task CallNumber(string number);
        Task TextNumber(string number);
        Task SendEmail(string email);
        Task SaveContact(System.Collections.Generic.Dictionary<string, object> contactInfo);
        /// <summary>
        /// Latitude and longitude are passed as strings.
        /// </summary>
        Task NavigateMap(string title, string strLat, string strLong);
        Task NavigateUrl(string url);
    }
}
