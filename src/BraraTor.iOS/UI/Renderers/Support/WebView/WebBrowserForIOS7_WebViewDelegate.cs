/*
 * Web view delegate that lets every load start and keeps the status bar network indicator on while
 * pages load. It replaces the page with an error message when a load fails.
 */
using System;
using UIKit;
using Foundation;

namespace BraraTor.iOS.UI.Renderers.Support.WebView
{
	
	class WebViewDelegate : UIWebViewDelegate {

		#region implemented abstract members of UIWebViewDelegate

		public override bool ShouldStartLoad (UIWebView webView, NSUrlRequest request, UIWebViewNavigationType navigationType)
		{
			Console.WriteLine ("WebView starting load");
			return true;
		}

		public override void LoadStarted (UIWebView webView)
		{
			Console.WriteLine ("WebView load started.");
			UIApplication.SharedApplication.NetworkActivityIndicatorVisible = true;

			if(webView.IsLoading) Console.WriteLine ("Still Loading Webview");
		}

		public override void LoadingFinished (UIWebView webView)
		{
			// Turns the indicator off only once no frame is still loading, since one page can
			// finish several loads.
			if(!webView.IsLoading) {
				Console.WriteLine ("WebView is done loading");
				UIApplication.SharedApplication.NetworkActivityIndicatorVisible = false;
			}
		}

		public override void LoadFailed (UIWebView webView, NSError error)
		{
			UIApplication.SharedApplication.NetworkActivityIndicatorVisible = false;

			// Shows the error text inline, then stops loading to end the failed load.
			webView.LoadHtmlString(String.Format("<html><center><font size=+5 color='red'>An error occurred:<br>{0}</font></center></html>",error.LocalizedDescription),null);

			// Stop the loading process after the initial error dialog is shown. 
			webView.StopLoading ();
		}

		#endregion
	}
}
