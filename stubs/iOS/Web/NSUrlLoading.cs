// Stand-in for Foundation's URL loading types (Xamarin.iOS): requests, responses, credentials, challenges; loads run over HttpClient.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Security;

namespace Foundation
{
    public partial class NSUrlRequest : NSObject
    {
        public NSUrlRequest(NSUrl url) { Url = url; }
        public NSUrl Url { get; }
    }

    public partial class NSUrlResponse : NSObject
    {
        public NSUrl Url { get; protected set; }
    }

    public partial class NSHttpUrlResponse : NSUrlResponse
    {
        internal NSHttpUrlResponse(NSUrl url, nint statusCode) { Url = url; StatusCode = statusCode; }
        public nint StatusCode { get; }
    }

    public enum NSUrlCredentialPersistence { None, ForSession, Permanent, Synchronizable }

    public enum NSUrlSessionAuthChallengeDisposition { UseCredential, PerformDefaultHandling, CancelAuthenticationChallenge, RejectProtectionSpace }

    public partial class NSUrlCredential : NSObject
    {
        public NSUrlCredential(string user, string password, NSUrlCredentialPersistence persistence)
        {
            User = user;
            Password = password;
            Persistence = persistence;
        }

        /// <summary>
        /// The trust is not kept here, and User and Password stay null, while Foundation's
        /// credential carries the trust it was made from.
        /// </summary>
        public NSUrlCredential(SecTrust trust) { Persistence = NSUrlCredentialPersistence.ForSession; }

        public string User { get; }
        public string Password { get; }
        public NSUrlCredentialPersistence Persistence { get; }
    }

    public partial class NSUrlProtectionSpace : NSObject
    {
        public static string AuthenticationMethodDefault => "NSURLAuthenticationMethodDefault";
        public static string AuthenticationMethodHTTPBasic => "NSURLAuthenticationMethodHTTPBasic";
        public static string AuthenticationMethodHTTPDigest => "NSURLAuthenticationMethodHTTPDigest";
        public static string AuthenticationMethodNTLM => "NSURLAuthenticationMethodNTLM";
        public static string AuthenticationMethodServerTrust => "NSURLAuthenticationMethodServerTrust";

        public NSUrlProtectionSpace(string host, int port, string protocol, string realm, string authenticationMethod)
        {
            Host = host;
            Port = port;
            Protocol = protocol;
            Realm = realm;
            AuthenticationMethod = authenticationMethod;
        }

        public string Host { get; }
        public nint Port { get; }
        public string Protocol { get; }
        public string Realm { get; }
        public string AuthenticationMethod { get; }
        /// <summary>
        /// This is always null here; Foundation fills it for server-trust protection spaces.
        /// </summary>
        public SecTrust ServerSecTrust { get; }
    }

    public partial class NSUrlAuthenticationChallenge : NSObject
    {
        internal readonly TaskCompletionSource<(NSUrlSessionAuthChallengeDisposition, NSUrlCredential)> Answer =
            new TaskCompletionSource<(NSUrlSessionAuthChallengeDisposition, NSUrlCredential)>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal NSUrlAuthenticationChallenge(NSUrlProtectionSpace space, nint previousFailureCount, NSUrlResponse failureResponse, NSUrlConnection sender)
        {
            ProtectionSpace = space;
            PreviousFailureCount = previousFailureCount;
            FailureResponse = failureResponse;
            Sender = sender;
        }

        public NSUrlProtectionSpace ProtectionSpace { get; }
        public nint PreviousFailureCount { get; }
        public NSUrlResponse FailureResponse { get; }
        public NSUrlConnection Sender { get; }
    }

    // What a load ended with: a response and its body, or an error (null when the load was cancelled).
    internal sealed class UrlLoadResult
    {
        public NSHttpUrlResponse Response;
        public byte[] Body;
        public string Text;
        public NSError Error;
    }

    // One HTTP load shared by NSUrlConnection, WKWebView and UIWebView. A 401 with WWW-Authenticate asks `ask`
    // (which posts the delegate's challenge method); the credential given back retries with Basic auth.
    // Session credentials that worked are sent to that host:port again, as iOS shares them.
    internal static class UrlLoader
    {
        /// <summary>
        /// HttpClient checks certificates itself, so no server-trust challenge ever reaches a
        /// delegate, whereas Foundation lets the delegate answer one; proxies are also turned off,
        /// where Foundation follows the system proxy settings.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false });
        internal static readonly ConcurrentDictionary<string, NSUrlCredential> SessionCredentials = new ConcurrentDictionary<string, NSUrlCredential>();
        internal static readonly ConcurrentDictionary<NSUrlConnection, Task> Running = new ConcurrentDictionary<NSUrlConnection, Task>();

        internal static string Key(NSUrlRequest request)
        {
            var uri = new Uri(request.Url.AbsoluteString);
            return uri.Host + ":" + uri.Port;
        }

        internal static NSError Error(nint code, string message) =>
            new NSError(new NSString("NSURLErrorDomain"), code, NSDictionary.FromObjectAndKey(new NSString(message), NSError.LocalizedDescriptionKey));

