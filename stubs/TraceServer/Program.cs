// Stand-in for the TraceApp tracking server and its sign-in service (not to be had here): the OAuth endpoints,
// login data, user, API version and every tracking route the app calls, answered from in-memory state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TraceServer;

var builder = WebApplication.CreateBuilder(args);
var seedPath = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
var state = new ServerState(seedPath);
var app = builder.Build();

app.Use(async (ctx, next) =>
{
    if (state.Unreachable && !ctx.Request.Path.StartsWithSegments("/test"))
    {
        ctx.Abort();
        return;
    }
    await next();
});

string BaseUrl(HttpRequest r) => r.Scheme + "://" + r.Host + "/";

IResult Json(HttpContext ctx, JToken token) => Results.Content(J.Expand(token ?? JValue.CreateNull(), BaseUrl(ctx.Request)).ToString(Formatting.None), "application/json");

IResult Error(int status, string message) => Results.Content(new JObject { ["error"] = message }.ToString(Formatting.None), "application/json", null, status);

string Token(HttpRequest r)
{
    var token = r.Headers.Authorization.ToString().Trim();
    // Every leading "Bearer " is stripped, so a doubled prefix passes, and a token sent with no
    // scheme at all is also accepted. RFC 6750 expects the scheme exactly once.
    while (token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
    {
        token = token.Substring(7).Trim();
    }
    return token;
}

bool Authorized(HttpRequest r)
{
    lock (state.Gate)
    {
        return state.AccessTokens.Contains(Token(r));
    }
}

// The user a code or token was given to: the seed's "user" unless a test signed in one of "users".
JObject UserOf(string token)
{
    lock (state.Gate)
    {
        return token != null && state.UserOf.TryGetValue(token, out var user) ? user : state.Obj("user");
    }
}

async Task<JToken> Body(HttpRequest r)
{
    using (var reader = new StreamReader(r.Body))
    {
        var text = await reader.ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? null : J.Normalize(J.Parse(text));
    }
}

int? IntOrNull(string text) => string.IsNullOrEmpty(text) ? null : int.Parse(text, CultureInfo.InvariantCulture);

// limit=&offset=&since= as the app sends them: empty limit is no limit, empty since is no filter.
(int offset, int? limit, DateTime? since) Paging(HttpRequest r) =>
    (IntOrNull(r.Query["offset"]) ?? 0, IntOrNull(r.Query["limit"]), J.Date(r.Query["since"]));

IEnumerable<JObject> Since(IEnumerable<JToken> items, DateTime? since) =>
    items.OfType<JObject>().Where(x => since == null || J.Date(J.Str(x, "Modified")) > since)
        .OrderBy(x => J.Date(J.Str(x, "Modified"))).ThenBy(x => J.Str(x, "ArticleRef"), StringComparer.Ordinal);

IEnumerable<JObject> Page(IEnumerable<JObject> items, int offset, int? limit) => limit == null ? items.Skip(offset) : items.Skip(offset).Take(limit.Value);

int RouteInt(HttpContext ctx, string name) => int.Parse((string)ctx.Request.RouteValues[name], CultureInfo.InvariantCulture);

TrackingRecord Record(HttpContext ctx, string id)
{
    if (!state.Trackings.TryGetValue(id, out var record))
    {
        record = new TrackingRecord
        {
            Data = new JObject { ["Id"] = id, ["InstallerId"] = RouteInt(ctx, "installerId").ToString(CultureInfo.InvariantCulture) },
            LicenceId = RouteInt(ctx, "licenceId")
        };
        state.Trackings[id] = record;
    }
    record.Modified = DateTime.UtcNow;
    return record;
}

void MergeList(JObject target, JObject incoming, string name, string key)
{
    if (!(J.Get(incoming, name) is JArray items) || items.Count == 0)
    {
        return;
    }
    var list = J.Get(target, name) as JArray ?? new JArray();
    foreach (JObject item in items.OfType<JObject>())
    {
        list.Where(x => J.Same(J.Get((JObject)x, key), J.Get(item, key))).ToList().ForEach(x => x.Remove());
        list.Add(item.DeepClone());
    }
    J.Set(target, name, list);
}

// Keeps what a PATCH brings: single parts replace, lists merge on their key, the geolocation replaces.
void Merge(JObject target, JObject incoming)
{
    foreach (var name in new[] { "Scan", "VirtualQr", "Traceability", "Notification", "Quality" })
    {
        if (J.Get(incoming, name) is JObject part)
        {
            J.Set(target, name, part.DeepClone());
        }
    }
    MergeList(target, incoming, "Data", "Type");
    MergeList(target, incoming, "Links", "Rank");
    MergeList(target, incoming, "Connections", "Ref");
    MergeList(target, incoming, "Pictures", "Rank");
    MergeList(target, incoming, "Documents", "Id");
    if (J.Get(incoming, "Geolocations") is JArray geolocations && geolocations.Count > 0)
    {
        J.Set(target, "Geolocations", geolocations.DeepClone());
    }
}

JObject TrackingOut(string id) => state.Trackings.TryGetValue(id, out var record) ? (JObject)record.Data.DeepClone() : null;

// The app sends the data type as its GenericType number, the seed by name.
string DataValue(JObject tracking, string type, int number) =>
    (J.Get(tracking, "Data") as JArray)?.OfType<JObject>().Where(x => string.Equals(J.Str(x, "Type"), type, StringComparison.OrdinalIgnoreCase) || J.Str(x, "Type") == number.ToString(CultureInfo.InvariantCulture))
        .Select(x => J.Str(x, "Value")).LastOrDefault();

// A worksharing asset row: what the tracking shows, overlaid by the seed's row of the same id.
JObject AssetRow(string id, TrackingRecord record)
{
    var t = record.Data;
    var scan = J.Get(t, "Scan") as JObject;
    var connections = (J.Get(t, "Connections") as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
    var status = connections.Select(x => J.Get(x, "Status")).LastOrDefault();
    var jobId = int.TryParse(DataValue(t, "JobId", 3), out var j) ? j : (int?)null;
    var row = new JObject
    {
        ["Id"] = id,
        ["ArtRef"] = J.Str(scan, "ArtRef"),
        ["JobName"] = DataValue(t, "JobName", 4),
        ["JobId"] = jobId,
        ["Notification"] = J.Get(t, "Notification") is JObject ? "Done" : "Todo",
        ["GPS"] = (J.Get(t, "Geolocations") as JArray)?.Count > 0,
        ["LastUpdated"] = record.Modified.ToString(J.DateFormat, CultureInfo.InvariantCulture),
        ["NDT"] = DataValue(t, "NDT", 11) != null,
        ["WeldingCode"] = status?.Type == JTokenType.Integer ? status : null,
        ["QualityCheck"] = (J.Get(t, "Pictures") as JArray)?.Count > 0 ? "Done" : "Todo",
        ["ScanData"] = scan != null ? "Done" : "Todo",
        ["SketchNumber"] = DataValue(t, "SketchNumber", 5),
        ["SketchItemNumber"] = DataValue(t, "SketchItemNumber", 6),
        ["Has_Torque"] = state.Torques.Any(x => J.Str(x, "asset_id") == id),
        ["UserId"] = J.Get(scan, "UserId"),
        ["ConstructionSiteId"] = state.Arr("jobs").OfType<JObject>().Where(x => jobId != null && (int?)J.Get(x, "Id") == jobId).Select(x => J.Get(x, "ConstructionSiteId")).FirstOrDefault(),
        ["BatchNumber"] = J.Str(J.Get(t, "Traceability") as JObject, "BatchNumber"),
        ["WMNumber"] = new JArray(connections.Select(x => J.Str(x, "SerialNumber")).Where(x => x != null))
    };
    var overlay = (state.Obj("worksharing")["assets"] as JArray)?.OfType<JObject>().FirstOrDefault(x => J.Str(x, "Id") == id);
    if (overlay != null)
    {
        row.Merge(overlay);
    }
    return row;
}

bool AssetMatches(JObject row, JObject f)
{
    bool Eq(string name) => J.Str(f, name) == null || J.Same(J.Get(row, name), J.Get(f, name));
    var wm = J.Str(f, "WMNumber");
    var day = J.Date(J.Str(row, "LastUpdated"))?.Date;
    return Eq("UserId") && Eq("JobId") && Eq("ConstructionSiteId") && Eq("BatchNumber") && Eq("SketchNumber") && Eq("SketchItemNumber")
        && (wm == null || J.Get(row, "WMNumber") is JArray a && a.Any(x => string.Equals(x.ToString(), wm, StringComparison.OrdinalIgnoreCase))
            || string.Equals(J.Str(row, "WMNumber"), wm, StringComparison.OrdinalIgnoreCase))
        && (J.Str(f, "DateFrom") == null || day >= J.Date(J.Str(f, "DateFrom"))?.Date)
        && (J.Str(f, "DateTo") == null || day <= J.Date(J.Str(f, "DateTo"))?.Date);
}

// A sketch matches an AbdRequest part when the names or the ids agree.
bool PartMatches(JObject sketch, string name, JObject wanted)
{
    if (wanted == null)
    {
        return true;
    }
    var part = J.Get(J.Get(sketch, "Measurements") as JObject, name) as JObject;
    var wantedName = J.Str(wanted, "Name");
    return part != null && (!string.IsNullOrEmpty(wantedName) && string.Equals(J.Str(part, "Name"), wantedName, StringComparison.OrdinalIgnoreCase)
        || J.Str(wanted, "Id") != null && J.Same(J.Get(part, "Id"), J.Get(wanted, "Id")));
}

bool Contains(string value, string wanted) => string.IsNullOrEmpty(wanted) || value != null && value.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;

JObject SketchOut(JObject sketch, int addFlags)
{
    var copy = (JObject)sketch.DeepClone();
    J.Set(copy, "Status", ((int?)J.Get(copy, "Status") ?? 0) | addFlags);
    foreach (var list in new[] { "Assets", "Products" }.Where(x => !(J.Get(copy, x) is JArray)))
    {
        J.Set(copy, list, new JArray());
    }
    return copy;
}

// ---- sign-in side ----

// Signs in at once the user /test/sign-in named; one the server doesn't know is refused.
app.MapGet("/oauth/authorize", (HttpRequest r) =>
{
    // The response_type, client_id and scope of the authorization request are never read, though
    // RFC 6749 requires response_type=code and a client_id there. Any redirect_uri is taken as
    // given.
    string redirect = r.Query["redirect_uri"];
    if (string.IsNullOrEmpty(redirect))
    {
        return Error(400, "redirect_uri missing");
    }
    var code = state.NewToken();
    string answer;
    lock (state.Gate)
    {
        var user = state.SignInLogin == null ? state.Obj("user")
            : new[] { state.Obj("user") }.Concat(state.Arr("users").OfType<JObject>()).FirstOrDefault(x => string.Equals(J.Str(x, "Login"), state.SignInLogin, StringComparison.OrdinalIgnoreCase));
        if (user == null)
        {
            answer = "error=access_denied";
        }
        else
        {
            state.Codes[code] = redirect;
            state.UserOf[code] = user;
            answer = "code=" + Uri.EscapeDataString(code);
        }
    }
    string stateValue = r.Query["state"];
    var location = redirect + (redirect.Contains('?') ? "&" : "?") + answer
        + (stateValue == null ? "" : "&state=" + Uri.EscapeDataString(stateValue));
    return Results.Redirect(location);
});

app.MapPost("/oauth/token", async (HttpRequest r) =>
{
    if (!r.HasFormContentType)
    {
        return Error(400, "invalid_request");
    }
    var form = await r.ReadFormAsync();
    // The token request's client_id and client credentials are not read, so no client is checked
    // against the code or refresh token it brings, unlike RFC 6749, which ties a code to the
    // client it was issued to.
    string grant = form["grant_type"];
    string given = grant == "authorization_code" ? form["code"] : form["refresh_token"];
    var user = UserOf(given);
    lock (state.Gate)
    {
        if (grant == "authorization_code")
        {
            string code = form["code"];
            // A redirect_uri is compared only when the token request sends one. RFC 6749 requires
            // it whenever the authorization request had one, as every code issued here did.
            if (code == null || !state.Codes.TryGetValue(code, out var redirect)
                || !string.IsNullOrEmpty(form["redirect_uri"]) && form["redirect_uri"] != redirect)
            {
                return Error(400, "invalid_grant");
            }
            state.Codes.Remove(code);
        }
        else if (grant == "refresh_token")
        {
            string refresh = form["refresh_token"];
            if (refresh == null || !state.RefreshTokens.Contains(refresh))
            {
                return Error(400, "invalid_grant");
            }
        }
        else
        {
            return Error(400, "unsupported_grant_type");
        }
        var access = state.NewToken();
        var newRefresh = state.NewToken();
        state.AccessTokens.Add(access);
        state.RefreshTokens.Add(newRefresh);
        state.UserOf[access] = user;
        state.UserOf[newRefresh] = user;
        // The 3600-second lifetime is only reported. In this file, only /test/expire-tokens
        // removes access tokens. A refresh token also stays usable after a refresh, which RFC 6750
        // and RFC 6749 allow.
        var answer = new JObject { ["access_token"] = access, ["refresh_token"] = newRefresh, ["token_type"] = "Bearer", ["expires_in"] = "3600" };
        return Results.Content(answer.ToString(Formatting.None), "application/json");
    }
});

app.MapGet("/api/v1", (HttpContext ctx) => Json(ctx, new JObject { ["Api"] = (string)state.Seed["apiVersion"] ?? "1.0" }));

app.MapGet("/api/v1/login-related-data", (HttpContext ctx) =>
{
    if (!Authorized(ctx.Request))
    {
        return Error(401, "unauthorized");
    }
    // A user of "users" sees only their licences, with the regions and installers of these.
    var only = J.Get(UserOf(Token(ctx.Request)), "licences") as JArray;
    var licences = state.Arr("licences").OfType<JObject>().Where(x => only == null || only.Any(id => J.Same(id, J.Get(x, "id")))).ToList();
    var regions = new JArray(state.Arr("regions").OfType<JObject>().Where(x => licences.Any(l => J.Same(J.Get(l, "region_id"), J.Get(x, "id")))).Select(x => x.DeepClone()));
    foreach (JObject region in regions)
    {
        region["tracking_url"] = BaseUrl(ctx.Request).TrimEnd('/');
    }
    var installers = state.Arr("installers").OfType<JObject>().Where(x => licences.Any(l => J.Same(J.Get(l, "id"), J.Get(x, "licence_id"))));
    return Json(ctx, new JObject { ["regions"] = regions, ["licences"] = new JArray(licences), ["installers"] = new JArray(installers) });
});

app.MapGet("/api/v1/me", (HttpContext ctx) =>
{
    if (!Authorized(ctx.Request))
    {
        return Error(401, "unauthorized");
    }
    var user = (JObject)UserOf(Token(ctx.Request)).DeepClone();
    user.Remove("licences");
    return Json(ctx, user);
});

// A logout keeps the header it came with.
IResult Logout(HttpRequest r)
{
    lock (state.Gate)
    {
        state.Logouts.Add(r.Headers.Authorization.ToString());
    }
    return Results.Ok();
}

app.MapMethods("/authx/logout", new[] { "GET", "POST" }, Logout);
app.MapMethods("/authx/oauth/logout", new[] { "GET", "POST" }, Logout);

app.MapGet("/files/{name}", (string name) => Results.File(Jpeg.For(name), "image/jpeg"));

// ---- test side ----

// The login the browser signs in with from now on (none: the seed's user).
app.MapPost("/test/sign-in", (HttpContext ctx) =>
{
    lock (state.Gate)
    {
        state.SignInLogin = string.IsNullOrEmpty(ctx.Request.Query["login"]) ? null : (string)ctx.Request.Query["login"];
    }
    return Results.Ok();
});

// While on, every other request has its connection dropped, as when the server can't be reached.
app.MapPost("/test/unreachable", (HttpContext ctx) =>
{
    state.Unreachable = ctx.Request.Query["on"] != "false";
    return Results.Ok();
});

// With refresh=true the refresh tokens go too: the session is refused.
app.MapPost("/test/expire-tokens", (HttpContext ctx) =>
{
    lock (state.Gate)
    {
        var count = state.AccessTokens.Count;
        state.AccessTokens.Clear();
        if (ctx.Request.Query["refresh"] == "true")
        {
            state.RefreshTokens.Clear();
        }
        return Json(ctx, new JObject { ["expired"] = count });
    }
});

app.MapGet("/test/state", (HttpContext ctx) =>
{
    lock (state.Gate)
    {
        return Json(ctx, new JObject
        {
            ["Trackings"] = new JArray(state.Trackings.Select(x => new JObject
            {
                ["Id"] = x.Key,
                ["LicenceId"] = x.Value.LicenceId,
                ["Modified"] = x.Value.Modified.ToString(J.DateFormat, CultureInfo.InvariantCulture),
                ["Tracking"] = x.Value.Data
            })),
            ["TrackingPatches"] = new JArray(state.TrackingPatches),
            ["Torques"] = new JArray(state.Torques),
            ["Notifications"] = new JArray(state.Notifications),
            ["QcSteps"] = new JArray(state.QcSteps),
            ["Sketches"] = new JArray(state.Sketches.Values),
            ["VirtualQrIds"] = new JArray(state.VirtualQrIds),
            ["Logouts"] = new JArray(state.Logouts),
            ["AccessTokens"] = state.AccessTokens.Count,
            ["RefreshTokens"] = state.RefreshTokens.Count
        });
    }
});

// ---- tracking API ----

var api = app.MapGroup("/api/v1/licences/{licenceId}/installers/{installerId}");
api.AddEndpointFilter(async (ctx, next) =>
{
    var http = ctx.HttpContext;
    if (!Authorized(http.Request))
    {
        return Error(401, "unauthorized");
    }
    var licence = (string)http.Request.RouteValues["licenceId"];
    var installer = (string)http.Request.RouteValues["installerId"];
    if (!state.Arr("installers").OfType<JObject>().Any(x => J.Str(x, "id") == installer && J.Str(x, "licence_id") == licence))
    {
        return Error(404, "unknown licence or installer");
    }
    try
    {
        return await next(ctx);
    }
    catch (Exception e) when (e is FormatException || e is JsonException || e is OverflowException || e is InvalidCastException)
    {
        return Error(400, e.Message);
    }
});

api.MapGet("/jobs", (HttpContext ctx) =>
{
    var installer = RouteInt(ctx, "installerId");
    return Json(ctx, new JArray(state.Arr("jobs").OfType<JObject>().Where(x => (int?)J.Get(x, "InstallerId") == installer)));
});

api.MapGet("/sites", (HttpContext ctx) => Json(ctx, state.Arr("sites")));

api.MapGet("/gps_params", (HttpContext ctx) => Json(ctx, state.Obj("gpsParams")));

api.MapGet("/certificates", (HttpContext ctx) =>
{
    var now = DateTime.UtcNow;
    return Json(ctx, new JArray(state.Arr("certificates").OfType<JObject>().Select(seed =>
    {
        var c = (JObject)seed.DeepClone();
        var days = (int?)J.Take(c, "expires_in_days") ?? 365;
        c["expired_at"] = now.Date.AddDays(days).ToString(J.DateFormat, CultureInfo.InvariantCulture);
        c["created_at"] = now.Date.AddDays(days - 730).ToString(J.DateFormat, CultureInfo.InvariantCulture);
        c["updated_at"] = now.Date.AddDays(-1).ToString(J.DateFormat, CultureInfo.InvariantCulture);
        c["Expired"] = days < 0;
        c["ExpiringSoon"] = days >= 0 && days <= 30;
        return c;
    })));
});

api.MapGet("/flow-sequences", (HttpContext ctx) => Json(ctx, state.Arr("flowSequences")));

api.MapGet("/list-flanges", (HttpContext ctx) => Json(ctx, state.Obj("torqueReference")));

api.MapGet("/qc_list", (HttpContext ctx) =>
{
    var qc = state.Obj("qc");
    var id = IntOrNull(ctx.Request.Query["id"]);
    JArray Part(string name, string key) => new JArray(((qc[name] as JArray) ?? new JArray()).OfType<JObject>().Where(x => id == null || (int?)J.Get(x, key) == id));
    return Json(ctx, new JObject { ["Lists"] = Part("Lists", "Id"), ["Steps"] = Part("Steps", "ListId"), ["Instructions"] = Part("Instructions", "ListId") });
});

api.MapGet("/virtual_qr", (HttpContext ctx) =>
{
    var quantity = IntOrNull(ctx.Request.Query["quantity"]) ?? 0;
    if (quantity < 0 || quantity > 10000)
    {
        return Error(400, "bad quantity");
    }
    lock (state.Gate)
    {
        var ids = Enumerable.Range(0, quantity).Select(_ => state.NewScanId()).ToList();
        state.VirtualQrIds.AddRange(ids);
        return Json(ctx, new JArray(ids));
    }
});

// Products: GET lists the standard catalogue, POST looks up any product by article refs or EANs.
api.MapGet("/products", (HttpContext ctx) =>
{
    var (offset, limit, since) = Paging(ctx.Request);
    return Json(ctx, new JArray(Page(Since(state.Arr("products"), since).Where(x => (bool?)J.Get(x, "Standard") != false), offset, limit)));
});

api.MapGet("/products/count", (HttpContext ctx) =>
    Json(ctx, Since(state.Arr("products"), J.Date(ctx.Request.Query["since"])).Count(x => (bool?)J.Get(x, "Standard") != false)));

api.MapPost("/products", async (HttpContext ctx) =>
{
    var request = await Body(ctx.Request) as JObject ?? new JObject();
    var refs = (J.Get(request, "ArticleRefs") as JArray)?.Select(x => x.ToString()).ToList() ?? new List<string>();
    var eans = (J.Get(request, "Eans") as JArray)?.Select(x => x.ToString()).ToList() ?? new List<string>();
    return Json(ctx, new JArray(state.Arr("products").OfType<JObject>().Where(x => refs.Contains(J.Str(x, "ArticleRef")) || eans.Contains(J.Str(x, "EAN")))));
});

api.MapGet("/products/refs", (HttpContext ctx) =>
{
    var (offset, limit, since) = Paging(ctx.Request);
    var page = Page(Since(state.Arr("productRefs"), since), offset, limit).ToList();
    var modified = page.Select(x => J.Date(J.Str(x, "Modified"))).Max() ?? DateTime.UtcNow;
    return Json(ctx, new JObject
    {
        ["Products"] = new JArray(page.Select(x => new JObject { ["ArticleRef"] = J.Get(x, "ArticleRef"), ["Ean"] = J.Get(x, "Ean") })),
        ["Modified"] = modified.ToString(J.DateFormat, CultureInfo.InvariantCulture)
    });
});

api.MapGet("/products/refs/count", (HttpContext ctx) => Json(ctx, Since(state.Arr("productRefs"), J.Date(ctx.Request.Query["since"])).Count()));

api.MapGet("/other_products", (HttpContext ctx) =>
{
    var (offset, limit, since) = Paging(ctx.Request);
    return Json(ctx, new JArray(Page(Since(state.Arr("otherProducts"), since), offset, limit)));
});

api.MapGet("/other_products/count", (HttpContext ctx) => Json(ctx, Since(state.Arr("otherProducts"), J.Date(ctx.Request.Query["since"])).Count()));

// Trackings.
api.MapMethods("/trackings", new[] { "PATCH" }, async (HttpContext ctx) =>
{
    var body = await Body(ctx.Request);
    var items = body as JArray ?? (body is JObject one ? new JArray(one) : null);
    if (items == null)
    {
        return Error(400, "a list of trackings is expected");
    }
    lock (state.Gate)
    {
        state.TrackingPatches.Add(body);
        foreach (JObject tracking in items.OfType<JObject>().Where(x => J.Str(x, "Id") != null))
        {
            Merge(Record(ctx, J.Str(tracking, "Id")).Data, tracking);
        }
    }
    return Results.Ok();
});

api.MapGet("/trackings/{id}", async (HttpContext ctx, string id) =>
{
    var since = J.Date(ctx.Request.Query["since"]);
    JObject tracking;
    lock (state.Gate)
    {
        if (!state.Trackings.TryGetValue(id, out var record) || since != null && record.Modified <= since)
        {
            return Results.StatusCode(304);
        }
        tracking = TrackingOut(id);
    }
    if (J.Get(tracking, "Scan") is JObject scan && string.IsNullOrEmpty(J.Str(scan, "ProductImageUrl")))
    {
        var url = await Blob.ExistingBlobUrl(id + "_assets.jpg");
        if (url != null)
        {
            J.Set(scan, "ProductImageUrl", url);
        }
    }
    return Json(ctx, tracking);
});

api.MapPost("/trackings-qc", async (HttpContext ctx) =>
{
    var ids = (J.Get(await Body(ctx.Request) as JObject ?? new JObject(), "Ids") as JArray)?.Select(x => x.ToString()).ToList() ?? new List<string>();
    lock (state.Gate)
    {
        return Json(ctx, new JArray(ids.Distinct().Select(TrackingOut).Where(x => x != null)));
    }
});

api.MapPost("/trackings/{scanId}/qc-step", async (HttpContext ctx, string scanId) =>
{
    var body = await Body(ctx.Request) as JObject;
    if (!(J.Get(body, "Picture") is JObject picture))
    {
        return Error(400, "Picture missing");
    }
    var answer = (JObject)picture.DeepClone();
    J.Set(answer, "ScanId", scanId);
    J.Set(answer, "Date", J.Now());
    if (J.Str(answer, "AuthorId") == null)
    {
        J.Set(answer, "AuthorId", J.Get(state.Obj("user"), "id"));
    }
    lock (state.Gate)
    {
        state.QcSteps.Add(body);
        Merge(Record(ctx, scanId).Data, new JObject { ["Pictures"] = new JArray(answer) });
    }
    return Json(ctx, new JObject { ["Ids"] = scanId, ["Picture"] = answer });
});

api.MapPost("/trackings/{scanId}/notifications", async (HttpContext ctx, string scanId) =>
{
    var body = await Body(ctx.Request) as JObject;
    if (!(J.Get(body, "Notification") is JObject notification))
    {
        return Error(400, "Notification missing");
    }
    var answer = (JObject)notification.DeepClone();
    J.Set(answer, "ScanId", scanId);
    lock (state.Gate)
    {
        state.Notifications.Add(body);
        J.Set(Record(ctx, scanId).Data, "Notification", answer);
    }
    return Json(ctx, new JObject { ["Ids"] = scanId, ["Notification"] = new JArray(answer) });
});

api.MapPost("/trackings/{assetId}/torques", async (HttpContext ctx, string assetId) =>
{
    if (!(await Body(ctx.Request) is JObject torque))
    {
        return Error(400, "a torque is expected");
    }
    if (J.Str(torque, "asset_id") == null)
    {
        J.Set(torque, "asset_id", assetId);
    }
    lock (state.Gate)
    {
        state.Torques.Add(torque);
    }
    return Results.Ok();
});

api.MapGet("/trackings/{assetId}/torques", (HttpContext ctx, string assetId) =>
{
    lock (state.Gate)
    {
        return Json(ctx, new JArray(state.Torques.Where(x => J.Str(x, "asset_id") == assetId)));
    }
});

api.MapGet("/picture_storage", async (HttpContext ctx) =>
{
    try
    {
        return Json(ctx, new JObject { ["Url"] = await Blob.ContainerSasUrl(state.Arr("blobs").Select(x => x.ToString())) });
    }
    catch (Exception e)
    {
        return Error(503, "blob storage unavailable: " + e.Message);
    }
});

// Worksharing.
api.MapGet("/assets/filters", (HttpContext ctx) => Json(ctx, new JObject
{
    ["Installers"] = state.Obj("worksharing")["installers"] ?? new JArray(),
    ["ConstructionSites"] = new JArray(state.Arr("sites").OfType<JObject>().Select(x => new JObject { ["Id"] = J.Get(x, "Id"), ["Name"] = J.Get(x, "Name") })),
    ["Jobs"] = new JArray(state.Arr("jobs").OfType<JObject>().Select(x => new JObject
    {
        ["Id"] = J.Get(x, "Id"),
        ["Name"] = J.Get(x, "Name"),
        ["ConstructionSiteId"] = J.Get(x, "ConstructionSiteId")
    }))
}));

api.MapPost("/assets/search", async (HttpContext ctx) =>
{
    var filter = await Body(ctx.Request) as JObject ?? new JObject();
    var perPage = Math.Max(1, (int?)J.Get(filter, "PerPageItems") ?? 20);
    var pageNumber = Math.Max(1, (int?)J.Get(filter, "PageNumber") ?? 1);
    List<JObject> rows;
    lock (state.Gate)
    {
        rows = state.Trackings.Select(x => AssetRow(x.Key, x.Value)).Where(x => AssetMatches(x, filter))
            .OrderByDescending(x => J.Str(x, "LastUpdated"), StringComparer.Ordinal).ThenBy(x => J.Str(x, "Id"), StringComparer.Ordinal).ToList();
    }
    var last = (int?)J.Get(filter, "LastAssetNo");
    if (last != null)
    {
        rows = rows.Take(last.Value).ToList();
    }
    var hasNext = pageNumber * perPage < rows.Count;
    return Json(ctx, new JObject
    {
        ["Assets"] = new JArray(rows.Skip((pageNumber - 1) * perPage).Take(perPage).Select(x =>
        {
            x.Remove("WMNumber");
            return x;
        })),
        ["Pagination"] = new JObject
        {
            ["CurrentPage"] = pageNumber,
            ["PerPageItems"] = perPage,
            ["NextPage"] = hasNext ? pageNumber + 1 : null,
            ["TotalAssets"] = rows.Count
        }
    });
});

api.MapPost("/assets/fetch", async (HttpContext ctx) =>
{
    var ids = (J.Get(await Body(ctx.Request) as JObject ?? new JObject(), "Ids") as JArray)?.Select(x => x.ToString()).ToList() ?? new List<string>();
    lock (state.Gate)
    {
        return Json(ctx, new JArray(ids.Distinct().Select(TrackingOut).Where(x => x != null)));
    }
});

// As-built drawings.
api.MapPost("/sketches", async (HttpContext ctx) =>
{
    if (!(await Body(ctx.Request) is JObject sketch) || (J.Str(sketch, "DataId") ?? J.Str(sketch, "Id")) == null)
    {
        return Error(400, "a sketch with DataId is expected");
    }
    J.Set(sketch, "DataId", J.Str(sketch, "DataId") ?? J.Str(sketch, "Id"));
    J.Set(sketch, "Status", 2);
    if (J.Str(sketch, "LastModificationTime") == null)
    {
        J.Set(sketch, "LastModificationTime", J.Now());
    }
    lock (state.Gate)
    {
        state.Sketches[J.Str(sketch, "DataId")] = sketch;
    }
    return Results.Ok();
});

api.MapPost("/sketches/search", async (HttpContext ctx) =>
{
    var request = await Body(ctx.Request) as JObject ?? new JObject();
    lock (state.Gate)
    {
        return Json(ctx, new JArray(state.Sketches.Values
            .Where(x => ((int?)J.Get(x, "Status") & 32) == 0)
            .Where(x => Contains(J.Str(x, "Name"), J.Str(request, "Name")) && Contains(J.Str(x, "SketchNumber"), J.Str(request, "SketchNumber")))
            .Where(x => PartMatches(x, "Installer", J.Get(request, "Installer") as JObject) && PartMatches(x, "ConstructionSite", J.Get(request, "ConstructionSite") as JObject)
                && PartMatches(x, "Job", J.Get(request, "Job") as JObject))
            .Select(x => SketchOut(x, 2))));
    }
});

// Answers the sketches the app lacks or has older, and the deleted ones it still has.
api.MapPost("/sketches/sync", async (HttpContext ctx) =>
{
    var known = new Dictionary<string, DateTime?>();
    foreach (JObject item in (await Body(ctx.Request) as JArray ?? new JArray()).OfType<JObject>())
    {
        var id = J.Str(item, "Id") ?? J.Str(item, "DataId");
        if (id != null)
        {
            known[id] = J.Date(J.Str(item, "LastModificationTime"));
        }
    }
    lock (state.Gate)
    {
        return Json(ctx, new JArray(state.Sketches.Values.Where(x =>
        {
            var id = J.Str(x, "DataId");
            var deleted = ((int?)J.Get(x, "Status") & 32) != 0;
            if (!known.TryGetValue(id, out var appTime))
            {
                return !deleted;
            }
            return deleted || appTime == null || J.Date(J.Str(x, "LastModificationTime")) > appTime;
        }).Select(x => SketchOut(x, 2))));
    }
});

app.Run();
