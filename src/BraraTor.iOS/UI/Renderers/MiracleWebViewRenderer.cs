/*
 * Hosts the shared web view through a browser wrapper chosen by OS version, with one
 * implementation for iOS 8 and later and another for older systems. The wrapper's view becomes the
 * native control, and property changes are forwarded to it: a new Source navigates to its URL, the
 * open-external flag calls ToggleTopBar, and the top bar's colour, icon and message properties
 * call ThemeTopBar. The wrapper is disposed when the element is replaced.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using BraraTor.UI.Controls;
using BraraTor.iOS.UI.Renderers;
using Foundation;
using UIKit;
using Xamarin.Forms.Internals;
using BraraTor.iOS.UI.Renderers.Support.WebView;

[assembly: ExportRenderer(typeof(MiracleWebView), typeof(MiracleWebViewRenderer))]
namespace BraraTor.iOS.UI.Renderers
{
    class MiracleWebViewRenderer : ViewRenderer<MiracleWebView, UIView>
    {
        IWebBrowser browser = null;
        UIView pageView;

        protected override void OnElementChanged(ElementChangedEventArgs<MiracleWebView> e)
        {
            // The native view stretches with its superview in both width and height.
            AutoresizingMask = (UIViewAutoresizing.FlexibleHeight | UIViewAutoresizing.FlexibleWidth);
            if (e.OldElement != null)
            {
                // Unsubscribe
                if (browser != null)
                    browser.Dispose();
                browser = null;
            }

            if (e.NewElement != null)
            {
                // True on iOS 8.0 or any later version.
                if (UIDevice.CurrentDevice.CheckSystemVersion(8, 0))
                {
                    browser = new iOS.UI.Renderers.Support.WebView.WebBrowserForIOS8(
                        e.NewElement);
                }
                else
                {
                    browser = new iOS.UI.Renderers.Support.WebView.WebBrowserForIOS7(e.NewElement);
                }
                SetNativeControl(browser.View);
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            try
            {
                if (e.PropertyName == MiracleWebView.SourceProperty.PropertyName)
                {
					// Navigation needs both a live wrapper and a non-null Source.
					if (browser != null && Element.Source != null)
						browser.Navigate(Element.Source.Url);
                }
                else if (e.PropertyName == MiracleWebView.ShowOpenExternalProperty.PropertyName)
                {
					// The wrapper may be null after the element is removed, so each forwarded
					// change checks it first.
					if (browser != null)
						browser.ToggleTopBar();
				}
                else if (e.PropertyName == MiracleWebView.OpenExternalBackgroundColorProperty.PropertyName ||
                    e.PropertyName == MiracleWebView.OpenExternalIconProperty.PropertyName ||
                    e.PropertyName == MiracleWebView.OpenExternalMessageProperty.PropertyName ||
                    e.PropertyName == MiracleWebView.OpenExternalTextColorProperty.PropertyName)
                {
					if (browser != null)
						browser.ThemeTopBar();
				}
            }
            catch
            {
                throw;
            }
        }

        void SetSize()
        {
            // Size webview to page content
            Control.SizeToFit();
        }

        void MiracleWebViewRenderer_LoadStarted(object sender, EventArgs e)
        {
            Console.WriteLine("Loading Started");
        }

        void MiracleWebViewRenderer_LoadFinished(object sender, EventArgs e)
        {
            Console.WriteLine("Loading Complete");
        }

        void MiracleWebViewRenderer_LoadError(object sender, UIWebErrorArgs e)
        {
            // Writes the error's numeric code and description to the console.
            Console.WriteLine("Error " + e.Error.Code + ": " + e.Error.Description);
        }

    }
}
