/*
 * Contract for a disposable browser view with navigation, history checks and top-bar control.
 */
using UIKit;

namespace BraraTor.iOS.UI.Renderers.Support.WebView
{
	public interface IWebBrowser : System.IDisposable
	{
		bool CanGoForward { get; }
		bool CanGoBack { get; }
		UIView View { get; }
		void Navigate(string url);
		void GoForward();
		void GoBack();
		void ToggleTopBar();
		void ThemeTopBar();
	}
}