        static string Method(string scheme)
        {
            switch (scheme.ToLowerInvariant())
            {
                case "basic": return NSUrlProtectionSpace.AuthenticationMethodHTTPBasic;
                case "digest": return NSUrlProtectionSpace.AuthenticationMethodHTTPDigest;
                case "ntlm": return NSUrlProtectionSpace.AuthenticationMethodNTLM;
                default: return NSUrlProtectionSpace.AuthenticationMethodDefault;
            }
        }

        static string Realm(string parameter)
        {
            int i = parameter == null ? -1 : parameter.IndexOf("realm=", StringComparison.OrdinalIgnoreCase);
            return i < 0 ? null : parameter.Substring(i + 6).Split(',')[0].Trim().Trim('"');
        }

        // ask == null (UIWebView): no delegate answers; wait for the NSUrlConnections running to the same host
        // to settle and retry once with the session credential they left.
        internal static async Task<UrlLoadResult> Run(NSUrlRequest request, NSUrlConnection sender, Action<NSUrlAuthenticationChallenge> ask, CancellationToken ct)
        {
            try
            {
                var uri = new Uri(request.Url.AbsoluteString);
                string key = Key(request), auth = uri.UserInfo.Length > 0 ? Uri.UnescapeDataString(uri.UserInfo) : null;
                NSUrlCredential used = null;
                if (auth == null && SessionCredentials.TryGetValue(key, out var stored))
                    auth = stored.User + ":" + stored.Password;
                var target = new UriBuilder(uri) { UserName = "", Password = "" }.Uri;
                int failures = 0;
                while (true)
                {
                    // Every attempt is a GET here, whatever the request was meant to be.
                    var message = new HttpRequestMessage(HttpMethod.Get, target);
                    if (auth != null)
                        message.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(auth)));
                    using var response = await client.SendAsync(message, ct);
                    var body = await response.Content.ReadAsByteArrayAsync(ct);
                    var result = new UrlLoadResult
                    {
                        Response = new NSHttpUrlResponse(new NSUrl(response.RequestMessage.RequestUri.AbsoluteUri), (int)response.StatusCode),
                        Body = body,
                        Text = await response.Content.ReadAsStringAsync(ct),
                    };
                    var header = response.Headers.WwwAuthenticate.FirstOrDefault();
                    if (response.StatusCode != HttpStatusCode.Unauthorized || header == null)
                    {
                        // Permanent and Synchronizable credentials are kept only in memory here,
                        // like ForSession ones, where Foundation stores permanent ones in the
                        // keychain.
                        if (used != null && used.Persistence != NSUrlCredentialPersistence.None)
                            SessionCredentials[key] = used;
                        return result;
                    }
                    if (auth != null)
                        failures++;
                    NSUrlSessionAuthChallengeDisposition disposition;
                    NSUrlCredential credential = null;
                    if (ask == null)
                    {
                        if (failures > 0)
                            return result;
                        await Task.WhenAll(Running.Where(r => Key(r.Key.CurrentRequest) == key).Select(r => r.Value)).WaitAsync(ct);
                        disposition = SessionCredentials.TryGetValue(key, out credential)
                            ? NSUrlSessionAuthChallengeDisposition.UseCredential : NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling;
                    }
                    else
                    {
                        var space = new NSUrlProtectionSpace(target.Host, target.Port, target.Scheme, Realm(header.Parameter), Method(header.Scheme));
                        var challenge = new NSUrlAuthenticationChallenge(space, failures, result.Response, sender);
                        ask(challenge);
                        (disposition, credential) = await challenge.Answer.Task.WaitAsync(ct);
                    }
                    if (disposition == NSUrlSessionAuthChallengeDisposition.CancelAuthenticationChallenge)
                        return new UrlLoadResult { Error = Error(-1012, "The operation couldn't be completed. (cancelled authentication)") };
                    if (disposition != NSUrlSessionAuthChallengeDisposition.UseCredential || credential == null)
                        return result;
                    used = credential;
                    auth = credential.User + ":" + credential.Password;
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                return null;
            }
            catch (UriFormatException e)
            {
                return new UrlLoadResult { Error = Error(-1000, "bad URL: " + e.Message) };
            }
            catch (Exception e)
            {
                // Every other failure, a timeout included, maps to this one code here, where
                // Foundation gives distinct codes for cases such as a timeout or an unknown host.
                return new UrlLoadResult { Error = Error(-1004, "Could not connect to the server. " + e.Message) };
            }
        }
    }

    // The back/forward list of a browser: a new page drops the pages ahead of the current one.
    sealed class BrowsingHistory
    {
        readonly List<NSUrlRequest> pages = new List<NSUrlRequest>();
        int index = -1;

        public bool CanGoBack => index > 0;
        public bool CanGoForward => index < pages.Count - 1;
        public NSUrlRequest Current => index >= 0 ? pages[index] : null;
        public NSUrlRequest At(int step) => pages[index + step];

        // A page was loaded: step 0 for a new page, -1 or 1 for a move back or forward.
        public void Loaded(NSUrlRequest request, int step)
        {
            if (step == 0)
            {
                pages.RemoveRange(index + 1, pages.Count - index - 1);
                pages.Add(request);
            }
            index += step == 0 ? 1 : step;
        }
    }
}
