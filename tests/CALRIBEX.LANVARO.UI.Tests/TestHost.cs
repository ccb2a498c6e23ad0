/*
 * Starts a fresh example application on a loopback port and wraps the HTTP calls the tests make.
 * Call posts socket, method and arguments as JSON to api/socket with an optional bearer token and
 * a device id, parses the answer, and keeps the raw response in Last. Get sends plain GET
 * requests, such as those to the media renderer. SignIn configures an in-memory store and answers
 * the admin token. Test parallelization is off for the assembly, since tests change shared static
 * state such as Console.Out and KeyIssuerStore.Lifetime.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using CALRIBEX.LANVARO.Host;
using LANVARO.Example.Host;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CALRIBEX.LANVARO.UI.Tests
{
    /// <summary>A fresh example application (Program.CreateApplication(args)) served on a free 127.0.0.1 port.</summary>
    public sealed class TestHost : IDisposable
    {
        private readonly WebHost _host;
        private readonly HttpClient _client = new HttpClient();

        public TestHost(params string[] args)
        {
            // Binding port 0 lets the OS pick a free port; the listener is stopped at once so
            // WebHost can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            Application = Program.CreateApplication(args);
            _host = new WebHost(Application, Url);
        }

        public Application Application { get; }

        public string Url { get; }

        /// <summary>The response to the last Call, for its headers.</summary>
        public HttpResponseMessage Last { get; private set; }

        public HttpResponseMessage Get(string path, string ifNoneMatch = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, Url + path.TrimStart('/'));
            if (ifNoneMatch != null)
            {
                request.Headers.TryAddWithoutValidation("If-None-Match", ifNoneMatch);
            }
            return _client.Send(request);
        }

        /// <summary>
        /// device defaults to test and is sent as X-Device-ID on every call; two-factor codes are
        /// bound to it.
        /// </summary>
        public (int Status, JToken Body) Call(string socket, string method, object args, string token = null, string device = "test")
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Url + "api/socket");
            var body = JsonConvert.SerializeObject(new { socket, method, args });
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            if (token != null)
            {
                request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
            }
            request.Headers.TryAddWithoutValidation("X-Device-ID", device);
            var response = Last = _client.Send(request);
            var text = response.Content.ReadAsStringAsync().Result;
            JToken parsed = null;
            try
            {
                // An empty body becomes null and a non-JSON body, such as CSV, becomes a string
                // value, so callers get either a JToken or null.
                parsed = string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
            }
            catch (JsonException)
            {
                parsed = new JValue(text);
            }
            return ((int)response.StatusCode, parsed);
        }

        /// <summary>lanvaro.configure (in-memory store + user "admin"); returns the access token it answers.</summary>
        public string SignIn()
        {
            var store = new { server = "memory", name = "lanvaro", username = "sa", password = "" };
            var (status, body) = Call("lanvaro", "configure", new { configuration = new { store, user = new { username = "admin", mailAddress = "admin@example.com" } } });
            // The null-conditional yields null instead of throwing when the answer has no body.
            return (string)body?["accessToken"];
        }

        public void Dispose()
        {
            _host.Dispose();
            _client.Dispose();
        }
    }
}
