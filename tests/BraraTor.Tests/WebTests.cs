/*
 * Exercises MiracleWebView's native browser: page loads, the back and forward toolbar, opening the
 * page outside the app, where HTTP credentials come from, the login alert, JavaScript panels and
 * new-window requests. It also covers the UIWebView path used on a 7.1 system version and icon
 * placement in SMIconLabel. Each test starts the app and shows the view through Browser, which
 * returns the single native web view of the wanted type. Loads complete asynchronously against a
 * WebServer, so the tests poll with TestApp.DrainUntil on LoadedText and IsLoading rather than
 * waiting fixed times.
 */
using System;
using System.Linq;
using BraraTor.BL;
using BraraTor.iOS.UI.Renderers.Support.WebView;
using BraraTor.UI.Controls;
using UIKit;
using WebKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using Xunit;

namespace BraraTor.Tests
{
    public class WebTests
    {
        /// <summary>
        /// The system version passed to Start decides which native web view the renderer builds:
        /// 10.0 gives a WKWebView and 7.1 a UIWebView. Single fails when the renderer holds zero or
        /// several views of type T.
        /// </summary>
        static T Browser<T>(MiracleWebView view, string systemVersion = "10.0") where T : UIView
        {
            TestApp.Start(systemVersion);
            var renderer = TestApp.Show<IVisualElementRenderer>(view, 320, 480);
            return TestApp.Find<T>(renderer.NativeView).Single();
        }

        /// <summary>
        /// The toolbar sits beside the web view, so the search starts from the superview. Single
        /// throws if no item has the title.
        /// </summary>
        static UIBarButtonItem Item(UIView browser, string title) =>
            TestApp.Find<UIToolbar>(browser.Superview).Single().Items.Single(i => i.Title == title);

        /// <summary>
        /// The latest entry of UIAlertView.ShownAlerts, or null when the list is empty.
        /// </summary>
        static UIAlertView Alert() => UIAlertView.ShownAlerts.LastOrDefault();

        [Fact]
        public void BrowserLoadsNavigatesAndFollowsHistory()
        {
            using (var server = new WebServer())
            {
                var view = new MiracleWebView { Source = new UrlWebViewSource { Url = server.Url + "one" }, ShowOpenExternal = true, OpenExternalMessage = "Open outside" };
                var web = Browser<WKWebView>(view);
                // Waiting for both the text and the end of loading keeps the next navigation from
                // overlapping this load.
                TestApp.DrainUntil(() => web.LoadedText == "<html>one</html>" && !web.IsLoading);
                view.Source = new UrlWebViewSource { Url = server.Url + "two" };
                TestApp.DrainUntil(() => web.LoadedText == "<html>two</html>" && !web.IsLoading);
                // After two loads the history has one page behind and none ahead.
                Assert.True(Item(web, "Back").Enabled);
                Assert.False(Item(web, "Forward").Enabled);

                Item(web, "Back").Tap();
                TestApp.DrainUntil(() => web.LoadedText == "<html>one</html>" && !web.IsLoading);
                Assert.True(Item(web, "Forward").Enabled);

                var topBar = TestApp.Find<UIButton>(web.Superview).Single(b => b.Title(UIControlState.Normal) == "Open outside");
                // The button acts through its gesture recognizer, not a control event, so the
                // recognizer is fired directly. The URL opened is the element's Source, "two", not
                // the page shown after Back, "one".
                topBar.GestureRecognizers.Single().Recognize();
                Assert.Contains(server.Url + "two", UIApplication.SharedApplication.OpenedUrls);
                // Turning ShowOpenExternal off takes the button out of the view tree.
                view.ShowOpenExternal = false;
                Assert.Null(topBar.Superview);
            }

            // Loopback port 1 is not served here, so this load fails. The check afterwards shows
            // that a failed load also turns the network activity indicator off.
            var failing = Browser<WKWebView>(new MiracleWebView { Source = new UrlWebViewSource { Url = "http://127.0.0.1:1/gone" } });
            TestApp.DrainUntil(() => !failing.IsLoading);
            Assert.False(UIApplication.SharedApplication.NetworkActivityIndicatorVisible);
        }

        [Fact]
        public void CredentialsComeFromElementThenHostThenLastThenLogin()
        {
            using (var server = new WebServer { User = "ada", Password = "right" })
            {
                // First source: credentials set on the element itself satisfy the server.
                var web = Browser<WKWebView>(new MiracleWebView { Source = new UrlWebViewSource { Url = server.Url + "a" }, UserName = "ada", Password = "right" });
                TestApp.DrainUntil(() => web.LoadedText == "<html>a</html>");
            }
            using (var server = new WebServer { User = "ada", Password = "right" })
            {
                var web = Browser<WKWebView>(new MiracleWebView());
                AppController.GetInstance().SaveHTTPAuthCredentials("ada", "right", "127.0.0.1");
                AppController.GetInstance().SaveHTTPAuthCredentials("bob", "wrong", "other.example");
                web.LoadRequest(new Foundation.NSUrlRequest(new Foundation.NSUrl(server.Url + "b")));
                TestApp.DrainUntil(() => web.LoadedText == "<html>b</html>");
            }
            using (var server = new WebServer { User = "bob", Password = "wrong" })
            {
                // Third source: the only credentials saved are for other.example, yet they load
                // page c, so with no host match the last saved pair is used.
                var web = Browser<WKWebView>(new MiracleWebView());
                AppController.GetInstance().SaveHTTPAuthCredentials("bob", "wrong", "other.example");
                web.LoadRequest(new Foundation.NSUrlRequest(new Foundation.NSUrl(server.Url + "c")));
                TestApp.DrainUntil(() => web.LoadedText == "<html>c</html>");
            }
        }

