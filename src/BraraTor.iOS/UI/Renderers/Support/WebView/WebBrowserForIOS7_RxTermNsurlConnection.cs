/*
 * Connection delegate that answers authentication challenges for a web view load. Credentials come
 * first from the element's UserName or Password, then from credentials stored for the request URL,
 * then from credentials stored under a null key. Failing those, a login dialog asks the user and
 * saves what they enter. Early attempts answer the challenge directly; after repeated failures it
 * cancels the challenge and reloads _webview with the credentials embedded in the URL, so _webview
 * must be set for that fallback.
 */
using System;
using Foundation;
using BraraTor.BL;
using BraraTor.Data.DO;
using Security;
using UIKit;
using BraraTor.UI.Controls;

namespace BraraTor.iOS.UI.Renderers.Support.WebView
{
	/// <summary>
	/// Exposes the class to the Objective-C runtime under this name.
	/// </summary>
	[Register ("RxTermNsurlConnectionDelegate")]
	public class RxTermNsurlConnectionDelegate : NSUrlConnectionDelegate 
	{
		AppController appController = AppController.GetInstance();

		MiracleWebView element;
		public RxTermNsurlConnectionDelegate ( MiracleWebView element)
		{
			this.element = element;
		}

		public UIWebView _webview { get; set; }

