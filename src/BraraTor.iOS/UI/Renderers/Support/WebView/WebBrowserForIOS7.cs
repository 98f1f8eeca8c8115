using System;
using BraraTor.Logging;
using UIKit;
using CoreGraphics;
using Foundation;

namespace BraraTor.iOS.UI.Renderers.Support.WebView
{
	/// <summary>
	/// A controller class for the WebView in iOS 7.
	/// Inherits from @see BaseWebBrowser
	/// Uses the UIWebView class.
	/// </summary>
	public class WebBrowserForIOS7 : BaseWebBrowser<UIWebView>
	{
		static Logger log = Logger.GetInstance("WebBrowserForIOS7");
		NSUrlConnection connection;
		public WebBrowserForIOS7 (BraraTor.UI.Controls.MiracleWebView element) : base (element)
		{
		}

		public override void ViewDidLoad ()
		{
			// Must exist before base.ViewDidLoad adds it to the view. Its frame is replaced on
			// every layout pass.
			webView = new UIWebView (new CGRect (0, 46, View.Frame.Width, View.Frame.Height));
			webView.AutoresizingMask = (UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight);
			base.ViewDidLoad ();


			webView.Delegate = new WebViewDelegate ();
			backButton.Enabled = webView.CanGoBack;
			forwardButton.Enabled = webView.CanGoForward;
			if(element.Source != null) Navigate(element.Source.Url);
		}

		public override void Navigate (string url)
		{
			if (webView != null) {
				// Only one side connection is kept, so an earlier one is cancelled before its
				// delegate can answer challenges for a stale url. The final true starts it
				// immediately, next to the web view's own load.
				if (connection != null) connection.Cancel ();
				connection = new NSUrlConnection (new NSUrlRequest (new NSUrl (url)), new RxTermNsurlConnectionDelegate (element) { _webview = webView }, true);
				webView.LoadRequest (new NSUrlRequest (new NSUrl (url)));
			}
		}

		/// <summary>
		/// Go Forward to the next page in history
		/// </summary>
		public override void GoForward ()
		{
			if (webView != null && webView.CanGoForward)
				webView.GoForward ();
		}

		/// <summary>
		/// Goes back to the previous page in the history
		/// </summary>
		public override void GoBack ()
		{
			if (webView != null && webView.CanGoBack)
				webView.GoBack ();
		}

		public override bool CanGoForward {
			get {
				return webView != null && webView.CanGoForward;
			}
		}

		public override bool CanGoBack {
			get {
				return  webView != null && webView.CanGoBack;
			}				
		}

		protected override void Dispose (bool disposing)
		{
			// Cancelling stops further delegate callbacks for the side connection once the
			// controller is disposed.
			if (connection != null) connection.Cancel ();
			base.Dispose (disposing);
		}


	}
}
