/*
 * Tests of the navigation page renderer: the progress strip inside the navigation bar, the bar
 * colours, and back navigation that asks the top page through OnClosing whether it may close. Each
 * test starts the app with TestApp.Start and casts TestApp.Root to MiracleNavigationPageRenderer
 * to reach the native bar. MainQueue.Drain runs queued main-thread work, so it must come between
 * an action and the assertions that depend on it.
 */
using System;
using System.Linq;
using BraraTor.BL;
using BraraTor.iOS.UI.Renderers;
using BraraTor.UI.Pages.Base;
using BraraTor.UI.Theme;
using Foundation;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using Xunit;

namespace BraraTor.Tests
{
    public class NavigationTests
    {
        /// <summary>
        /// Counts each OnClosing call, keeps the pop callback it was given and returns KeepOpen.
        /// Returning true leaves the page on the stack until the test calls the stored Pop itself.
        /// </summary>
        class ClosingPage : MiracleContentPage
        {
            public bool KeepOpen;
            public Action Pop;
            public int Asked;

            public override bool OnClosing(Action pop)
            {
                Asked++;
                Pop = pop;
                return KeepOpen;
            }
        }

        [Fact]
        public void ProgressViewGrowsWithProgressAndResetsAfterCompletion()
        {
            TestApp.Start();
            var bar = ((MiracleNavigationPageRenderer)TestApp.Root).NavigationBar;
            // Single() requires the bar to hold exactly one subview, the progress view.
            var progress = bar.Subviews.Single();

            AppController.GetInstance().UpdateProgress(0.5f);
            TestApp.DrainUntil(() => progress.Frame.Width > 0);
            // Progress 0.5 on a 375-point-wide bar gives a width of 187.5. The top edge sits 5
            // points above the bar's bottom edge.
            Assert.Equal(375 / 2.0, (double)progress.Frame.Width);
            Assert.Equal((double)bar.Frame.Height - 5, (double)progress.Frame.Y);

            AppController.GetInstance().UpdateProgress(1f);
            TestApp.DrainUntil(() => progress.Frame.Width == 375);
            // After filling to full width the strip must fall back to zero, so this wait is given
            // a larger limit than the default.
            TestApp.DrainUntil(() => progress.Frame.Width == 0, 4000);

            // Progress updates sent just before and just after the renderer is disposed must not
            // throw; the test passes if both drains finish.
            AppController.GetInstance().UpdateProgress(1f);
            MainQueue.Drain();
            ((IDisposable)TestApp.Root).Dispose();
            AppController.GetInstance().UpdateProgress(0.5f);
            MainQueue.Drain();
        }

        [Fact]
        public void BarTakesThePageColoursElseTheTheme()
        {
            TestApp.Start();
            var themed = ((MiracleNavigationPageRenderer)TestApp.Root).NavigationBar;
            // A page with no bar colours of its own gets the theme's accent and accent-text
            // colours.
            Assert.Equal(AppTheme.Current.AccentColor.ToUIColor(), themed.BarTintColor);
            Assert.Equal(AppTheme.Current.AccentTextColor.ToUIColor(), themed.TintColor);

            var red = new Color(1, 0, 0);
            var white = new Color(1, 1, 1);
            var page = new MiracleNavigationPage(new MiracleContentPage()) { BarBackgroundColor = red, BarTextColor = white };
            // Replacing the window's root controller makes TestApp.Root the renderer of this new
            // page.
            UIApplication.SharedApplication.KeyWindow.RootViewController = page.CreateViewController();
            var bar = ((MiracleNavigationPageRenderer)TestApp.Root).NavigationBar;
            Assert.Equal(red.ToUIColor(), bar.BarTintColor);
            Assert.Equal(white.ToUIColor(), bar.TintColor);
            // BarTextColor drives both the button tint and the title text colour.
            Assert.Equal(white.ToUIColor(), bar.TitleTextAttributes.ForegroundColor);
        }

        [Fact]
        public void GoingBackAsksThePageWhetherToCloseNow()
        {
            TestApp.Start();
            var nav = TestApp.MainPage;
            var bar = ((MiracleNavigationPageRenderer)TestApp.Root).NavigationBar;

            var leaving = new ClosingPage();
            nav.PushAsync(leaving);
            MainQueue.Drain();
            bar.TapBack();
            MainQueue.Drain();
            Assert.Equal(1, leaving.Asked);
            // KeepOpen defaults to false, so the back tap pops at once and only the root page is
            // left.
            Assert.Single(nav.Navigation.NavigationStack);

            var staying = new ClosingPage { KeepOpen = true };
            nav.PushAsync(staying);
            MainQueue.Drain();
            bar.TapBack();
            MainQueue.Drain();
            // With KeepOpen true the back tap is held; the pop completes only once the stored
            // callback runs.
            Assert.Same(staying, nav.Navigation.NavigationStack.Last());
            staying.Pop();
            MainQueue.Drain();
            Assert.Single(nav.Navigation.NavigationStack);

            var deep = new ClosingPage { KeepOpen = true };
            nav.PushAsync(new ContentPage());
            nav.PushAsync(deep);
            MainQueue.Drain();
            nav.PopToRootAsync();
            MainQueue.Drain();
            // PopToRootAsync also asks the top page, so root, the plain page and deep (3 pages)
            // stay until deep.Pop pops all the way back to root.
            Assert.Equal(3, nav.Navigation.NavigationStack.Count);
            deep.Pop();
            MainQueue.Drain();
            Assert.Single(nav.Navigation.NavigationStack);
        }
    }
}