		void PerformHTTPAuthentication (NSUrlConnection connection, NSUrlAuthenticationChallenge challenge, string username, string password)
		{
			Console.WriteLine ("Entering PerformHTTPAuthentication");

			// NTLM challenges get the given username and password, kept for the session only.
			if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodNTLM) {
				// HTTP Authentication 
				challenge.Sender.UseCredential (new NSUrlCredential (username, password, NSUrlCredentialPersistence.ForSession), challenge);
			} else if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodServerTrust) {
				//At this point, the server says that it has authenticated successfully.  The server has sent its credentials to the client
				var trust = challenge.ProtectionSpace.ServerSecTrust;
				var trustResult = trust.Evaluate ();
				// Server trust is accepted when evaluation yields Proceed or Unspecified; any
				// other result, or any other method, cancels the challenge.
				if (trustResult == SecTrustResult.Proceed || trustResult == SecTrustResult.Unspecified) {
					var credential = new NSUrlCredential (trust);
					challenge.Sender.UseCredential (credential, challenge);
				} else {
					challenge.Sender.CancelAuthenticationChallenge (challenge);
				}
			} else {
				challenge.Sender.CancelAuthenticationChallenge (challenge);
			}
			Console.WriteLine ("Exiting PerformHTTPAuthentication");

		}

		void ShowAlert (string title, string message)
		{
			var alert = new UIAlertView ();
			alert.Title = title;
			alert.Message = message;
			alert.AddButton ("OK");
			alert.AlertViewStyle = UIAlertViewStyle.Default;
			alert.Show ();
		}

		void ShowAuthDialog (string url, NSUrlAuthenticationChallenge challenge, string message = null)
		{

			var alert = new UIAlertView ();
			alert.Title = "Login";
			alert.Message = message ?? "User Credentials Required";
			alert.AddButton ("Cancel");
			alert.AddButton ("Login");
			// Text field 0 holds the username and field 1 the password.
			alert.AlertViewStyle = UIAlertViewStyle.LoginAndPasswordInput;
			alert.Clicked += (object sender, UIButtonEventArgs e) => {
				var senderAlert = (UIAlertView)sender;
				// Index 1 is Login because it was added second. The credentials are saved under
				// the URL before use, so the next challenge for that URL finds them;
				// PerformHTTPAuthentication does not read its connection argument, so null is
				// passed.
				if (e.ButtonIndex == 1) { //Login
					if(appController == null) appController = AppController.GetInstance();
					appController.SaveHTTPAuthCredentials (senderAlert.GetTextField (0).Text, senderAlert.GetTextField(1).Text, url);
					PerformHTTPAuthentication (null, challenge, senderAlert.GetTextField (0).Text, senderAlert.GetTextField(1).Text);

					alert.DismissWithClickedButtonIndex (1, true);

				} else {
					// Cancel still answers the challenge, so the connection is not left waiting on
					// it.
					challenge.Sender.CancelAuthenticationChallenge (challenge);
					alert.DismissWithClickedButtonIndex (0, true);
				}
			};

			alert.Show ();

		}

		void ProcessRequestForAuthenticationChallenge (NSUrlConnection connection, NSUrlAuthenticationChallenge challenge)
		{
			Console.WriteLine ("Entering WillSendRequestForAuthenticationChallenge");

			var url = challenge.Sender.CurrentRequest.Url.ToString ();
			if (!String.IsNullOrEmpty (url)) {
				// Failure counts 0 and 1 answer the challenge with credentials; from 2 onward the
				// URL fallback below is used.
				if (challenge.PreviousFailureCount <= 1) {
					// Check if connection information supplied before going to the Database
					WebViewCredentialsDO storedDO;
					// If either field is set on the element, that pair is used even when the other
					// half is null.
					if(element.UserName != null || element.Password != null) {
						storedDO = new WebViewCredentialsDO() { UserName = element.UserName, Password = element.Password };
					} else {
						storedDO = appController.GetHTTPAuthCredentials (url);
					}
					if(storedDO == null) storedDO = appController.GetHTTPAuthCredentials (null);

					if (storedDO == null) {
						ShowAuthDialog (url, challenge, null);
					} else {
						PerformHTTPAuthentication (connection, challenge, storedDO.UserName, storedDO.Password);
					}
				} else {
					challenge.Sender.CancelAuthenticationChallenge (challenge);
					Console.WriteLine ("Authentication failed");
					try{
						// Check if connection information supplied before going to the Database
						WebViewCredentialsDO credentials;
						if(element.UserName != null || element.Password != null) {
							credentials = new WebViewCredentialsDO() { UserName = element.UserName, Password = element.Password };
						} else {
							credentials = appController.GetHTTPAuthCredentials (url);
						}
						if(credentials == null) credentials = appController.GetHTTPAuthCredentials (null);
						if (credentials == null) {
							ShowAuthDialog (url, challenge, null);
						} else {
							var authString = credentials.UserName+":"+credentials.Password;
							var authUrl = url.Replace ("://", "://"+authString+"@");
							var baseRequest = new NSUrlRequest (new NSUrl (authUrl)); 
							_webview.StopLoading ();
							_webview.Request.Url.RemoveAllCachedResourceValues ();
							_webview.UserInteractionEnabled = true;
							_webview.ScrollView.ScrollEnabled = true;
							_webview.ContentMode = UIViewContentMode.ScaleAspectFit;
							_webview.ScalesPageToFit = true;
							_webview.LoadRequest (baseRequest);
						}
					} catch (Exception e) {
						Console.WriteLine ("Error occured during fallback authentication handling in WillSendRequestForAuthenticationChallenge. Exception: "+e);
					}
				}				
			} else {
				//Show sorry alert!
				ShowAlert ("Not Supported", "Auto HTTP authentication not supported with this iOS version, Please user external link to browse.");
			}

			Console.WriteLine ("Exiting WillSendRequestForAuthenticationChallenge");
		}


		#region implemented abstract members of NSUrlConnectionDelegate

		public override void WillSendRequestForAuthenticationChallenge (NSUrlConnection connection, NSUrlAuthenticationChallenge challenge)
		{
			ProcessRequestForAuthenticationChallenge (connection,challenge);
		}

		#endregion
		public override void ReceivedAuthenticationChallenge (NSUrlConnection connection, NSUrlAuthenticationChallenge challenge)
		{
			ProcessRequestForAuthenticationChallenge (connection,challenge);
		}

		/// <summary>
		/// Returning false keeps the connection from consulting the shared credential storage, so
		/// credentials come only from this class.
		/// </summary>
		public override bool ConnectionShouldUseCredentialStorage (NSUrlConnection connection)
		{
			return false;
		}

		public override bool CanAuthenticateAgainstProtectionSpace (NSUrlConnection connection, 
			NSUrlProtectionSpace protectionSpace)
		{
			Console.WriteLine ("Protection space: " + protectionSpace.AuthenticationMethod);
            // Only NTLM is reported as handled; server trust and every other method return false.
            if (protectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodNTLM) {
				// We support NTLM
				return true;
			} else if (protectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodServerTrust) {
				return false;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Logs the error's description and code, then cancels the connection.
		/// </summary>
		public override void FailedWithError (NSUrlConnection connection, NSError error)
		{
			Console.WriteLine ("We have Failed with an error");
			Console.WriteLine ("Description " + error.Description);
			Console.WriteLine ("Code " + error.Code);
			// This can also cause on the connection to clean up. 
			connection.Cancel ();
		}
	}
}
