/*
 * Drives a MiracleUploader through its Browse button and the document picker. For a good file it
 * checks the path, the text box and the Value the uploader fills in; for a bad file it checks the
 * toast shown instead. xunit builds a new class instance for each Fact, so the constructor starts
 * the app and pushes a fresh uploader each time. That uploader goes in a static field the static
 * helpers read. Test files are written under the app's Documents folder.
 */
using System.IO;
using System.Linq;
using BraraTor.Config;
using BraraTor.UI.Controls;
using BraraTor.UI.Utils;
using Foundation;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using Xunit;

namespace BraraTor.Tests
{
    public class UploaderTests
    {
        /// <summary>
        /// Static so the static helpers can reach it; each constructor run replaces it.
        /// </summary>
        static MiracleUploader uploader;

        // Taps Browse and picks the file in the document picker, as a person would.
        static void Upload(string path)
        {
            // The first subview of the Browse button's native view is taken as the UIButton, and
            // tapping it should present the document picker.
            TestApp.Tap((UIButton)Xamarin.Forms.Platform.iOS.Platform.GetRenderer(uploader.BrowseButton).NativeView.Subviews[0]);
            // IsType fails unless the root controller has presented a document picker.
            var picker = Assert.IsType<UIDocumentPickerViewController>(TestApp.Root.PresentedViewController);
            picker.PickDocument(NSUrl.FromFilename(path));
            // Lets the work queued by the picker's callback run before the caller asserts.
            MainQueue.Drain();
        }

        static string File(string name, int bytes)
        {
            var path = Path.Combine(TestApp.Documents, name);
            // The contents are all zero bytes; only the name and size matter to the uploader.
            System.IO.File.WriteAllBytes(path, new byte[bytes]);
            return path;
        }

        // The toast's title; a tap dismisses it, as a person would (its awaiting handler then ends).
        static string TapToast()
        {
            // Matches controls whose exact type is UIControl, which leaves out subclasses such as
            // UIButton. Single fails when no toast or more than one is showing.
            var toast = TestApp.OnScreen<UIControl>().Single(c => c.GetType() == typeof(UIControl));
            var title = ((UILabel)toast.Subviews[0]).Text;
            // Dismissing the toast here lets the next TapToast find only the new one.
            TestApp.Tap(toast);
            return title;
        }

        public UploaderTests()
        {
            TestApp.Start();
            uploader = new MiracleUploader();
            TestApp.Show<IVisualElementRenderer>(uploader);
        }

        [Fact]
        public void PickingASupportedFileSetsPathTextAndValue()
        {
            var path = File("report.pdf", 2048);
            Upload(path);

            Assert.Equal(path, uploader.FilePath);
            Assert.Equal(path, uploader.TextBox.Text);
            Assert.Equal("report.pdf", uploader.Value.FileName);
            Assert.Equal(".pdf", uploader.Value.FileType);
            Assert.Equal(2048, uploader.Value.FileSize);
            Assert.True(uploader.Value.IsPrivate);
            Assert.Equal(2048, uploader.Value.Stream.Length);
        }

        [Fact]
        public void UnsupportedTooLargeOrLongNamedFilesShowAToastInstead()
        {
            Upload(File("setup.exe", 10));
            Assert.Equal(BraraTor.Localization.Strings.file_upload_unsupported_filetype_title, TapToast());

            var limit = AppShellConfig.Settings.FileSizeLimitInMB;
            // The file below is 1049 bytes, just above 0.001 × 1,048,576 ≈ 1048.6, so it is over
            // the limit when a megabyte counts 1,048,576 bytes.
            AppShellConfig.Settings.FileSizeLimitInMB = 0.001;
            try
            {
                Upload(File("big.pdf", 1049));
            }
            finally
            {
                // Settings is shared, so it is restored in finally; otherwise later steps and
                // tests would run with the tiny limit.
                AppShellConfig.Settings.FileSizeLimitInMB = limit;
            }
            Assert.Equal(BraraTor.Localization.Strings.fileUploaderLimitTitle, TapToast());

            // The name has (MAX_FILE_NAME_SIZE − 3) + 4 characters, one more than the limit. With
            // a limit of 100, for example, that is 97 n's plus ".pdf", 101 characters.
            Upload(File(new string('n', FileUtils.MAX_FILE_NAME_SIZE - 3) + ".pdf", 10));
            Assert.Equal("Error in file name or path.", TapToast());
            // None of the three rejected picks leaves a path or a value behind.
            Assert.Null(uploader.FilePath);
            Assert.Null(uploader.Value);
        }
    }
}
