// BraraTor shared core: image, file and toast helpers.
using System;
using System.IO;
using System.Threading.Tasks;
using BraraTor.Data;
using Toasts.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using XLabs.Ioc;

namespace BraraTor.UI.Utils
{
    public static class ImageUtils
    {
        // An image source for a file of the app's container (relative "Documents/x", "Library/x", a bare name or absolute).
        public static ImageSource GetImageSource(string filePath)
        {
            return ImageSource.FromFile(Resolver.Resolve<IFileSystem>().GetFilePath(filePath, false, true));
        }

        // Draws the second image over the first at width x height into a new file in Documents; gives its absolute path.
        public static string MergeImages(string imagePath1, string imagePath2, float width, float height, bool png = false)
        {
            var fileSystem = Resolver.Resolve<IFileSystem>();
            var library = Resolver.Resolve<IImageLibrary>();
            using (var merged = library.MergeImages(fileSystem.GetFilePath(imagePath1, false, true),
                fileSystem.GetFilePath(imagePath2, false, true), width, height, png))
            {
                if (merged == null)
                    return null;
                var name = Path.GetFileNameWithoutExtension(imagePath1) + "_merged_" + DateTime.Now.Ticks + (png ? ".png" : ".jpg");
                using (var output = fileSystem.OpenWrite(name, true))
                    merged.CopyTo(output);
                return fileSystem.GetFilePath(name, true, true);
            }
        }

        // The largest size with this size's aspect that fits into target.
        public static Size GetAspectFitSize(this Size size, Size target)
        {
            var scale = Math.Min(target.Width / size.Width, target.Height / size.Height);
            return new Size(size.Width * scale, size.Height * scale);
        }
    }

    public static class FileUtils
    {
        public const int MAX_FILE_NAME_SIZE = 100;

        // The documents, images and audio the uploader's picker offers.
        static readonly string[] supportedTypes =
        {
            ".txt", ".csv", ".rtf", ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx",
            ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".tif", ".tiff", ".heic",
            ".mp3", ".m4a", ".aac", ".wav", ".caf"
        };

        public static bool isFileTypeSupported(string path)
        {
            return Array.IndexOf(supportedTypes, Path.GetExtension(path).ToLowerInvariant()) >= 0;
        }
    }

    public static class UIUtils
    {
        // Shows a toast through the Toasts plugin's notifier (registered in the DependencyService); true when tapped.
        public static Task<bool> ShowToastAsync(string title, string message, ToastNotificationType type, int durationMs)
        {
            return DependencyService.Get<IToastNotificator>().Notify(type, title, message, TimeSpan.FromMilliseconds(durationMs));
        }
    }
}
