/*
 * Serves a tiny HTML page naming the request path over HTTP on a loopback port found at
 * construction, and counts each request. When User is set, any request whose Authorization header
 * is not exactly the Basic value for User and Password gets a 401, a WWW-Authenticate challenge in
 * the set Scheme and the body "denied". The serving loop runs on a background task and reads User,
 * Password and Scheme for each request, so set them before the first request. Dispose closes the
 * listener, which ends the loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace BraraTor.Tests
{
    /// <summary>A small HTTP server on 127.0.0.1 for the web view tests; Basic credentials guard the pages when set.</summary>
    sealed class WebServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public string User, Password, Scheme = "Basic";
        public int Requests;

        public WebServer()
        {
            // Binding to port 0 makes the system pick a free port. The probe is stopped so that
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        public string Url { get; }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once the listener is closed, and the loop then ends
                // quietly.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                Requests++;
                var response = context.Response;
                // For "ada" and "right" this is "Basic " plus the Base64 of "ada:right". The check
                // is always Basic, whatever Scheme announces.
                string expected = User == null ? null : "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(User + ":" + Password));
                // A request for /one gets "<html>one</html>", the text the web tests wait for.
                string body = "<html>" + context.Request.Url.AbsolutePath.Trim('/') + "</html>";
                if (expected != null && context.Request.Headers["Authorization"] != expected)
                {
                    response.StatusCode = 401;
                    // Only Basic gets a realm; any other scheme, such as NTLM, is sent as the bare
                    // name.
                    response.AddHeader("WWW-Authenticate", Scheme + (Scheme == "Basic" ? " realm=\"test\"" : ""));
                    body = "denied";
                }
                var bytes = Encoding.UTF8.GetBytes(body);
                response.ContentType = "text/html";
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