        [Fact]
        public void WithoutCredentialsTheLoginAlertStoresThemAndAWrongLoginSaysSo()
        {
            using (var server = new WebServer { User = "ada", Password = "right" })
            {
                var web = Browser<WKWebView>(new MiracleWebView { Source = new UrlWebViewSource { Url = server.Url + "secret" } });
                // The first 401 brings up the credentials alert. Field 0 takes the user name,
                // field 1 the password, and button 1 submits.
                TestApp.DrainUntil(() => Alert() != null);
                Assert.Equal("User Credentials Required", Alert().Message);
                Alert().GetTextField(0).Text = "ada";
                Alert().GetTextField(1).Text = "wrong";
                Alert().TapButton(1);
                // A wrong password gets another 401, and the next alert's message begins with the
                // incorrect-login text.
                TestApp.DrainUntil(() => Alert() != null && Alert().Message.StartsWith("Username or Password is incorrect"));

                Alert().GetTextField(0).Text = "ada";
                Alert().GetTextField(1).Text = "right";
                Alert().TapButton(1);
                TestApp.DrainUntil(() => web.LoadedText == "<html>secret</html>");
                // A login that works is saved under the host, so later loads of that host can find
                // it.
                Assert.Equal("right", AppController.GetInstance().GetHTTPAuthCredentials("127.0.0.1").Password);
            }
            using (var server = new WebServer { User = "ada", Password = "right" })
            {
                var web = Browser<WKWebView>(new MiracleWebView { Source = new UrlWebViewSource { Url = server.Url + "secret" } });
                TestApp.DrainUntil(() => Alert() != null);
                // Button 0 cancels, and the load then ends without the page.
                Alert().TapButton(0);
                TestApp.DrainUntil(() => !web.IsLoading);
            }
        }

