using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using BraraTor.iOS;
using BraraTor.UI.Pages.Base;
using Foundation;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BraraTor.Tests
{
    /// <summary>Starts the app on the stand-in host and drives it as a person would.</summary>
    static class TestApp
    {
        /// <summary>
        /// The version is set before UIApplication.Main so launch code reads it; WebTests passes
        /// "7.1" to get the UIWebView path.
        /// </summary>
        public static AppDelegate Start(string systemVersion = "10.0")
        {
            UIDevice.CurrentDevice.SystemVersion = systemVersion;
            UIApplication.Main(new string[0], null, "AppDelegate");
            return (AppDelegate)UIApplication.SharedApplication.Delegate;
        }

        public static MiracleNavigationPage MainPage => (MiracleNavigationPage)Xamarin.Forms.Application.Current.MainPage;

        public static string Documents => Path.Combine(UIApplication.ContainerPath, "Documents");

        public static string Library => Path.Combine(UIApplication.ContainerPath, "Library");

        /// <summary>Drains the main queue until the condition holds (or fails after the time limit).</summary>
        public static void DrainUntil(Func<bool> condition, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                MainQueue.Drain();
                if (condition()) return;
                // The limit is checked only after a drain and the condition, so a condition met
                // late still passes and the wait can overrun by one drain.
                if (watch.ElapsedMilliseconds > milliseconds) throw new TimeoutException("condition not reached");
                // The pause lets work on other threads, such as the test web server, move on
                // between drains.
                System.Threading.Thread.Sleep(5);
            }
        }

        /// <summary>Pushes a page holding the view onto the app's navigation page and gives the view's renderer.</summary>
        public static T Show<T>(View view, double width = 300, double height = 400) where T : class, IVisualElementRenderer
        {
            var page = new MiracleContentPage { Content = view };
            MainPage.PushAsync(page);
            // Drained before Layout so the page's renderers exist, and again after so native
            // frames match the new bounds.
            MainQueue.Drain();
            view.Layout(new Rectangle(0, 0, width, height));
            MainQueue.Drain();
            return (T)Xamarin.Forms.Platform.iOS.Platform.GetRenderer(view);
        }

        /// <summary>Every view of type T under the view (itself included), depth first.</summary>
        public static IEnumerable<T> Find<T>(UIView view) where T : UIView
        {
            // Pre-order: a view comes before anything inside it.
            if (view is T found) yield return found;
            foreach (var sub in view.Subviews)
                foreach (var inner in Find<T>(sub))
                    yield return inner;
        }

        public static IEnumerable<T> OnScreen<T>() where T : UIView => Find<T>(UIApplication.SharedApplication.KeyWindow);

        /// <summary>The visible button with this title on the screen.</summary>
        public static UIButton Button(string title) => OnScreen<UIButton>().Single(b => !b.Hidden && b.Title(UIControlState.Normal) == title);

        /// <summary>A finger's tap on the control.</summary>
        public static void Tap(UIControl control)
        {
            // Down, then up-inside, in a finger's order, so handlers on either event run; the
            // drain lets their queued work finish.
            control.SendActionForControlEvents(UIControlEvent.TouchDown);
            control.SendActionForControlEvents(UIControlEvent.TouchUpInside);
            MainQueue.Drain();
        }

        public static UIViewController Root => UIApplication.SharedApplication.KeyWindow.RootViewController;

        public static string Screen => UIApplication.SharedApplication.DescribeScreen();

        /// <summary>A PNG file of the given size: red on the left half, blue on the right.</summary>
        public static string WritePng(string path, int width, int height)
        {
            using (var bitmap = new SkiaSharp.SKBitmap(width, height))
            {
                // Integer halving: for width 10, columns 0–4 are red and 5–9 blue; an odd width
                // puts the middle column in blue.
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                        bitmap.SetPixel(x, y, x < width / 2 ? SkiaSharp.SKColors.Red : SkiaSharp.SKColors.Blue);
                using (var data = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
                    File.WriteAllBytes(path, data.ToArray());
            }
            return path;
        }
    }
}
