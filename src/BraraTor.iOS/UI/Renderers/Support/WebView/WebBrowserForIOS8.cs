/*
 * Hosts a WKWebView inside the browser screen supplied by BaseWebBrowser, together with back and
 * forward buttons, a progress bar and a spinner. MiracleUIDelegate shows JavaScript alert, confirm
 * and prompt calls as UIAlertControllers on the browser controller, and loads links that have no
 * target frame in the same view. MiracleNavigationDelegate drives the progress indicators and
 * button states through each navigation, and runs the element's auto-login script when a load
 * finishes or fails. It also answers HTTP authentication challenges, taking credentials from the
 * element, then from AppController storage keyed by host, then from the null-key lookup, and
 * finally from a login dialog. After two failed attempts, the dialog appears again with a hint.
 */
using System;
using CoreGraphics;
using Foundation;
using BraraTor.Logging;
using UIKit;
using WebKit;
using BraraTor.BL;
using BraraTor.UI.Controls;

namespace BraraTor.iOS.UI.Renderers.Support.WebView
{
    public class WebBrowserForIOS8 : BaseWebBrowser<WKWebView>
    {
        static Logger log = Logger.GetInstance("WebBrowserForIOS8");

        /// <summary>
        /// Null-safe because webView exists only after ViewDidLoad.
        /// </summary>
        public override bool CanGoForward 
        { 
            get { return webView != null && webView.CanGoForward; } 
        }

        public override bool CanGoBack 
        { 
            get { return webView != null && webView.CanGoBack; } 
        }

        public WebBrowserForIOS8(MiracleWebView element) : base(element)
        {
        }

        public override void ViewDidLoad()
        {
            // Created before base.ViewDidLoad runs, so the web view already exists at that point.
            // It starts 76 points down and is 76 points shorter than the controller's view, which
            // leaves that band at the top free.
            webView = new WKWebView(new CGRect(0, 76, View.Frame.Width, View.Frame.Height - 76), new WKWebViewConfiguration());

            base.ViewDidLoad();
            
            webView.NavigationDelegate = new MiracleNavigationDelegate(element, progressBar, progressSpinner, backButton, forwardButton);
            webView.UIDelegate = new MiracleUIDelegate(this);
            webView.Configuration.Preferences.JavaScriptEnabled = true;

            // A freshly created view has no history, so both buttons start disabled until the
            // navigation delegate updates them.
            backButton.Enabled = webView.CanGoBack;
            forwardButton.Enabled = webView.CanGoForward;
         
            // Loads the element's initial URL when one is set. With no source, the view stays
            // blank.
            if (element.Source != null)
                Navigate(element.Source.Url);
        }

        public override void Navigate(string url)
        {
            if (webView != null)
            {
                // Only spaces are escaped: "a b.html" becomes "a%20b.html", and every other
                // character reaches NSUrl unchanged. Calls made before ViewDidLoad are ignored
                // because webView is still null.
                webView.LoadRequest(new NSUrlRequest(new NSUrl(url.Replace(" ", "%20"))));
            }
        }

        public override void GoForward()
        {
            if (webView != null && webView.CanGoForward)
                webView.GoForward();
        }

        public override void GoBack()
        {
            if (webView != null && webView.CanGoBack)
                webView.GoBack();
        }
    }

    [Register("MiracleUIDelegate")]
    public class MiracleUIDelegate : WKUIDelegate
    {
        private UIViewController uiViewController;


        public MiracleUIDelegate(UIViewController uiViewController)
        {
            this.uiViewController = uiViewController;
        }

        /// <summary>
        /// A null TargetFrame means the page asked for a new window, for example through
        /// target="_blank". Loading the request in the existing view and returning null keeps that
        /// navigation in this view.
        /// </summary>
        public override WKWebView CreateWebView(WKWebView webView, WKWebViewConfiguration configuration, WKNavigationAction navigationAction, WKWindowFeatures windowFeatures)
        {
            if (navigationAction.TargetFrame == null)
            {
                webView.LoadRequest(navigationAction.Request);
                return null;
            }
            else
                return base.CreateWebView(webView, configuration, navigationAction, windowFeatures);
        }

        /// <summary>
        /// Uses the host of the calling frame as the alert title. WebKit requires completionHandler
        /// to be called, and tapping OK does that.
        /// </summary>
        public override void RunJavaScriptAlertPanel(WKWebView webView, string message, WKFrameInfo frame, Action completionHandler)
        {
            var alert = UIAlertController.Create(frame.Request.Url.Host, message, UIAlertControllerStyle.Alert);
            alert.AddAction(UIAlertAction.Create("OK", UIAlertActionStyle.Default, uiAction =>
            {
                completionHandler();
            }));
            uiViewController.PresentViewController(alert, true, null);
        }