        [Fact]
        public void JavaScriptPanelsBecomeAlertControllersAndNewWindowsLoadInPlace()
        {
            using (var server = new WebServer())
            {
                var web = Browser<WKWebView>(new MiracleWebView { Source = new UrlWebViewSource { Url = server.Url + "page" } });
                TestApp.DrainUntil(() => web.LoadedText == "<html>page</html>" && !web.IsLoading);
                // The panels are presented from the delegate's private uiViewController, not from
                // TestApp.Root, so that field is read through reflection.
                var root = (UIViewController)typeof(MiracleUIDelegate).GetField("uiViewController", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(web.UIDelegate);

                // The returned task completes only once the panel's OK action runs.
                var alert = web.RunJavaScriptAlert("Saved");
                var panel = Assert.IsType<UIAlertController>(root.PresentedViewController);
                Assert.Equal("Saved", panel.Message);
                panel.TapAction("OK");
                Assert.True(alert.IsCompleted);

                var confirm = web.RunJavaScriptConfirm("Delete?");
                ((UIAlertController)root.PresentedViewController).TapAction("Cancel");
                // Cancel resolves the confirm as false.
                Assert.False(confirm.Result);

                var prompt = web.RunJavaScriptPrompt("Name?", "Ada");
                var input = (UIAlertController)root.PresentedViewController;
                // The prompt opens with "Ada"; the result is whatever the field holds when OK is
                // tapped.
                input.TextFields[0].Text = "Grace";
                input.TapAction("OK");
                Assert.Equal("Grace", prompt.Result);

                // A null result means no new web view is made; the popup URL loads in the same
                // view instead.
                Assert.Null(web.OpenInNewWindow(server.Url + "popup"));
                TestApp.DrainUntil(() => web.LoadedText == "<html>popup</html>");
            }
        }

        [Fact]
        public void OlderDevicesUseTheUIWebViewWithItsConnectionDelegate()
        {
            // The server challenges with NTLM, and on the old path that challenge brings up an
            // alert titled "Login".
            using (var server = new WebServer { User = "ada", Password = "right", Scheme = "NTLM" })
            {
                var web = Browser<UIWebView>(new MiracleWebView { Source = new UrlWebViewSource { Url = server.Url + "old" } }, "7.1");
                TestApp.DrainUntil(() => Alert() != null && Alert().Title == "Login");
                Alert().GetTextField(0).Text = "ada";
                Alert().GetTextField(1).Text = "right";
                Alert().TapButton(1);
                TestApp.DrainUntil(() => web.LoadedText == "<html>old</html>");
                // After a working login, no Login alert is left in the list.
                Assert.DoesNotContain(UIAlertView.ShownAlerts, a => a.Title == "Login");
            }
            using (var server = new WebServer { User = "ada", Password = "right", Scheme = "NTLM" })
            {
                var old = Browser<UIWebView>(new MiracleWebView { Source = new UrlWebViewSource { Url = server.Url + "old" } }, "7.1");
                TestApp.DrainUntil(() => Alert() != null);
                // Cancelling leaves the 401 body "denied" shown.
                Alert().TapButton(0);
                TestApp.DrainUntil(() => old.LoadedText == "denied");
                var request = new Foundation.NSUrlRequest(new Foundation.NSUrl(server.Url + "new"));
                // Builds a bare UIWebView and starts an NSUrlConnection at once, with a
                // ConnectionDelegate holding that page and an element carrying the given
                // credentials.
                UIWebView Connect(string user, string password)
                {
                    var page = new UIWebView(new CoreGraphics.CGRect(0, 0, 320, 480));
                    new Foundation.NSUrlConnection(request, new ConnectionDelegate(page, new MiracleWebView { UserName = user, Password = password }), true);
                    return page;
                }
                var wrong = Connect("ada", "wrong");
                // With a wrong element password the page ends on the denied body.
                wrong.LoadRequest(request);
                TestApp.DrainUntil(() => wrong.LoadedText == "denied");
                // With no element credentials the delegate asks through the Login alert;
                // cancelling it also leaves the denied body.
                var cancelled = Connect(null, null);
                TestApp.DrainUntil(() => Alert() != null && Alert().Title == "Login");
                Alert().TapButton(0);
                cancelled.LoadRequest(request);
                TestApp.DrainUntil(() => cancelled.LoadedText == "denied");
                // With the right credentials the page gets the real content, and no further
                // LoadRequest call is made.
                var right = Connect("ada", "right");
                TestApp.DrainUntil(() => right.LoadedText == "<html>new</html>");
            }

            // On the old path a failed load shows a page containing "An error occurred" instead of
            // the network indicator check.
            var failing = Browser<UIWebView>(new MiracleWebView { Source = new UrlWebViewSource { Url = "http://127.0.0.1:1/gone" } }, "7.1");
            TestApp.DrainUntil(() => failing.LoadedText != null && failing.LoadedText.Contains("An error occurred"));
        }

        [Fact]
        public void IconLabelPlacesTheIconByPositionAndAlignment()
        {
            TestApp.Start();
            // A 10 × 10 icon, so the expected offsets below are easy to work out.
            var icon = UIImage.FromFile(TestApp.WritePng(System.IO.Path.Combine(TestApp.Documents, "i.png"), 10, 10));
            // Each call builds a 200 × 40 label, draws its text and returns the single image view
            // the label adds for the icon.
            UIImageView Draw(UITextAlignment alignment, SMIconHorizontalPosition horizontal, SMIconVerticalPosition vertical)
            {
                var label = new SMIconLabel(new CoreGraphics.CGRect(0, 0, 200, 40))
                {
                    Text = "Open", TextAlignment = alignment, Icon = icon,
                    IconPosition = new SMIconPosition { Horizontal = horizontal, Vertical = vertical }
                };
                label.DrawText(label.Bounds);
                return label.Subviews.OfType<UIImageView>().Single();
            }

            Assert.Equal(0, (double)Draw(UITextAlignment.Left, SMIconHorizontalPosition.Left, SMIconVerticalPosition.Center).Frame.X);
            // Centred vertically: (40 − 10) / 2 = 15.
            Assert.Equal(15, (double)Draw(UITextAlignment.Left, SMIconHorizontalPosition.Left, SMIconVerticalPosition.Center).Frame.Y);
            // At the right edge: 200 − 10 = 190.
            Assert.Equal(190, (double)Draw(UITextAlignment.Right, SMIconHorizontalPosition.Right, SMIconVerticalPosition.Center).Frame.X);
            var rightOfLeftText = Draw(UITextAlignment.Left, SMIconHorizontalPosition.Right, SMIconVerticalPosition.Top);
            // An icon to the right of left-aligned text sits after the text, so it is clear of the
            // left edge.
            Assert.True(rightOfLeftText.Frame.X > 10);
            var leftOfCentre = Draw(UITextAlignment.Center, SMIconHorizontalPosition.Left, SMIconVerticalPosition.Bottom);
            // An icon to the left of centred text lands between the edges, in the label's left
            // half.
            Assert.InRange((double)leftOfCentre.Frame.X, 1, 99);
            // A bottom-placed icon sits lower than a top-placed one.
            Assert.True(leftOfCentre.Frame.Y > rightOfLeftText.Frame.Y);
        }
    }
}
