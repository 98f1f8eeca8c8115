/*
 * Abstract view controller that stacks, top to bottom, a tappable top bar, a 2-point progress bar,
 * a 44-point toolbar with back and forward buttons around a spinner, and a web view of type T.
 * Subclasses create webView before calling base.ViewDidLoad, which adds it to the view, and they
 * supply navigation through the abstract members. ViewWillLayoutSubviews places each piece from
 * topbarHeight, which ToggleTopBar sets to 30 or 0 depending on whether the element shows its
 * open-external bar. Dispose releases the native views the controller created.
 */
using System;
using CoreGraphics;
using UIKit;
using BraraTor.iOS.UI.Support;
using BraraTor.Logging;
using System.Runtime.CompilerServices;
using BraraTor.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;

namespace BraraTor.iOS.UI.Renderers.Support.WebView
{
	/// <summary>
	/// Base class for the WebView controller
	/// Implements the default functionality shared by all versions of the WebView controller
	/// </summary>
	public abstract class BaseWebBrowser<T> : UIViewController, IWebBrowser where T : UIView
	{
		
		static Logger log = Logger.GetInstance("BaseWebBrowser");

		protected T webView;
		protected UIProgressView progressBar;
		protected UIActivityIndicatorView progressSpinner;
		protected MiracleWebView element;
		protected UIToolbar toolbar;
		protected UIBarButtonItem backButton;
		protected UIBarButtonItem forwardButton;
		protected UIButton topBar;
		/// <summary>
		/// Height of the top bar in points; every row below it is offset by this value.
		/// </summary>
		int topbarHeight = 30;

        public BaseWebBrowser (BraraTor.UI.Controls.MiracleWebView element)
		{
			this.element = element;
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			toolbar = new UIToolbar ();

			topBar = new UIButton (new CGRect (0, 0, View.Frame.Width, this.topbarHeight));
			topBar.ImageEdgeInsets = new UIEdgeInsets (0, -30, 0, 0);
			topBar.ImageView.Frame = new CGRect (0f, 0f, topbarHeight, topbarHeight);

			// Tapping the bar opens the element's source URL outside the app; a URL that Uri
			// cannot parse is logged rather than thrown.
			topBar.AddGestureRecognizer (new UITapGestureRecognizer (() => {
				if(element.Source != null) {
					try {
						Device.OpenUri(new Uri(element.Source.Url));
					} catch(Exception e) {
						log.error("Unable to open web view as url is invalid. URL = " + element.Source, e);
					}
				}
			}));

			progressSpinner = new UIActivityIndicatorView (UIActivityIndicatorViewStyle.Gray);
			progressSpinner.Frame = new CGRect (0f, this.topbarHeight, 30f, 30f);
			progressBar = new UIProgressView (UIProgressViewStyle.Bar);
			progressBar.Alpha = 0;

			backButton = new UIBarButtonItem ("Back", UIBarButtonItemStyle.Bordered, (object sender, EventArgs e) => {
				GoBack ();
			});
			backButton.TintColor = UIColor.Red;

			forwardButton = new UIBarButtonItem ("Forward", UIBarButtonItemStyle.Bordered, (object sender, EventArgs e) => {
				GoForward ();
			});
			forwardButton.TintColor = UIColor.Red;

			// Puts the spinner in the toolbar's middle slot, between the back and forward buttons.
			var refreshBtn = new UIBarButtonItem (progressSpinner);

			toolbar.SetItems (new UIBarButtonItem[]{
				new UIBarButtonItem (UIBarButtonSystemItem.FlexibleSpace),
				backButton,
				new UIBarButtonItem (UIBarButtonSystemItem.FlexibleSpace),
				refreshBtn,
				new UIBarButtonItem (UIBarButtonSystemItem.FlexibleSpace),
				forwardButton,
				new UIBarButtonItem (UIBarButtonSystemItem.FlexibleSpace)
			}, true);
			toolbar.BarTintColor = UIColor.White;
			toolbar.BarStyle = UIBarStyle.Black;
			
			View.Add (topBar);
			View.Add (progressBar);
			View.Add (toolbar);
			// Subclasses assign webView before this point, since it is added here and framed in
			// ViewWillLayoutSubviews.
			View.Add (webView);

			// Runs after the bar was added above, so it removes the bar and zeroes topbarHeight
			// when the element hides it.
			ToggleTopBar ();
			ThemeTopBar ();

			View.BackgroundColor = UIColor.White;
			if(element.Source != null) Navigate(element.Source.Url);
		}

