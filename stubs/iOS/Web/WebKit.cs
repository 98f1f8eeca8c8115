// Stand-in for WebKit (Xamarin.iOS): WKWebView loads over HTTP (no rendering), its delegates hear it on MainQueue.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;
using UIKit;

namespace WebKit
{
    /// <summary>
    /// Imitates WebKit's web view without rendering: a load fetches the request off the main thread
    /// and reports start, commit and finish to the navigation delegate through MainQueue, while
    /// keeping back/forward history. Public helpers let callers act as page script calling alert,
    /// confirm or prompt, or opening a link in a new window through the UI delegate.
    /// </summary>
    public enum WKNavigationType { LinkActivated, FormSubmitted, BackForward, Reload, FormResubmitted, Other = -1 }

    public partial class WKNavigation : NSObject { }

    public partial class WKWindowFeatures : NSObject { }

    public partial class WKPreferences : NSObject
    {
        public bool JavaScriptEnabled { get; set; } = true;
    }

    public partial class WKWebViewConfiguration : NSObject
    {
        public WKPreferences Preferences { get; set; } = new WKPreferences();
    }

    public partial class WKFrameInfo : NSObject
    {
        public bool MainFrame { get; set; }
        public NSUrlRequest Request { get; set; }
    }

    public partial class WKNavigationAction : NSObject
    {
        public WKNavigationType NavigationType { get; set; }
        public NSUrlRequest Request { get; set; }
        public WKFrameInfo SourceFrame { get; set; }
        public WKFrameInfo TargetFrame { get; set; }
    }

