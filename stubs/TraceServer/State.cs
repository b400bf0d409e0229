// Stand-in for the TraceApp tracking server's data: in-memory state seeded from seed.json, JSON helpers,
// the Azurite container token and the JPEG the QC-step photo links point at.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.RetryPolicies;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace TraceServer
{
    public class TrackingRecord
    {
        public JObject Data;
        public DateTime Modified;
        public int LicenceId;
    }

    public class ServerState
    {
        public readonly object Gate = new object();
        public readonly JObject Seed;
        public readonly HashSet<string> AccessTokens = new HashSet<string>();
        public readonly HashSet<string> RefreshTokens = new HashSet<string>();
        public readonly Dictionary<string, string> Codes = new Dictionary<string, string>();
        public readonly Dictionary<string, JObject> UserOf = new Dictionary<string, JObject>();
        public string SignInLogin;
        public volatile bool Unreachable;
        public readonly Dictionary<string, TrackingRecord> Trackings = new Dictionary<string, TrackingRecord>();
        public readonly List<JToken> TrackingPatches = new List<JToken>();
        public readonly List<JObject> Torques = new List<JObject>();
        public readonly List<JObject> Notifications = new List<JObject>();
        public readonly List<JObject> QcSteps = new List<JObject>();
        public readonly Dictionary<string, JObject> Sketches = new Dictionary<string, JObject>();
        public readonly List<string> VirtualQrIds = new List<string>();
        public readonly List<string> Logouts = new List<string>();
        private long _counter = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond % 100000000;

        public ServerState(string seedPath)
        {
            Seed = (JObject)J.Parse(File.ReadAllText(seedPath));
            foreach (JObject t in Arr("trackings"))
            {
                var data = (JObject)t.DeepClone();
                var record = new TrackingRecord
                {
                    Modified = J.Date(J.Take(data, "Modified")?.ToString()) ?? DateTime.UtcNow,
                    LicenceId = (int?)J.Take(data, "LicenceId") ?? 0,
                    Data = data
                };
                J.Set(data, "InstallerId", J.Str(data, "InstallerId"));
                Trackings[J.Str(data, "Id")] = record;
            }
            foreach (JObject t in Arr("torques"))
            {
                Torques.Add((JObject)t.DeepClone());
            }
            foreach (JObject s in Arr("sketches"))
            {
                Sketches[J.Str(s, "DataId")] = (JObject)J.Normalize(s);
            }
        }

        public JArray Arr(string name) => Seed[name] as JArray ?? new JArray();

        public JObject Obj(string name) => Seed[name] as JObject ?? new JObject();

        public string NewToken() => Guid.NewGuid().ToString("N");

        // Scan ids look like the 17-character ids of the printed QR codes.
        public string NewScanId() => "VQR" + Interlocked.Increment(ref _counter).ToString("D14", CultureInfo.InvariantCulture);
    }

    public static class J
    {
        public static readonly string DateFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

        // Dates stay strings, so what the app sent is kept and echoed as it was.
        public static JToken Parse(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.ReadFrom(reader);
            }
        }

        public static JToken Get(JObject o, string name) => o?.GetValue(name, StringComparison.OrdinalIgnoreCase);

        public static string Str(JObject o, string name)
        {
            var token = Get(o, name);
            return token == null || token.Type == JTokenType.Null ? null : token.ToString();
        }

        public static void Set(JObject o, string name, JToken value)
        {
            Take(o, name);
            o[name] = value;
        }

        public static JToken Take(JObject o, string name)
        {
            var property = o.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            property?.Remove();
            return property?.Value;
        }

        public static DateTime? Date(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            // The app puts "since" in the query without URL-encoding, so a "+" of an offset arrives as a space.
            if (DateTime.TryParse(text.Trim().Replace(' ', '+'), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date))
            {
                return date;
            }
            throw new FormatException("Bad date: " + text);
        }

        public static string Now() => DateTime.UtcNow.ToString(DateFormat, CultureInfo.InvariantCulture);

        public static bool Same(JToken a, JToken b) => a != null && b != null && string.Equals(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);

        // Unwraps the {"$type","$values"} arrays that TypeNameHandling.All writes; "$type" of objects stays.
        public static JToken Normalize(JToken token)
        {
            if (token is JObject o)
            {
                if (o["$values"] is JArray values)
                {
                    return Normalize(values);
                }
                var copy = new JObject();
                foreach (var p in o.Properties())
                {
                    copy[p.Name] = Normalize(p.Value);
                }
                return copy;
            }
            if (token is JArray a)
            {
                return new JArray(a.Select(Normalize));
            }
            return token.DeepClone();
        }

        // Strings of the seed that start with "~/" are links to this server.
        public static JToken Expand(JToken token, string baseUrl)
        {
            var copy = token.DeepClone();
            var values = copy is JContainer container ? container.DescendantsAndSelf().OfType<JValue>() : new[] { (JValue)copy };
            foreach (var value in values.Where(v => v.Value is string s && s.StartsWith("~/", StringComparison.Ordinal)).ToList())
            {
                value.Value = baseUrl + ((string)value.Value).Substring(2);
            }
            return copy;
        }
    }

    public static class Blob
    {
        // Azurite's well-known development account.
        private const string Account = "devstoreaccount1";
        private const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
        private static volatile bool _created;

        public static string Endpoint => (Environment.GetEnvironmentVariable("AZURITE_BLOB_URL") ?? "http://127.0.0.1:10000/devstoreaccount1").TrimEnd('/');

        public static string ContainerName => Environment.GetEnvironmentVariable("AZURITE_CONTAINER") ?? "pictures";

        private static CloudBlobContainer Container()
        {
            var client = new CloudBlobClient(new Uri(Endpoint), new StorageCredentials(Account, Key));
            client.DefaultRequestOptions.RetryPolicy = new NoRetry();
            client.DefaultRequestOptions.MaximumExecutionTime = TimeSpan.FromSeconds(10);
            return client.GetContainerReference(ContainerName);
        }

        // Creates the container at first use and puts the seed's pictures in it (pictures of other devices).
        public static async Task<string> ContainerSasUrl(IEnumerable<string> seedBlobs)
        {
            var container = Container();
            if (!_created)
            {
                await container.CreateIfNotExistsAsync();
                foreach (var name in seedBlobs)
                {
                    var blob = container.GetBlockBlobReference(name);
                    if (!await blob.ExistsAsync())
                    {
                        blob.Properties.ContentType = "image/jpeg";
                        var bytes = Jpeg.For(name);
                        await blob.UploadFromByteArrayAsync(bytes, 0, bytes.Length);
                    }
                }
                _created = true;
            }
            var sas = container.GetSharedAccessSignature(new SharedAccessBlobPolicy
            {
                Permissions = SharedAccessBlobPermissions.Read | SharedAccessBlobPermissions.Write | SharedAccessBlobPermissions.List
                    | SharedAccessBlobPermissions.Create | SharedAccessBlobPermissions.Add | SharedAccessBlobPermissions.Delete,
                SharedAccessStartTime = DateTimeOffset.UtcNow.AddMinutes(-5),
                SharedAccessExpiryTime = DateTimeOffset.UtcNow.AddDays(1)
            });
            return container.Uri + sas;
        }

        // The blob's URL when the app has uploaded it, asked only once the container exists.
        public static async Task<string> ExistingBlobUrl(string name)
        {
            if (!_created)
            {
                return null;
            }
            try
            {
                var blob = Container().GetBlockBlobReference(name);
                return await blob.ExistsAsync() ? blob.Uri.ToString() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public static class Jpeg
    {
        private static readonly Dictionary<string, byte[]> Cache = new Dictionary<string, byte[]>();

        // A small picture made at first use, its colour taken from the name.
        public static byte[] For(string name)
        {
            lock (Cache)
            {
                if (!Cache.TryGetValue(name, out var bytes))
                {
                    int hash = name.Aggregate(17, (h, c) => unchecked(h * 31 + c));
                    using (var bitmap = new SKBitmap(160, 120))
                    using (var canvas = new SKCanvas(bitmap))
                    using (var paint = new SKPaint { Color = SKColors.White, IsAntialias = true })
                    {
                        canvas.Clear(new SKColor((byte)hash, (byte)(hash >> 8), (byte)(hash >> 16)));
                        canvas.DrawRect(20, 20, 120, 80, paint);
                        paint.Color = SKColors.Black;
                        canvas.DrawCircle(80, 60, 25, paint);
                        using (var image = SKImage.FromBitmap(bitmap))
                        using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 80))
                        {
                            bytes = data.ToArray();
                        }
                    }
                    Cache[name] = bytes;
                }
                return bytes;
            }
        }
    }
}
