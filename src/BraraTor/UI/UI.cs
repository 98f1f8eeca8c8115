// BraraTor shared core: the UI services the platform implements, alignment and the app theme.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BraraTor.UI
{
    public interface IDialogs
    {
        void HideLoader();
        void ShowLoader(string title = "Please Wait", string message = "Working...", float progress = -1);
        void UpdateLoader(string title = "Please Wait", string message = "Working...", float progress = -1);
        Task<bool> Prompt(string title = "", string message = "", string buttonText = "Ok");
        Task<bool> ShowDialog(View view, Func<string, Task<bool>> OKHandler, Func<string, Task<bool>> CancelHandler,
            string title = "", string positiveButtonText = "Yes", string negativeButtonText = "No");
        Task<bool> Confirm(string title = "", string message = "", string positiveButtonText = "Yes", string negativeButtonText = "No");
    }

    public interface IImageLibrary
    {
        Stream ResizeImage(string filePath, float width, float height, bool png = false);
        /// <summary>
        /// ImageUtils.MergeImages passes both paths already resolved through IFileSystem. It treats
        /// a null stream as failure and returns null, and it picks a .png or .jpg file name from
        /// the same png flag it passes here.
        /// </summary>
        Stream MergeImages(string imagePath1, string imagePath2, float width, float height, bool png = false);
    }
}

namespace BraraTor.UI.Enums
{
    public enum Alignment { Left, Center, Right }
}

namespace BraraTor.UI.Theme
{
    public class AppTheme
    {
        /// <summary>
        /// One shared, replaceable instance. Code that reads AppTheme.Current after it is
        /// reassigned sees the new theme, while a Color copied out of the old theme keeps its old
        /// value.
        /// </summary>
        public static AppTheme Current { get; set; } = new AppTheme();

        public Color AccentColor { get; set; } = Color.FromHex("#1565C0");
        public Color AccentTextColor { get; set; } = Color.White;
        public Color ListViewSelectorColor { get; set; } = Color.FromHex("#BBDEFB");
    }
}