        /// <summary>
        /// Cancel reports false and OK reports true, so the page's confirm() receives the user's
        /// choice.
        /// </summary>
        public override void RunJavaScriptConfirmPanel(WKWebView webView, string message, WKFrameInfo frame, Action<bool> completionHandler)
        {
            var alert = UIAlertController.Create(frame.Request.Url.Host, message, UIAlertControllerStyle.Alert);
            alert.AddAction(UIAlertAction.Create("Cancel", UIAlertActionStyle.Cancel, uiAction =>
            {
                completionHandler(false);
            }));
            alert.AddAction(UIAlertAction.Create("OK", UIAlertActionStyle.Default, uiAction =>
            {
                completionHandler(true);
            }));
            uiViewController.PresentViewController(alert, true, null);
        }

        /// <summary>
        /// The text field is captured in its configuration callback so the OK action can read it
        /// later. Cancel returns null, and OK returns whatever the user typed, starting from
        /// defaultText.
        /// </summary>
        public override void RunJavaScriptTextInputPanel(WKWebView webView, string prompt, string defaultText, WKFrameInfo frame, Action<string> completionHandler)
        {
            var alert = UIAlertController.Create(frame.Request.Url.Host, prompt, UIAlertControllerStyle.Alert);
            UITextField alertTextField = null;
            alert.AddTextField(uiTextField =>
            {
                uiTextField.Text = defaultText;
                alertTextField = uiTextField;
            });
            alert.AddAction(UIAlertAction.Create("Cancel", UIAlertActionStyle.Cancel, uiAction =>
            {
                completionHandler(null);
            }));
            alert.AddAction(UIAlertAction.Create("OK", UIAlertActionStyle.Default, uiAction =>
            {
                completionHandler(alertTextField.Text);
            }));
            uiViewController.PresentViewController(alert, true, null);
        }
    }

    [Register("MiracleNavigationDelegate")]
    public class MiracleNavigationDelegate : WKNavigationDelegate
    {
        /// <summary>
        /// These controls come from the hosting browser, which keeps them shared with it; this
        /// delegate only updates their state.
        /// </summary>
        private UIProgressView progressBar;
        private UIActivityIndicatorView progressSpinner;
        private UIBarButtonItem backButton;
        private UIBarButtonItem forwardButton;
        private MiracleWebView element;
        public bool isAuthenticated { get; set; }
        public bool isSSAuthenticated { get; set; }

        AppController appController = AppController.GetInstance();

        public MiracleNavigationDelegate(MiracleWebView element, UIProgressView progressView, UIActivityIndicatorView progressSpinner, UIBarButtonItem backButton, UIBarButtonItem forwardButton)
        {
            this.element = element;
            this.progressBar = progressView;
            this.progressSpinner = progressSpinner;
            this.backButton = backButton;
            this.forwardButton = forwardButton;
        }

        /// <summary>
        /// Resets the bar to 0, starts the spinner and turns the status-bar network indicator on.
        /// The bar fades in over 0.3 seconds after a 1-second delay.
        /// </summary>
        public override void DidStartProvisionalNavigation (WKWebView webView, WKNavigation navigation)
        {
            progressSpinner.StartAnimating();

            progressBar.SetProgress (0.0f, true);
            UIView.Animate (0.3, 1.0, UIViewAnimationOptions.CurveEaseInOut, () => progressBar.Alpha = 1.0f, null);

            UIApplication.SharedApplication.NetworkActivityIndicatorVisible = true;
        }

        public override void DidCommitNavigation (WKWebView webView, WKNavigation navigation)
        {
            // EstimatedProgress ranges from 0 to 1, and committing the navigation moves the bar to
            // its current value.
            progressBar.SetProgress ((float)webView.EstimatedProgress, true);
        }

        public override void DidFinishNavigation (WKWebView webView, WKNavigation navigation)
        {
            StopAllProgressAndAnimations (webView);            
            Console.WriteLine ("Loading Complete");
        }

        public override void DidFailNavigation (WKWebView webView, WKNavigation navigation, NSError error)
        {
            StopAllProgressAndAnimations (webView);
        }

        public override void DidFailProvisionalNavigation (WKWebView webView, WKNavigation navigation, NSError error)
        {
            StopAllProgressAndAnimations (webView);
        }

