/*
 * Receives NSUrlConnection callbacks for a request made on behalf of a UIWebView, and answers its
 * HTTP authentication challenges. On the first data chunk, it has the web view load the
 * connection's current request itself, so the web view's own load displays the page. NTLM
 * challenges are answered with credentials from the MiracleWebView element, then with credentials
 * saved in AppController for the URL, then with the lookup using a null URL, and finally through a
 * login dialog whose entry is saved. Server-trust challenges get default handling, and every other
 * method is cancelled.
 */
using System;
using Foundation;
using UIKit;
using BraraTor.UI.Controls;
using BraraTor.BL;

namespace BraraTor.iOS.UI.Renderers.Support.WebView
{
    [Register("ConnectionDelegate")]
    public class ConnectionDelegate : NSUrlConnectionDataDelegate
    {
        UIKit.UIWebView webView = null;
        System.Text.StringBuilder _responseBuilder;

        MiracleWebView element;
        /// <summary>
        /// Set only when the final status code is in the 2xx range.
        /// </summary>
        public bool IsFinishedLoading { get; set; }
        /// <summary>
        /// Set to true once an NTLM credential has been supplied to a challenge.
        /// </summary>
        public bool isAuthenticated { get; set; }
        public nint httpStatusCode { get; set; }

        public NSData _data { get; set; }

        /// <summary>
        /// Guards the one-time hand-off of the request to the web view.
        /// </summary>
        bool loaded = false;

        AppController appController = AppController.GetInstance();

        public ConnectionDelegate(UIKit.UIWebView webView, MiracleWebView element)
        {
            this.webView = webView;
            _responseBuilder = new System.Text.StringBuilder();
            _data = new NSMutableData();
            this.element = element;
        }

        /// <summary>
        /// Resets the gathered data for every response, so if more than one response arrives, only
        /// the data after the last one is counted.
        /// </summary>
        public override void ReceivedResponse(NSUrlConnection connection, NSUrlResponse response)
        {            
            var apiResponse = (NSHttpUrlResponse)response;            
            httpStatusCode = apiResponse.StatusCode;
            _responseBuilder.Clear();
            Console.WriteLine("Response Received: " + httpStatusCode);
        }

        public override void ReceivedData(NSUrlConnection connection, NSData data)
        {
            Console.WriteLine("Entered ReceivedData");
            _responseBuilder.Append(data);
            
            // Without this flag, every data chunk would restart the web view's load of the same
            // request.
            if(!loaded)
            {
                webView.LoadRequest(connection.CurrentRequest);
                loaded = true;
            }
            Console.WriteLine("Exited ReceivedData");
        }

        public override void FinishedLoading(NSUrlConnection connection)
        {
            Console.WriteLine("Entered FinishedLoading");
            // For example, 200 or 204 marks loading as finished, while 401 or 500 leaves
            // IsFinishedLoading unchanged.
            if (httpStatusCode >= 200 && httpStatusCode < 300)
                IsFinishedLoading = true;            
            connection = null;
            Console.WriteLine("Total data received: " + _responseBuilder.Length);
            Console.WriteLine("Exited FinishedLoading");
        }

        /// <summary>
        /// Prompts for a username and password in a login-style alert, and the challenge stays
        /// pending until a button is tapped. Login (button 1) saves the pair under the full URL and
        /// answers the challenge with it. Cancel (button 0) cancels the challenge.
        /// </summary>
        void ShowAuthDialog(string url, NSUrlAuthenticationChallenge challenge, string message = null)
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

