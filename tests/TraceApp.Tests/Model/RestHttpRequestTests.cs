/*
 * Runs RestHttpRequest against a local HttpListener that records every request and answers from a
 * queue of canned statuses and bodies. The constructor picks a free port, then starts the listener
 * and the Serve loop. Each test queues its replies in the same order it makes its calls. It then
 * checks the recorded request lines, headers and bodies, and which exception each failing status
 * turns into. Dispose closes the listener, which ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using Xunit;

namespace TraceApp.Tests.Model
{
    public class RestHttpRequestTests : IDisposable
    {
        /// <summary>
        /// Throws away all output, so requests can be built without the app's logging.
        /// </summary>
        private class Logger : ILoggerService
        {
            public void Trace(LoggerLevel level, string info) { }
            public void TraceException(Exception ex) { }
        }

        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Filled on the test thread and emptied on the Serve thread, hence the concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<(int Status, string Body)> _replies = new ConcurrentQueue<(int, string)>();
        private readonly List<(string Line, string Authorization, string ContentType, string Body)> _seen = new List<(string, string, string, string)>();
        private readonly Uri _base;

        public RestHttpRequestTests()
        {
            // Port 0 lets the system choose a free port. The probe is then stopped so that
            // HttpListener can bind to that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end in "/". The /tracking/ path lets the assertions check
            // that operations are placed under the base.
            _base = new Uri($"http://localhost:{port}/tracking/");
            _listener.Prefixes.Add(_base.ToString());
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                var request = context.Request;
                // The lock covers the listener thread's writes; the tests read the list after
                // awaiting their calls.
                lock (_seen)
                    _seen.Add((request.HttpMethod + " " + request.Url.PathAndQuery, request.Headers["Authorization"], request.ContentType,
                        new StreamReader(request.InputStream).ReadToEnd()));
                // With the queue empty the reply is 200 with an empty body, so a call without a
                // queued reply succeeds.
                var (status, body) = _replies.TryDequeue(out var reply) ? reply : (200, "");
                context.Response.StatusCode = status;
                // By HTTP rules a 304 has no body, so nothing is written for it.
                if (status != 304)
                {
                    var bytes = Encoding.UTF8.GetBytes(body);
                    await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                }
                // Closing sends the response and frees the loop to wait for the next request.
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();

        private IRestHttpRequest Request(string operation)
        {
            // Each call starts a fresh instance from CreateNewInstance carrying an Accept JSON
            // header and a Bearer authorization header, so no state carries over between calls.
            return new RestHttpRequest(new Logger()).CreateNewInstance().SetServiceBaseUri(_base).SetOperationUri(operation)
                .AddHeader(Constant.Header.ACCEPT, Constant.Header.JSON).AddAuthorizationHeader("Bearer token");
        }

        [Fact]
        public async Task CallsGoUnderTheBaseWithTheStoredHeadersAndJson()
        {
            _replies.Enqueue((200, "{\"id\":12,\"Name\":\"Ann\"}"));

            var user = await Request("api/v1/me?since=").GetAsync<User>();
            // The recorded body must contain ArtRef but not ScanId, so the Scan is sent without
            // its ScanId.
            await Request("api/v1/trackings").SetBody(new[] { new Scan { ScanId = "s", ArtRef = "A" } }).PatchAsync();

            Assert.Equal(12, user.UserId);
            Assert.Equal("GET /tracking/api/v1/me?since=", _seen[0].Line);
            Assert.Equal("Bearer token", _seen[0].Authorization);
            Assert.Equal("PATCH /tracking/api/v1/trackings", _seen[1].Line);
            Assert.StartsWith("application/json", _seen[1].ContentType);
            Assert.Contains("\"ArtRef\":\"A\"", _seen[1].Body);
            Assert.DoesNotContain("ScanId", _seen[1].Body);
        }

        [Fact]
        public async Task FailedStatusesBecomeTheirExceptions()
        {
            // Queued in the order of the four calls below: 401 keeps its body on
            // UnauthorizedException, 304 becomes DataNotModifiedException, and 500 becomes
            // InternalServerException. 404 falls through to NetWorkException, which carries the
            // status and the verb.
            _replies.Enqueue((401, "expired"));
            _replies.Enqueue((304, ""));
            _replies.Enqueue((500, "boom"));
            _replies.Enqueue((404, "missing"));

            Assert.Equal("expired", (await Assert.ThrowsAsync<UnauthorizedException>(() => Request("a").GetAsync())).Body);
            await Assert.ThrowsAsync<DataNotModifiedException>(() => Request("b").GetAsync());
            await Assert.ThrowsAsync<InternalServerException>(() => Request("c").SetBody("{}").PostAsync());
            var other = await Assert.ThrowsAsync<NetWorkException>(() => Request("d").DeleteAsync());
            Assert.Equal(404, other.StatusCode);
            Assert.Equal("DELETE", other.Verb);
        }

        [Fact]
        public async Task RetryPostRepeatsOnlyInternalServerErrors()
        {
            // A 500 followed by a 200 takes two requests, and the second reply's JSON array is the
            // result.
            _replies.Enqueue((500, "busy"));
            _replies.Enqueue((200, "[\"n1\",\"n2\"]"));
            Assert.Equal(new[] { "n1", "n2" }, await Request("r").SetBody(new { Ids = "x" }).RetryPostAsync<string[]>(Constant.RETRY_INTERNAL_SERVER_ERROR));
            Assert.Equal(2, _seen.Count);

            // With a retry count of 1, two 500 replies mean two more requests (4 in all) and then
            // InternalServerException.
            _replies.Enqueue((500, "busy"));
            _replies.Enqueue((500, "still busy"));
            await Assert.ThrowsAsync<InternalServerException>(() => Request("r").SetBody("x").RetryPostAsync<string[]>(1));
            Assert.Equal(4, _seen.Count);

            // A 401 is not repeated even with 3 retries allowed: one request, 5 in all.
            _replies.Enqueue((401, ""));
            await Assert.ThrowsAsync<UnauthorizedException>(() => Request("r").SetBody("x").RetryPostAsync<string[]>(3));
            Assert.Equal(5, _seen.Count);
        }
    }
}