    public partial class WKNavigationDelegate : NSObject
    {
        public virtual void DidStartProvisionalNavigation(WKWebView webView, WKNavigation navigation) { }
        public virtual void DidCommitNavigation(WKWebView webView, WKNavigation navigation) { }
        public virtual void DidFinishNavigation(WKWebView webView, WKNavigation navigation) { }
        public virtual void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error) { }
        public virtual void DidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error) { }

        public virtual void DidReceiveAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge,
            Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler) =>
            completionHandler(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
    }

    // The base methods do what WebKit does without a UI delegate.
    public partial class WKUIDelegate : NSObject
    {
        public virtual WKWebView CreateWebView(WKWebView webView, WKWebViewConfiguration configuration, WKNavigationAction navigationAction, WKWindowFeatures windowFeatures) => null;

        public virtual void RunJavaScriptAlertPanel(WKWebView webView, string message, WKFrameInfo frame, Action completionHandler) => completionHandler();

        public virtual void RunJavaScriptConfirmPanel(WKWebView webView, string message, WKFrameInfo frame, Action<bool> completionHandler) => completionHandler(false);

        public virtual void RunJavaScriptTextInputPanel(WKWebView webView, string prompt, string defaultText, WKFrameInfo frame, Action<string> completionHandler) => completionHandler(null);
    }

    public partial class WKWebView : UIView
    {
        readonly BrowsingHistory history = new BrowsingHistory();
        CancellationTokenSource cts;

        public WKWebView(CGRect frame, WKWebViewConfiguration configuration) : base(frame) { Configuration = configuration; }

        public WKWebViewConfiguration Configuration { get; }
        public WKNavigationDelegate NavigationDelegate { get; set; }
        public WKUIDelegate UIDelegate { get; set; }
        public NSUrl Url { get; private set; }
        public bool IsLoading { get; private set; }
        public double EstimatedProgress { get; private set; }
        public bool CanGoBack => history.CanGoBack;
        public bool CanGoForward => history.CanGoForward;

        // Stand-in: the text of the last page loaded (no rendering).
        public string LoadedText { get; private set; }

        internal override string ScreenText => Url?.AbsoluteString;

        public WKNavigation LoadRequest(NSUrlRequest request) => Load(request, 0);

        public WKNavigation GoBack() => CanGoBack ? Load(history.At(-1), -1) : null;

        public WKNavigation GoForward() => CanGoForward ? Load(history.At(1), 1) : null;

        // No JavaScript engine: scripts run nowhere.
        public Task<NSObject> EvaluateJavaScriptAsync(string javascript) => Task.FromResult<NSObject>(null);

        WKNavigation Load(NSUrlRequest request, int step)
        {
            // A newer load cancels the older one silently, so the older load's pending callbacks
            // are dropped; WebKit instead reports the cancelled navigation to
            // DidFailProvisionalNavigation.
            cts?.Cancel();
            var c = cts = new CancellationTokenSource();
            void Post(Action action) => MainQueue.Post(() => { if (!c.IsCancellationRequested) action(); });
            var navigation = new WKNavigation();
            Url = request.Url;
            IsLoading = true;
            EstimatedProgress = 0.1;
            Post(() => NavigationDelegate?.DidStartProvisionalNavigation(this, navigation));
            var sender = new NSUrlConnection(request);
            Action<NSUrlAuthenticationChallenge> ask = challenge => Post(() =>
            {
                Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> answer = (d, credential) => challenge.Answer.TrySetResult((d, credential));
                if (NavigationDelegate == null)
                    answer(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
                else
                    NavigationDelegate.DidReceiveAuthenticationChallenge(this, challenge, answer);
            });
            Task.Run(async () =>
            {
                var r = await UrlLoader.Run(request, sender, ask, c.Token);
                if (r != null)
                    Post(() => Finish(request, step, navigation, r));
            });
            return navigation;
        }

        void Finish(NSUrlRequest request, int step, WKNavigation navigation, UrlLoadResult r)
        {
            IsLoading = false;
            // Every error here goes to DidFailProvisionalNavigation, and commit and finish both
            // come only after the whole download. WebKit commits once content starts to arrive and
            // reports errors after that to DidFailNavigation.
            if (r.Error != null)
            {
                NavigationDelegate?.DidFailProvisionalNavigation(this, navigation, r.Error);
                return;
            }
            Url = r.Response.Url;
            LoadedText = r.Text;
            history.Loaded(request, step);
            NavigationDelegate?.DidCommitNavigation(this, navigation);
            EstimatedProgress = 1;
            NavigationDelegate?.DidFinishNavigation(this, navigation);
        }

        WKFrameInfo MainFrameInfo() =>
            new WKFrameInfo { MainFrame = true, Request = history.Current ?? new NSUrlRequest(Url ?? new NSUrl("about:blank")) };

        // Stand-in input: the page's JavaScript calls alert/confirm/prompt or opens a link in a new window (target=_blank).
        public Task RunJavaScriptAlert(string message)
        {
            var done = new TaskCompletionSource<bool>();
            (UIDelegate ?? new WKUIDelegate()).RunJavaScriptAlertPanel(this, message, MainFrameInfo(), () => done.TrySetResult(true));
            return done.Task;
        }

        public Task<bool> RunJavaScriptConfirm(string message)
        {
            var done = new TaskCompletionSource<bool>();
            (UIDelegate ?? new WKUIDelegate()).RunJavaScriptConfirmPanel(this, message, MainFrameInfo(), ok => done.TrySetResult(ok));
            return done.Task;
        }

        public Task<string> RunJavaScriptPrompt(string prompt, string defaultText)
        {
            var done = new TaskCompletionSource<string>();
            (UIDelegate ?? new WKUIDelegate()).RunJavaScriptTextInputPanel(this, prompt, defaultText, MainFrameInfo(), text => done.TrySetResult(text));
            return done.Task;
        }

        public WKWebView OpenInNewWindow(string url)
        {
            var target = Url == null ? new Uri(url) : new Uri(new Uri(Url.AbsoluteString), url);
            var action = new WKNavigationAction
            {
                NavigationType = WKNavigationType.LinkActivated,
                Request = new NSUrlRequest(new NSUrl(target.AbsoluteUri)),
                SourceFrame = MainFrameInfo(),
            };
            return (UIDelegate ?? new WKUIDelegate()).CreateWebView(this, Configuration, action, new WKWindowFeatures());
        }
    }
}
