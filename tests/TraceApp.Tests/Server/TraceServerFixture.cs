using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace TraceApp.Tests.Server
{
    /// <summary>
    /// The tracking and sign-in server (stubs/TraceServer) and Azurite's blob service, started as
    /// child processes on free local ports when a server test first needs them, and stopped once the
    /// test process is gone. The server tests stay in the business tests' collection, which runs after
    /// the tests that need to open the app's database first.
    /// </summary>
    public sealed class TraceServerFixture
    {
        // Chosen when the test assembly loads, since Constant.OAuth.host reads TRACEAPP_OAUTH_HOST once.
        private static readonly int s_port = FreePort();

        private static readonly Lazy<TraceServerFixture> s_instance = new Lazy<TraceServerFixture>(() => new TraceServerFixture());

        private readonly List<Process> _processes = new List<Process>();

        private readonly StringBuilder _output = new StringBuilder();

        private readonly string _blobFolder = Directory.CreateTempSubdirectory("traceapp-azurite-").FullName;

        private readonly string _azuriteMissing;

        [ModuleInitializer]
        internal static void PointTheAppAtTheServer()
        {
            Environment.SetEnvironmentVariable("TRACEAPP_OAUTH_HOST", "http://127.0.0.1:" + s_port);
        }

        public static TraceServerFixture Instance => s_instance.Value;

        private TraceServerFixture()
        {
            var azurite = Metadata("AzuriteBlob");
            var blobPort = FreePort();
            if (File.Exists(azurite))
            {
                Start($"'{azurite}' --blobHost 127.0.0.1 --blobPort {blobPort} --location '{_blobFolder}' --skipApiVersionCheck --silent", null, $"rm -rf '{_blobFolder}'");
                WaitUntilListening(blobPort, "Azurite");
            }
            else
            {
                _azuriteMissing = $"Azurite is not installed ({azurite} is missing): run `npm install --prefix .tools azurite@3.37.0` at the repository root, as bash .ci/run does.";
            }
            Start($"dotnet '{Metadata("TraceServer")}' --urls {Url}", $"http://127.0.0.1:{blobPort}/devstoreaccount1", "");
            WaitUntilListening(s_port, "TraceServer");
        }

        /// <summary>
        /// The server's address, which is also the sign-in host the app uses.
        /// </summary>
        public string Url => "http://127.0.0.1:" + s_port;

        public HttpClient Http { get; } = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        /// <summary>
        /// Fails the calling test with a clear message when Azurite could not be started.
        /// </summary>
        public void RequireAzurite()
        {
            if (_azuriteMissing != null)
            {
                throw new InvalidOperationException(_azuriteMissing);
            }
        }

        /// <summary>
        /// What the server holds, from its test route.
        /// </summary>
        public async Task<JObject> StateAsync() => JObject.Parse(await Http.GetStringAsync(Url + "/test/state"));

        /// <summary>
        /// Makes every access token handed out so far unknown, so the next call gets a 401.
        /// </summary>
        public async Task ExpireTokensAsync() => (await Http.PostAsync(Url + "/test/expire-tokens", null)).EnsureSuccessStatusCode();

        /// <summary>
        /// Sends trackings as another device does, with the given access token.
        /// </summary>
        public async Task PatchTrackingsAsync(string token, JToken trackings)
        {
            var patch = new HttpRequestMessage(HttpMethod.Patch, Url + "/api/v1/licences/10/installers/101/trackings") { Content = new StringContent(trackings.ToString(), Encoding.UTF8, "application/json") };
            patch.Headers.TryAddWithoutValidation("Authorization", token);
            (await Http.SendAsync(patch)).EnsureSuccessStatusCode();
        }

        private static string Metadata(string key) =>
            Path.GetFullPath(typeof(TraceServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(x => x.Key == key).Value);

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // A shell runs the command, ends it once this test process is gone (however it ends), then cleans up.
        private void Start(string command, string blobUrl, string cleanup)
        {
            var info = new ProcessStartInfo("/bin/sh") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            info.ArgumentList.Add("-c");
            info.ArgumentList.Add($"{command} & child=$!; while kill -0 {Environment.ProcessId} 2>/dev/null && kill -0 $child 2>/dev/null; do sleep 1; done; kill $child 2>/dev/null; wait $child; {cleanup}");
            if (blobUrl != null)
            {
                info.Environment["AZURITE_BLOB_URL"] = blobUrl;
            }
            var process = Process.Start(info);
            _processes.Add(process);
            DataReceivedEventHandler keep = (s, e) =>
            {
                lock (_output)
                {
                    _output.AppendLine(e.Data);
                }
            };
            process.OutputDataReceived += keep;
            process.ErrorDataReceived += keep;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        private void WaitUntilListening(int port, string what)
        {
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (DateTime.UtcNow < deadline && _processes.All(x => !x.HasExited))
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
            lock (_output)
            {
                throw new InvalidOperationException($"{what} did not start on port {port}:{Environment.NewLine}{_output}");
            }
        }
    }
}