                    appController.SaveHTTPAuthCredentials(sentAlert.GetTextField(0).Text, sentAlert.GetTextField(1).Text, url);
                    PerformHTTPAuthentication(null, challenge, sentAlert.GetTextField(0).Text, sentAlert.GetTextField(1).Text);
                    alert.DismissWithClickedButtonIndex(1, true);
                }
                else
                {
                    challenge.Sender.CancelAuthenticationChallenge(challenge);
                    alert.DismissWithClickedButtonIndex(0, true);
                }
            };

            alert.Show();
        }

        /// <summary>
        /// Only NTLM receives the credential, which persists for the session and sets
        /// isAuthenticated. Server trust is left to default handling. Any other method, such as
        /// HTTP Basic, is cancelled.
        /// </summary>
        void PerformHTTPAuthentication(NSUrlConnection connection, NSUrlAuthenticationChallenge challenge, string username, string password)
        {
            Console.WriteLine("Entering PerformHTTPAuthentication");
            if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodNTLM)
            {
                challenge.Sender.UseCredential(new NSUrlCredential(username, password, NSUrlCredentialPersistence.ForSession), challenge);
                isAuthenticated = true;
            }
            else if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodServerTrust)
            {
                challenge.Sender.PerformDefaultHandling(challenge);
            }
            else
            {
                challenge.Sender.CancelAuthenticationChallenge(challenge);
            }
            Console.WriteLine("Exiting PerformHTTPAuthentication");
        }

        /// <summary>
        /// Answers only when PreviousFailureCount is 0 or 1, which allows two tries. From the third
        /// challenge on, or whenever the request URL is empty, the challenge is cancelled.
        /// </summary>
        public override void WillSendRequestForAuthenticationChallenge(NSUrlConnection connection, NSUrlAuthenticationChallenge challenge)
        {

            Console.WriteLine("Entering WillSendRequestForAuthenticationChallenge");
            string url = challenge.Sender.CurrentRequest.Url.ToString();

            if (!string.IsNullOrEmpty(url))
            {
                if (challenge.PreviousFailureCount <= 1)
                {
                    BraraTor.Data.DO.WebViewCredentialsDO webViewCred;
                    // Credentials set on the element win if either field is non-null. Otherwise
                    // saved credentials for this URL are looked up, with the null-URL lookup as
                    // the fallback.
                    if (element.UserName != null || element.Password != null)
                        webViewCred = new BraraTor.Data.DO.WebViewCredentialsDO() { UserName = element.UserName, Password = element.Password };
                    else
                        webViewCred = appController.GetHTTPAuthCredentials(url);

                    if (webViewCred == null)
                        webViewCred = appController.GetHTTPAuthCredentials(null);

                    // The dialog appears only when no source yields credentials. Its answer
                    // arrives later, from the Clicked handler.
                    if (webViewCred == null)
                        ShowAuthDialog(url, challenge);
                    else
                    {
                        PerformHTTPAuthentication(connection, challenge, webViewCred.UserName, webViewCred.Password);

                    }
                }
                else
                {
                    challenge.Sender.CancelAuthenticationChallenge(challenge);
                }

            }
            else
            {
                challenge.Sender.CancelAuthenticationChallenge(challenge);
            }
        }

        public override void ReceivedAuthenticationChallenge(NSUrlConnection connection, NSUrlAuthenticationChallenge challenge)
        {
            Console.WriteLine("Entering ReceivedAuthenticationChallenge");
            // Sends the older challenge callback through the same decision logic.
            WillSendRequestForAuthenticationChallenge(connection, challenge);
        }

        /// <summary>
        /// Returning false stops the connection from using stored credentials on its own.
        /// </summary>
        public override bool ConnectionShouldUseCredentialStorage(NSUrlConnection connection)
        {
            return false;
        }

        /// <summary>
        /// Reports only NTLM protection spaces as handled here; server trust and everything else
        /// return false.
        /// </summary>
        public override bool CanAuthenticateAgainstProtectionSpace(NSUrlConnection connection, NSUrlProtectionSpace protectionSpace)
        {
            Console.WriteLine("Protection space: " + protectionSpace.AuthenticationMethod);
            if (protectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodNTLM)
            {
                return true;
            }
            else if (protectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodServerTrust)
                return false;           
            return false;
        }

        public override void FailedWithError(NSUrlConnection connection, NSError error)
        {
            Console.WriteLine("We have Failed with an error");
            Console.WriteLine("ClassHandle " + error.ClassHandle.ToString());
            Console.WriteLine("Description " + error.Description);
            Console.WriteLine("Code " + error.Code);
            // Cancels the connection after logging the error details.
            connection.Cancel();
        }
    }
}
