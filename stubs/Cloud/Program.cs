// Stand-in for TorreVia's cloud: the REST API that commands the heaters (every endpoint the app's
// Services/ApiService.cs calls) and the B2C sign-in service the app reaches through MSAL. State is
// kept in memory. Settings (environment variables or appsettings.json):
//   TORREVIA_CLOUD_PORT (http, default 5080), TORREVIA_CLOUD_HTTPS_PORT (https, default 5443),
//   TORREVIA_CERT_DIR (default /tmp/torrevia-cloud), TORREVIA_MIN_APP_VERSION (default 0.0.0),
//   TORREVIA_HEATER_ID / TORREVIA_HEATER_CODE / TORREVIA_HEATER_BLE_NAME (the heaters: comma-separated lists, the i-th
//   of each belonging together) / TORREVIA_HEATER_MODEL,
//   TORREVIA_TERMS_ACCEPTED (new users start with the terms accepted, default false),
//   TORREVIA_TOKEN_KEY (signs the tokens, so they outlive a restart).
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using TorreVia.Cloud;

var builder = WebApplication.CreateBuilder(args);
var cfg = builder.Configuration;
int port = cfg.GetValue("TORREVIA_CLOUD_PORT", 5080), httpsPort = cfg.GetValue("TORREVIA_CLOUD_HTTPS_PORT", 5443);
var cert = Cert.LoadOrCreate(cfg["TORREVIA_CERT_DIR"] ?? Path.Combine(Path.GetTempPath(), "torrevia-cloud"));
builder.WebHost.ConfigureKestrel(k =>
{
    k.Listen(IPAddress.Loopback, port);
    k.Listen(IPAddress.Loopback, httpsPort, l => l.UseHttps(cert));
});
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);

var app = builder.Build();
var store = new Store(cfg);
app.Use(async (ctx, next) =>
{
    try { await next(); }
    catch (ApiError e) { ctx.Response.StatusCode = e.Status; await ctx.Response.WriteAsync(e.Message); }
});
Identity.Map(app, store, cfg);
Sites.Map(app, store);
Zones.Map(app, store);
Schedules.Map(app, store);
Notifications.Map(app, store);
app.Lifetime.ApplicationStarted.Register(() =>
    Console.WriteLine($"cloud stand-in: http://127.0.0.1:{port}, https://127.0.0.1:{httpsPort} (certificate {cert.Thumbprint})"));
app.Run();

namespace TorreVia.Cloud
{
    /// <summary>An answer other than 200: 400 bad request, 401 no user, 403 not a member, 404 gone.</summary>
    public class ApiError(int status, string message = "") : Exception(message)
    {
        public int Status { get; } = status;
    }

    public static class Api
    {
        /// <summary>POST with a JSON body (object, array, bare string or nothing); the answer is the JSON of
        /// what the handler returns, and an empty 200 when it returns null.</summary>
        public static void Post(this WebApplication app, Store store, string path, Func<UserRec, JsonNode, object> handler) =>
            app.MapPost(path, async (HttpContext ctx) =>
            {
                var body = await Body(ctx.Request);
                lock (store) return Answer(handler(Caller(ctx), body));
            });

        public static void Get(this WebApplication app, Store store, string path, Func<UserRec, HttpRequest, object> handler) =>
            app.MapGet(path, (HttpContext ctx) => { lock (store) return Answer(handler(Caller(ctx), ctx.Request)); });

        static IResult Answer(object result) => result switch { null => Results.Ok(), IResult r => r, _ => Results.Json(result) };

        static UserRec Caller(HttpContext ctx) => ctx.Items["user"] as UserRec;

        public static async Task<JsonNode> Body(HttpRequest request)
        {
            var text = await new StreamReader(request.Body).ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(text)) return null;
            try { return JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }); }
            catch (System.Text.Json.JsonException) { throw new ApiError(400, "body is not JSON"); }
        }

        // Case-insensitive readers of a request body that ignore what they do not know.
        public static string Str(this JsonNode n, string key) => n is JsonObject o && o[key] is JsonValue v ? v.ToString() : null;
        public static string Str(this JsonNode n) => n is JsonValue v ? v.ToString() : null;
        public static Guid Guid(this JsonNode n, string key) => System.Guid.TryParse(n.Str(key), out var g) ? g : System.Guid.Empty;
        public static int? Int(this JsonNode n, string key) => int.TryParse(n.Str(key), out var i) ? i : null;
        public static double? Dbl(this JsonNode n, string key) =>
            double.TryParse(n.Str(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : null;
        public static bool Bool(this JsonNode n, string key) => bool.TryParse(n.Str(key), out var b) && b;
        public static DateTime? Date(this JsonNode n, string key) =>
            DateTime.TryParse(n.Str(key), System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var d) ? d : null;
        public static IEnumerable<JsonNode> Items(this JsonNode n, string key = null) =>
            (key == null ? n : (n as JsonObject)?[key]) is JsonArray a ? a.Where(x => x != null) : [];
    }

    /// <summary>The https certificate: made once (self-signed, for 127.0.0.1 and localhost), kept as PEM in the
    /// certificate folder (cert.pem: what curl takes with --cacert), and put in the current user's root
    /// store of .NET, which is what makes every .NET process of this user, MSAL's included, trust it.</summary>
    static class Cert
    {
        const string Subject = "CN=TorreVia cloud stand-in";

        public static X509Certificate2 LoadOrCreate(string dir)
        {
            string certFile = Path.Combine(dir, "cert.pem"), keyFile = Path.Combine(dir, "key.pem");
            X509Certificate2 cert = null;
            if (File.Exists(certFile) && File.Exists(keyFile))
            {
                cert = X509Certificate2.CreateFromPemFile(certFile, keyFile);
                if (cert.NotAfter < DateTime.Now.AddDays(1)) cert = null;
            }
            if (cert == null)
            {
                using var rsa = RSA.Create(2048);
                var request = new CertificateRequest(Subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddIpAddress(IPAddress.Loopback);
                names.AddDnsName("localhost");
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
                cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(2));
                Directory.CreateDirectory(dir);
                File.WriteAllText(certFile, cert.ExportCertificatePem());
                File.WriteAllText(keyFile, rsa.ExportPkcs8PrivateKeyPem());
                cert = X509Certificate2.CreateFromPemFile(certFile, keyFile);
            }
            using var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            root.Open(OpenFlags.ReadWrite);
            foreach (var old in root.Certificates.Where(c => c.Subject == Subject && c.NotAfter < DateTime.Now).ToList())
                root.Remove(old);
            if (root.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false).Count == 0)
                root.Add(X509CertificateLoader.LoadCertificate(cert.RawData));
            return cert;
        }
    }
}