        /// <summary>
        /// Shared ending path for a finished load and for both kinds of failure. It hides the
        /// progress UI, runs the auto-login script and refreshes the back and forward buttons from
        /// the web view's history.
        /// </summary>
        void StopAllProgressAndAnimations (WKWebView webView)
        {
            progressSpinner.StopAnimating();

            progressBar.SetProgress (1.0f, true);
            UIView.Animate (0.3, 1.0, UIViewAnimationOptions.CurveEaseInOut, () => progressBar.Alpha = 0.0f, null);

            // The script runs after every page end, failures included. Its result is not awaited.
            webView.EvaluateJavaScriptAsync (element.AutoLoginCssQalifierScript);

            UIApplication.SharedApplication.NetworkActivityIndicatorVisible = false;

            backButton.Enabled = webView.CanGoBack;
            forwardButton.Enabled = webView.CanGoForward;
        }

        /// <summary>
        /// Basic, Digest and NTLM receive the supplied credential for the session, server trust
        /// gets default handling, and anything else is cancelled. Each path calls completionHandler
        /// exactly once.
        /// </summary>
        void PerformHTTPAuthentication(NSUrlAuthenticationChallenge challenge, string username, string password, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            Console.WriteLine("Entering PerformHTTPAuthentication");
            if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodNTLM
                || challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodHTTPDigest
                || challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodHTTPBasic)
            {
                completionHandler(NSUrlSessionAuthChallengeDisposition.UseCredential, new NSUrlCredential(username, password, NSUrlCredentialPersistence.ForSession));
            }
            else if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodServerTrust)
            {
                completionHandler(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            }
            else
            {
                completionHandler(NSUrlSessionAuthChallengeDisposition.CancelAuthenticationChallenge, null);
            }
            Console.WriteLine("Exiting PerformHTTPAuthentication");
        }

        /// <summary>
        /// Login saves the entered pair under the web view's current host and answers with it.
        /// Cancel cancels the challenge. WebKit waits until one of the buttons calls
        /// completionHandler.
        /// </summary>
        void ShowAuthDialog(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler, string message = null)
        {
            UIAlertView alert = new UIAlertView();
            alert.Title = "Login";
            alert.Message = message ?? "User Credentials Required";
            alert.AddButton("Cancel");
            alert.AddButton("Login");
            alert.AlertViewStyle = UIAlertViewStyle.LoginAndPasswordInput;
            alert.Clicked += (object sender, UIButtonEventArgs e) =>
            {
                UIAlertView sentAlert = (UIAlertView)sender;
                if (e.ButtonIndex == 1)
                {
                    if (appController == null)
                        appController = AppController.GetInstance();

                    appController.SaveHTTPAuthCredentials(sentAlert.GetTextField(0).Text, sentAlert.GetTextField(1).Text, webView.Url.Host);
                    PerformHTTPAuthentication(challenge, sentAlert.GetTextField(0).Text, sentAlert.GetTextField(1).Text, completionHandler);
                    alert.DismissWithClickedButtonIndex(1, true);
                }
                else
                {
                    completionHandler(NSUrlSessionAuthChallengeDisposition.CancelAuthenticationChallenge, null);
                    alert.DismissWithClickedButtonIndex(0, true);
                }
            };

            alert.Show();
        }

        /// <summary>
        /// With PreviousFailureCount at 0 or 1, server trust goes to default handling and any other
        /// method looks up credentials. Once the count reaches 2, the dialog is shown with an error
        /// hint, whatever the method.
        /// </summary>
        public override void DidReceiveAuthenticationChallenge(WebKit.WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            if (challenge.PreviousFailureCount <= 1)
            {
                if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodServerTrust) {
                    completionHandler(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
                }
                else
                {
                    BraraTor.Data.DO.WebViewCredentialsDO webViewCred;
                    // Element credentials take precedence if either field is non-null. Otherwise
                    // credentials saved for the current host are used, with the null-key lookup as
                    // the fallback.
                    if (element.UserName != null || element.Password != null)
                        webViewCred = new BraraTor.Data.DO.WebViewCredentialsDO() { UserName = element.UserName, Password = element.Password };
                    else
                        webViewCred = appController.GetHTTPAuthCredentials(webView.Url.Host);

                    if (webViewCred == null)
                        webViewCred = appController.GetHTTPAuthCredentials(null);

                    // The dialog holds completionHandler until the user answers, so the challenge
                    // stays open while it is on screen.
                    if (webViewCred == null)                    
                        ShowAuthDialog(webView, challenge, completionHandler);
                    else
                    {
                        PerformHTTPAuthentication(challenge, webViewCred.UserName, webViewCred.Password, completionHandler);
                    }
                }
            }
            else
            {
               var errorMsg = "Username or Password is incorrect. Please try again! (Hint: Try using 'yourdomain\\' prefix with the username)";
               ShowAuthDialog(webView, challenge, completionHandler, errorMsg);
            }
       }
    }
}
