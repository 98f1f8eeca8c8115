// Stand-in for Foundation.NSUrlConnection and its delegates (Xamarin.iOS): loads over HttpClient, callbacks on MainQueue.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation
{
    public partial class NSUrlConnection : NSObject
    {
        readonly NSUrlConnectionDelegate connectionDelegate;
        CancellationTokenSource cts;

        // The sender of the challenges a WKWebView load raises.
        internal NSUrlConnection(NSUrlRequest request) { OriginalRequest = CurrentRequest = request; }

        public NSUrlConnection(NSUrlRequest request, NSUrlConnectionDelegate connectionDelegate) : this(request, connectionDelegate, true) { }

        public NSUrlConnection(NSUrlRequest request, NSUrlConnectionDelegate connectionDelegate, bool startImmediately) : this(request)
        {
            this.connectionDelegate = connectionDelegate;
            if (startImmediately)
                Start();
        }

        public static NSUrlConnection FromRequest(NSUrlRequest request, NSUrlConnectionDelegate connectionDelegate) =>
            new NSUrlConnection(request, connectionDelegate);

        public NSUrlRequest OriginalRequest { get; }
        public NSUrlRequest CurrentRequest { get; }

        public void Start()
        {
            if (cts != null)
                return;
            var c = cts = new CancellationTokenSource();
            void Post(Action action) => MainQueue.Post(() => { if (!c.IsCancellationRequested) action(); });
            var load = Task.Run(async () =>
            {
                var r = await UrlLoader.Run(CurrentRequest, this, ch => Post(() => connectionDelegate.WillSendRequestForAuthenticationChallenge(this, ch)), c.Token);
                if (r == null)
                    return;
                Post(() =>
                {
                    if (r.Error != null)
                        connectionDelegate.FailedWithError(this, r.Error);
                    else if (connectionDelegate is NSUrlConnectionDataDelegate data)
                    {
                        data.ReceivedResponse(this, r.Response);
                        // The whole body comes in one ReceivedData call here, where
                        // NSURLConnection may deliver it in several.
                        if (r.Body.Length > 0 && !c.IsCancellationRequested)
                            data.ReceivedData(this, NSData.FromArray(r.Body));
                        if (!c.IsCancellationRequested)
                            data.FinishedLoading(this);
                    }
                });
            });
            UrlLoader.Running[this] = load;
            load.ContinueWith(t => UrlLoader.Running.TryRemove(this, out _));
        }

        public void Cancel() => cts?.Cancel();

        public void UseCredential(NSUrlCredential credential, NSUrlAuthenticationChallenge challenge) =>
            challenge.Answer.TrySetResult((NSUrlSessionAuthChallengeDisposition.UseCredential, credential));

        public void CancelAuthenticationChallenge(NSUrlAuthenticationChallenge challenge) =>
            challenge.Answer.TrySetResult((NSUrlSessionAuthChallengeDisposition.CancelAuthenticationChallenge, null));

        public void PerformDefaultHandling(NSUrlAuthenticationChallenge challenge) =>
            challenge.Answer.TrySetResult((NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null));
    }

    public partial class NSUrlConnectionDelegate : NSObject
    {
        public virtual void WillSendRequestForAuthenticationChallenge(NSUrlConnection connection, NSUrlAuthenticationChallenge challenge) =>
            challenge.Sender.PerformDefaultHandling(challenge);

        public virtual void ReceivedAuthenticationChallenge(NSUrlConnection connection, NSUrlAuthenticationChallenge challenge) { }

        public virtual bool ConnectionShouldUseCredentialStorage(NSUrlConnection connection) => true;

        public virtual bool CanAuthenticateAgainstProtectionSpace(NSUrlConnection connection, NSUrlProtectionSpace protectionSpace) => false;

        public virtual void FailedWithError(NSUrlConnection connection, NSError error) { }
    }

    public partial class NSUrlConnectionDataDelegate : NSUrlConnectionDelegate
    {
        public virtual void ReceivedResponse(NSUrlConnection connection, NSUrlResponse response) { }

        public virtual void ReceivedData(NSUrlConnection connection, NSData data) { }

        public virtual void FinishedLoading(NSUrlConnection connection) { }
    }
}
