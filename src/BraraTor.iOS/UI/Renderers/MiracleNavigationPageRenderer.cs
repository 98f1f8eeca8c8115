/*
 * Customizes the iOS navigation controller for MiracleNavigationPage. It draws a thin progress bar
 * under the navigation bar, driven by the app controller's progress events. It applies theme or
 * page-specified bar colors each time the view appears. It also routes pops through
 * ShouldPopViewController, which hands the top MiracleContentPage a callback that performs the
 * real pop. ShouldPopItem intercepts the back button for the top item and sends it through
 * PopViewController. ShouldPopViewController returns false on each path, so the pop overrides
 * return null and the actual navigation happens only through the callback they pass in.
 */
using BraraTor.Logging;
using BraraTor.UI.Pages.Base;
using BraraTor.UI.Pages.Models;
using BraraTor.UI.Theme;
using System;
using System.Linq;
using System.Threading.Tasks;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;

namespace BraraTor.iOS.UI.Renderers
{
    public class MiracleNavigationPageRenderer : NavigationRenderer
    {
        private MiracleNavigationPage page;
        private UIView view;
        private UIView progressView;
        private bool bEventSet = false;

        private static Logger log = Logger.GetInstance("MiracleNavigationPageRenderer");

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            // The app controller outlives this renderer, so the handler is removed to stop a
            // detached renderer from receiving progress updates.
            if (e.OldElement != null)
            {
                ((AppDelegate)UIApplication.SharedApplication.Delegate).appController.OnProgressUpdate -= OnProgressUpdate;
                page = null;
                view = null;
                progressView = null;
            }
            if (e.NewElement != null)
            {

                if (!bEventSet)
                {
                    page = e.NewElement as MiracleNavigationPage;
                    view = base.NativeView;

                    // The bar is 5 points high at the bottom edge of the navigation bar and starts
                    // at zero width. Subscribing in the same block adds the handler once per
                    // created bar.
                    if (progressView == null)
                    {
                        progressView = new UIView(new CoreGraphics.CGRect(0, NavigationBar.Frame.Height - 5, 0, 5));
                        progressView.BackgroundColor = UIColor.Yellow;
                        NavigationBar.AddSubview(progressView);

                        AppDelegate appDelegate = (AppDelegate)UIApplication.SharedApplication.Delegate;
                        appDelegate.appController.OnProgressUpdate += OnProgressUpdate;
                    }
                }

            }
        }

        private void OnProgressUpdate(object sender, EventArgs e)
        {
            // The event args must be AppProgressUpdateEventArgs; progress is a fraction where 1
            // means complete. The locals capture the current views so the queued closure still has
            // them if the fields are cleared before it runs.
            float progress = (e as AppProgressUpdateEventArgs).progress;
            UIView progressView = this.progressView, view = this.view;
            Device.BeginInvokeOnMainThread(async () =>
            {

                CoreGraphics.CGRect rect = progressView.Frame;
                CoreGraphics.CGSize size = rect.Size;

                // For example, a 375-point-wide view at progress 0.4 gives a 150-point bar.
                size.Width = view.Frame.Size.Width * progress;

                rect.Size = size;
                progressView.Frame = rect;



                // When progress completes, the full bar stays visible for two seconds and then
                // collapses to zero width.
                if (progress >= 1)
                {
                    await Task.Delay(2000);
                    rect = progressView.Frame;
                    size = rect.Size;
                    size.Width = 0;

                    rect.Size = size;
                    progressView.Frame = rect;
                }
            });
        }

        /// <summary>
        /// Runs on every appearance, so bar colors follow the current theme and page values.
        /// Interactive swipe-back is switched off, leaving pops to the bar and to code.
        /// </summary>
        public override void ViewWillAppear(bool animated)

        {
            base.ViewWillAppear(animated);
            this.HidesBottomBarWhenPushed = true;
            this.InteractivePopGestureRecognizer.Enabled = false;

            UIColor accentColor = AppTheme.Current.AccentColor.ToUIColor();
            Color accentTextColor = AppTheme.Current.AccentTextColor;

            // If Element is not a MiracleNavigationPage, the as-cast gives null and reading
            // BarBackgroundColor throws. The catch then falls back to the accent color.
            try
            {

                Color barColor = (Element as MiracleNavigationPage).BarBackgroundColor;
                if (Element is MiracleNavigationPage && barColor != Color.Default) NavigationBar.BarTintColor = barColor.ToUIColor();
                else NavigationBar.BarTintColor = accentColor;

            }
            catch (System.Exception)
            {
                NavigationBar.BarTintColor = accentColor;
            }

            Color barTextColor = (Element as MiracleNavigationPage).BarTextColor;
            // One color serves both the title and the bar button tint; Color.Default falls back to
            // the theme's accent text color.
            Color activeColor = barTextColor != Color.Default ? barTextColor : accentTextColor;

            NavigationBar.TitleTextAttributes = new UIStringAttributes()
            {
                ForegroundColor = activeColor.ToUIColor()
            };

            NavigationBar.TintColor = activeColor.ToUIColor();

            if (ViewController != null) ViewController.HidesBottomBarWhenPushed = true;
        }


        /// <summary>
        /// Exported under the navigation bar delegate selector. For the top item it returns false,
        /// so the bar does not pop by itself, and it routes through PopViewController so the
        /// closing check runs. Other items are allowed to pop.
        /// </summary>
        [Foundation.Export("navigationBar:shouldPopItem:")]
        public bool ShouldPopItem(UIKit.UINavigationBar navigationBar, UIKit.UINavigationItem item)
        {

            if (item == ViewControllers.Last().NavigationItem)
            {
                PopViewController(true);
                return false;
            }
            else return true;
        }

        /// <summary>
        /// If the top page is a MiracleContentPage, it is handed the pop callback. When OnClosing
        /// returns true, the pop is left to the page; otherwise the callback runs here. Both paths
        /// return false.
        /// </summary>
        public virtual bool ShouldPopViewController(UIKit.UIViewController controller, Action pop)
        {


            bool ret = true;

            var last = page.Navigation.NavigationStack.Last();

            if (last is MiracleContentPage)
            {

                var contentPage = last as MiracleContentPage;

                ret = !contentPage.OnClosing(pop);

            }

            if (ret)
            {
                pop();
                return false;
            }

            return ret;
        }

        public override UIKit.UIViewController PopViewController(bool animated)
        {
            // The callback logs failures of the base pop instead of throwing; the callbacks in the
            // other two overrides have no such catch.
            if (!ShouldPopViewController(this.ViewControllers.Last(), () => {

                try
                {
                    base.PopViewController(animated);
                }
                catch (Exception ex)
                {
                    log.error("Unable to pop view", ex);
                }

            })) return null;

            return base.PopViewController(animated);
        }

        public override UIKit.UIViewController[] PopToRootViewController(bool animated)
        {

            if (!ShouldPopViewController(this.ViewControllers.Last(), () => base.PopToRootViewController(animated))) return null;
            return base.PopToRootViewController(animated);
        }

        public override UIKit.UIViewController[] PopToViewController(UIKit.UIViewController viewController, bool animated)
        {

            if (!ShouldPopViewController(this.ViewControllers.Last(), () => base.PopToViewController(viewController, animated))) return null;
            return base.PopToViewController(viewController, animated);
        }


    }
}