		/// <summary>
		/// Loads the image through the handler for its source type and sets it for the normal state
		/// once ready; async void, so callers do not wait, and a null source leaves the image
		/// unchanged.
		/// </summary>
		async void SetImageAsync(UIButton uIButton, ImageSource imageSource)
		{
			if(imageSource != null) {
				uIButton.SetImage (await MiracleUtils.GetHandler (imageSource).LoadImageAsync (imageSource), UIControlState.Normal);
			}
		}

		public override void ViewWillLayoutSubviews ()
		{
				topBar.Frame = new CGRect (0, 0, View.Frame.Width, this.topbarHeight);
				progressBar.Frame = new CGRect (0, this.topbarHeight, View.Frame.Width, 2);
				toolbar.Frame = new CGRect (0, this.topbarHeight + 2, View.Frame.Width, 44);
				// With a 30-point bar the rows stack as 0, 30 and 32, and the web view starts at
				// 76 and takes the remaining height.
				webView.Frame = new CGRect (0, this.topbarHeight + 46, View.Frame.Width, View.Frame.Height - (this.topbarHeight + 46));
				base.ViewWillLayoutSubviews ();

		}

		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);

			// Only when popped or dismissed, not when merely covered, it dismisses and hides the
			// status bar network indicator that the web view delegate turns on.
			if (IsMovingFromParentViewController || IsBeingDismissed) {
				DismissViewController (true, null);
				UIApplication.SharedApplication.NetworkActivityIndicatorVisible = false;
			}
		}

		protected override void Dispose (bool disposing)
		{
			// Each native view is disposed and its field cleared, so later null checks on webView
			// skip work; the element is only released, not disposed.
			if (webView != null)
				webView.Dispose ();
			webView = default(T);
			if (progressBar != null)
				progressBar.Dispose ();
			progressBar = null;
			if (progressSpinner != null)
				progressSpinner.Dispose ();
			progressSpinner = null;
			if (toolbar != null)
				toolbar.Dispose ();
			toolbar = null;
			if (backButton != null)
				backButton.Dispose ();
			backButton = null;
			if (forwardButton != null)
				forwardButton.Dispose ();
			forwardButton = null;
			element = null;
			base.Dispose (disposing);
		}

		#region IWebBrower implementation

		public abstract void Navigate (string url);

		/// <summary>
		/// Go Forward to the next page in history
		/// </summary>
		public abstract void GoForward ();

		/// <summary>
		/// Goes back to the previous page in the history
		/// </summary>
		public abstract void GoBack ();

		public abstract bool CanGoForward { get; }

		public abstract bool CanGoBack { get; }

		public virtual	void ToggleTopBar() {
			// Acts only on a change: it re-adds the bar with height 30 or removes it with height
			// 0, and otherwise topbarHeight keeps its value.
			if(element.ShowOpenExternal && topBar.Superview == null) {
				this.topbarHeight = 30;
				View.AddSubview(this.topBar);	
			} else if(!element.ShowOpenExternal && topBar.Superview != null) {
				this.topbarHeight = 0;
				topBar.RemoveFromSuperview();
			}

			// redraw the view
			View.SetNeedsDisplay();
		}

		public virtual void ThemeTopBar()
		{
		    topBar.BackgroundColor = element.OpenExternalBackgroundColor.ToUIColor();
			topBar.SetTitle(element.OpenExternalMessage, UIControlState.Normal);
			topBar.SetTitleColor (element.OpenExternalTextColor.ToUIColor(), UIControlState.Normal);
			SetImageAsync (topBar,element.OpenExternalIcon);
		}

		#endregion


	}
}
