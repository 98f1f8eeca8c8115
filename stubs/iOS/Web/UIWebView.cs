// Stand-in for UIKit.UIWebView and its delegate (Xamarin.iOS): loads over HTTP (no rendering), the delegate hears it on MainQueue.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;

namespace UIKit
{
    public enum UIWebViewNavigationType { LinkClicked, FormSubmitted, BackForward, Reload, FormResubmitted, Other }

    public class UIWebErrorArgs : EventArgs
    {
        public UIWebErrorArgs(NSError error) { Error = error; }
        public NSError Error { get; set; }
    }

    public partial class UIWebViewDelegate : NSObject
    {
        public virtual bool ShouldStartLoad(UIWebView webView, NSUrlRequest request, UIWebViewNavigationType navigationType) => true;
        public virtual void LoadStarted(UIWebView webView) { }
        public virtual void LoadingFinished(UIWebView webView) { }
        public virtual void LoadFailed(UIWebView webView, NSError error) { }
    }

    // No authentication delegate: a 401 is answered with the session credential an NSUrlConnection to the same host left.
    public partial class UIWebView : UIView
    {
        readonly BrowsingHistory history = new BrowsingHistory();
        CancellationTokenSource cts;

        public UIWebView(CGRect frame) : base(frame) { }

        public UIWebViewDelegate Delegate { get; set; }
        public NSUrlRequest Request { get; private set; }
        public bool IsLoading { get; private set; }
        public bool ScalesPageToFit { get; set; }
        public UIScrollView ScrollView { get; } = new UIScrollView();
        public bool CanGoBack => history.CanGoBack;
        public bool CanGoForward => history.CanGoForward;

        // Stand-in: the text of the last page loaded (no rendering).
        public string LoadedText { get; private set; }

        internal override string ScreenText => Request?.Url.AbsoluteString;

        public void LoadRequest(NSUrlRequest request) => Load(request, 0, UIWebViewNavigationType.Other);

        public void GoBack()
        {
            if (CanGoBack)
                Load(history.At(-1), -1, UIWebViewNavigationType.BackForward);
        }

        public void GoForward()
        {
            if (CanGoForward)
                Load(history.At(1), 1, UIWebViewNavigationType.BackForward);
        }

        public void StopLoading()
        {
            // A stopped load reports nothing to the delegate here, where UIWebView calls
            // LoadFailed with a cancelled error.
            cts?.Cancel();
            IsLoading = false;
        }

        public void LoadHtmlString(string htmlString, NSUrl baseUrl)
        {
            StopLoading();
            Request = new NSUrlRequest(baseUrl ?? new NSUrl("about:blank"));
            LoadedText = htmlString;
            MainQueue.Post(() =>
            {
                Delegate?.LoadStarted(this);
                Delegate?.LoadingFinished(this);
            });
        }

        void Load(NSUrlRequest request, int step, UIWebViewNavigationType navigationType)
        {
            cts?.Cancel();
            var c = cts = new CancellationTokenSource();
            void Post(Action action) => MainQueue.Post(() => { if (!c.IsCancellationRequested) action(); });
            Request = request;
            Post(() =>
            {
                if (Delegate != null && !Delegate.ShouldStartLoad(this, request, navigationType))
                    return;
                IsLoading = true;
                Delegate?.LoadStarted(this);
                Task.Run(async () =>
                {
                    var r = await UrlLoader.Run(request, null, null, c.Token);
                    if (r != null)
                        Post(() => Finish(request, step, r));
                });
            });
        }

        void Finish(NSUrlRequest request, int step, UrlLoadResult r)
        {
            IsLoading = false;
            if (r.Error != null)
            {
                Delegate?.LoadFailed(this, r.Error);
                return;
            }
            LoadedText = r.Text;
            history.Loaded(request, step);
            Delegate?.LoadingFinished(this);
        }
    }
}
