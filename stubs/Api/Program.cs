// Stands in for the app's servers (api.ixriza / api.orderhub / api.ordering and the Google Maps web services):
// HTTPS on 127.0.0.1:443, answers from seed.json and from what the app posted while it runs.
// Usage: dotnet StubApi.dll PEM_PATH   (or env TALVIREN_API_PEM); env TALVIREN_API_LOG = file that gets every printed line.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

var pemPath = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("TALVIREN_API_PEM");
var logPath = Environment.GetEnvironmentVariable("TALVIREN_API_LOG");
if (string.IsNullOrEmpty(pemPath)) { Console.Error.WriteLine("usage: StubApi PEM_PATH"); return 2; }

var hosts = new[] { "api.ixriza.example", "api.orderhub.example", "api.ordering.example", "maps.googleapis.com" };
var db = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))).AsObject();
db["OtpRequests"] = new JsonArray();
var json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var gate = new SemaphoreSlim(1);

// Self-signed certificate for the four host names, valid from yesterday for a year.
using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
var req = new CertificateRequest("CN=" + hosts[0], key, HashAlgorithmName.SHA256);
var san = new SubjectAlternativeNameBuilder();
foreach (var h in hosts) san.AddDnsName(h);
req.CertificateExtensions.Add(san.Build());
req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
var cert = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 443, l => l.UseHttps(cert)));
var app = builder.Build();

// One request at a time: the data is plain JSON nodes.
app.Use(async (ctx, next) =>
{
    await gate.WaitAsync();
    try { await next(); } finally { gate.Release(); }
    Say($"{ctx.Request.Method} {ctx.Request.Host}{ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
});

var ix = app.MapGroup("/api").RequireHost("api.ixriza.example");
var oh = app.MapGroup("/api").RequireHost("api.orderhub.example");
var od = app.MapGroup("/api").RequireHost("api.ordering.example");
var gm = app.MapGroup("/maps/api").RequireHost("maps.googleapis.com");

// --- api.ixriza.example: stores, menus, vouchers, customers, addresses
ix.MapGet("/ItemNotRequired", () => J(db["PaymentKeys"]));
ix.MapGet("/RestrictedAreas/GetLocations", (int busId) => Found(Keyed("RestrictedAreas", busId)));
ix.MapGet("/ABusinessDetail/{id:int}", (int id) => Found(ById("Outlets", "ID", id)));
ix.MapGet("/MultiChainStores/{chainId:int}", (int chainId) => J(List(Arr("Outlets").Where(s => (int)s["ChainId"] == chainId))));
ix.MapGet("/ADeliveryFee/{id:int}", (int id) => Found(Keyed("DeliveryFees", id)));
ix.MapGet("/TopCategory", (int Id) => J(Keyed("TopCategories", Id) ?? new JsonArray()));
ix.MapGet("/avoucher", (string code, int BusinessId) =>
{
    var mine = Arr("Vouchers").Where(v => (int)v["BusinessId"] == BusinessId || (int)v["BusinessId"] == ChainOf(BusinessId));
    if (code == null) return J(List(mine));
    return J(mine.FirstOrDefault(v => string.Equals((string)v["VoucherCodeText"], code.Trim(), StringComparison.OrdinalIgnoreCase)));
});
ix.MapGet("/AppVersion", () => J(db["AppVersion"]));
ix.MapPost("/AppVersion", async (HttpRequest r) => J(db["AppVersion"] = await Body(r)));
ix.MapGet("/AMenu/{menuRatesId:int}", (int menuRatesId) => Found(Keyed("Menus", menuRatesId)));

ix.MapGet("/ACustomer/{id:int}", (int id) => ById("Customers", "ID", id) is JsonNode c ? J(WithOrders(c)) : Results.NotFound());
ix.MapGet("/ACustomer/ByPhone", (string phone) => string.IsNullOrEmpty(phone) ? Results.BadRequest() :
    J(WithOrders(Arr("Customers").FirstOrDefault(c => (string)c["Phone"] == phone) ?? NewCustomer("", "", phone, "", null))));
ix.MapGet("/ACustomer/Login", (string email, string pswd) => Found(Arr("Customers").FirstOrDefault(c => !string.IsNullOrEmpty(pswd)
    && string.Equals((string)c["Email"], email, StringComparison.OrdinalIgnoreCase) && (string)c["Pswd"] == pswd) is JsonNode c ? WithOrders(c) : null));
ix.MapGet("/ACustomer/Social", (string socialId, string email, string name, string phone, string postCode) =>
{
    var c = string.IsNullOrEmpty(socialId) ? null : Arr("Customers").FirstOrDefault(x => (string)x["SocialId"] == socialId);
    c ??= string.IsNullOrEmpty(email) ? null : Arr("Customers").FirstOrDefault(x => string.Equals((string)x["Email"], email, StringComparison.OrdinalIgnoreCase));
    if (c != null && !string.IsNullOrEmpty(socialId)) c["SocialId"] = socialId;
    return J(WithOrders(c ?? NewCustomer(name, email, phone, postCode, socialId)));
});
ix.MapPost("/ACustomer/{id:int}", async (int id, HttpRequest r) =>
{
    var c = ById("Customers", "ID", id);
    if (c == null) return Results.NotFound();
    var b = await Body(r);
    foreach (var f in new[] { "Email", "Phone", "Pswd", "PostalCode", "LastName", "Address", "FirstName" })
        if (b[f] != null) c[f] = b[f].DeepClone();
    return J(WithOrders(c));
});
ix.MapGet("/ACustomer/RefBusiness", (int customerId, int businessId) =>
{
    var c = ById("Customers", "ID", customerId);
    if (c == null) return Results.NotFound();
    c["OnboardedBusinessId"] = businessId;
    return J(true);
});

ix.MapGet("/ACustomerAddress", (int customerId) => J(List(Arr("Addresses").Where(a => (int)a["CustomerId"] == customerId))));
ix.MapPost("/ACustomerAddress", async (HttpRequest r) =>
{
    var a = await Body(r);
    a["Id"] = NextId("Addresses", "Id");
    Arr("Addresses").Add(a);
    return J(a);
});
ix.MapPut("/ACustomerAddress/{id:int}", async (int id, HttpRequest r) =>
{
    var i = Arr("Addresses").IndexOf(ById("Addresses", "Id", id));
    if (i < 0) return Results.NotFound();
    var a = await Body(r);
    a["Id"] = id;
    Arr("Addresses")[i] = a;
    return J(a);
});
ix.MapDelete("/ACustomerAddress/{id:int}", (int id) => Arr("Addresses").Remove(ById("Addresses", "Id", id)) ? J(true) : Results.NotFound());

// --- api.orderhub.example: offers, settings, feedback, disabled items, orders
oh.MapGet("/DailyOffer", (int Id) => J(Keyed("DailyOffers", Id) ?? new JsonArray()));
oh.MapGet("/GlobalSet", (int Id) => J(Keyed("GlobalSet", Id)));
oh.MapGet("/RushHours", (int Id) => J(Keyed("RushHours", Id) ?? new JsonArray()));
oh.MapGet("/OrderFeedbacks", (int orderId) => J(Arr("Feedbacks").LastOrDefault(f => (int)f["OrderId"] == orderId)));
oh.MapPost("/OrderFeedbacks", async (HttpRequest r) =>
{
    var f = await Body(r);
    f["ID"] = NextId("Feedbacks", "ID");
    Arr("Feedbacks").Add(f);
    return J(f);
});
oh.MapGet("/DisabledItems/{storeId:int}", (int storeId) => Found(Keyed("DisabledItems", storeId)));
oh.MapPost("/DisabledItems/{storeId:int}", async (int storeId, HttpRequest r) =>
{
    if (Keyed("DisabledItems", storeId) is not JsonArray list) return Results.NotFound();
    var b = await Body(r);
    list.Add(new JsonObject { ["ItemType"] = (string)b["ItemType"], ["ItemId"] = (int)b["ItemId"] });
    return J(true);
});
oh.MapDelete("/DisabledItems/{storeId:int}/{itemId:int}", (int storeId, int itemId) =>
    Keyed("DisabledItems", storeId) is JsonArray list && list.Remove(list.FirstOrDefault(x => (int)x["ItemId"] == itemId)) ? J(true) : Results.NotFound());
oh.MapGet("/Invoice/{orderId:int}", IResult (int orderId) =>
{
    var o = ById("Orders", "ID", orderId);
    if (o == null) return Results.NotFound();
    o["Invoiced"] = true;
    return Results.Ok();
});
oh.MapPost("/AOrder", async (HttpRequest r) =>
{
    var o = await Body(r);
    var id = NextId("Orders", "ID");
    o["ID"] = id;
    o["OrderDate"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
    o["Cancelled"] = false;
    o["PrinterStatus"] = "Pending";
    Arr("Orders").Add(o);
    return Results.Text(id.ToString(), "application/json", Encoding.UTF8);
});
oh.MapGet("/AOrder/{id:int}", (int id) => Found(ById("Orders", "ID", id)));
oh.MapGet("/AOrder/UpdateStatus", (int id, string status, string paymentId) =>
{
    var o = ById("Orders", "ID", id);
    if (o == null) return Results.NotFound();
    o["Status"] = status;
    if (paymentId != null) o["PaymentId"] = paymentId;
    return J(true);
});
oh.MapPost("/AOrder/{id:int}/PrinterStatus", (int id, string status) =>
{
    var o = ById("Orders", "ID", id);
    if (o == null) return Results.NotFound();
    if (status is not ("Accepted" or "Completed" or "Cancelled")) return Results.BadRequest();
    o["PrinterStatus"] = status;
    if (status == "Cancelled") o["Cancelled"] = true;
    return J(true);
});

// --- api.ordering.example: the OTP text message, printed where the user reads it
od.MapGet("/AOtp", (string mobileNumber, string otp, string hashKey) =>
{
    Arr("OtpRequests").Add(new JsonObject { ["mobileNumber"] = mobileNumber, ["otp"] = otp, ["hashKey"] = hashKey, ["TimeAt"] = DateTime.Now.ToString("s") });
    Say($"SMS to {mobileNumber}: <#> {otp} is your verification code. {hashKey}");
    return J(true);
});

// --- maps.googleapis.com: geocoding and place search over the seed places
gm.MapGet("/geocode/xml", (string address) =>
{
    var p = Search(address).FirstOrDefault();
    var doc = new XElement("GeocodeResponse", new XElement("status", p == null ? "ZERO_RESULTS" : "OK"),
        p == null ? null : new XElement("result", new XElement("formatted_address", Formatted(p)),
            new XElement("geometry", new XElement("location", new XElement("lat", p["lat"].ToJsonString()), new XElement("lng", p["lng"].ToJsonString())))));
    return Results.Text("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + doc, "application/xml", Encoding.UTF8);
});
// Any key parameter is ignored and every seed place whose name or address contains the input is
// returned, unlike the Places API, which rejects a request without a valid key and returns at most
// five predictions.
gm.MapGet("/place/autocomplete/json", (string input) =>
{
    var found = Arr("Places").Where(p => Has(p, "name", input) || Has(p, "address", input)).Select(p => (JsonNode)new JsonObject
    {
        ["place_id"] = (string)p["place_id"],
        ["description"] = $"{p["name"]}, {p["address"]}, {p["city"]}, {p["state"]}, India",
        ["structured_formatting"] = new JsonObject { ["main_text"] = (string)p["name"], ["secondary_text"] = $"{p["address"]}, {p["city"]}, {p["state"]}, India" }
    }).ToArray();
    return J(new JsonObject { ["predictions"] = new JsonArray(found), ["status"] = found.Length > 0 ? "OK" : "ZERO_RESULTS" });
});
gm.MapGet("/place/details/json", (string place_id) =>
{
    var p = Arr("Places").FirstOrDefault(x => (string)x["place_id"] == place_id);
    if (p == null) return J(new JsonObject { ["status"] = "NOT_FOUND" });
    return J(new JsonObject
    {
        ["result"] = new JsonObject
        {
            ["place_id"] = place_id, ["name"] = (string)p["name"], ["formatted_address"] = Formatted(p),
            ["geometry"] = new JsonObject { ["location"] = new JsonObject { ["lat"] = (double)p["lat"], ["lng"] = (double)p["lng"] } }
        },
        ["status"] = "OK"
    });
});
// Reverse geocoding here ignores the key and answers with one result, the seed place nearest to
// the point, where longitude differences are scaled by cos(lat); Google returns several results of
// different types for a valid key.
gm.MapGet("/geocode/json", (string latlng) =>
{
    var parts = (latlng ?? "").Split(',');
    if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
        || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
        return J(new JsonObject { ["results"] = new JsonArray(), ["status"] = "INVALID_REQUEST" });
    var k = Math.Cos(lat * Math.PI / 180);
    var p = Arr("Places").MinBy(x => Math.Pow((double)x["lat"] - lat, 2) + Math.Pow(((double)x["lng"] - lng) * k, 2));
    JsonObject Part(string name, string type) => new() { ["long_name"] = name, ["short_name"] = name, ["types"] = new JsonArray(type) };
    return J(new JsonObject
    {
        ["results"] = new JsonArray(new JsonObject
        {
            ["formatted_address"] = Formatted(p),
            ["address_components"] = new JsonArray(Part((string)p["address"], "route"), Part((string)p["city"], "locality"),
                Part((string)p["state"], "administrative_area_level_1"))
        }),
        ["status"] = "OK"
    });
});

await app.StartAsync();
File.WriteAllText(pemPath + ".part", cert.ExportCertificatePem() + "\n");
File.Move(pemPath + ".part", pemPath, true);
Say($"stub API listening on https://127.0.0.1:443 for {string.Join(", ", hosts)}; certificate in {pemPath}");
await app.WaitForShutdownAsync();
return 0;

// --- helpers
void Say(string line)
{
    lock (hosts)
    {
        Console.WriteLine(line);
        if (!string.IsNullOrEmpty(logPath)) File.AppendAllText(logPath, line + "\n");
    }
}
IResult J(JsonNode n) => Results.Text(n == null ? "null" : n.ToJsonString(json), "application/json", Encoding.UTF8);
IResult Found(JsonNode n) => n == null ? Results.NotFound() : J(n);
async Task<JsonNode> Body(HttpRequest r) => await JsonNode.ParseAsync(r.Body) ?? new JsonObject();
JsonArray Arr(string name) => db[name].AsArray();
JsonArray List(IEnumerable<JsonNode> items) => new(items.Select(x => x.DeepClone()).ToArray());
JsonNode ById(string name, string idField, int id) => Arr(name).FirstOrDefault(x => (int?)x[idField] == id);
JsonNode Keyed(string name, int id) => db[name][id.ToString(CultureInfo.InvariantCulture)];
int NextId(string name, string idField) => Arr(name).Select(x => (int?)x[idField] ?? 0).DefaultIfEmpty(0).Max() + 1;
int? ChainOf(int outletId) => (int?)ById("Outlets", "ID", outletId)?["ChainId"];
JsonNode WithOrders(JsonNode c)
{
    var v = c.DeepClone();
    v["Orders"] = List(Arr("Orders").Where(o => (int?)o["CustomerID"] == (int)c["ID"]).OrderBy(o => (int)o["ID"]));
    return v;
}
JsonNode NewCustomer(string name, string email, string phone, string postCode, string socialId)
{
    var c = new JsonObject
    {
        ["ID"] = NextId("Customers", "ID"), ["FirstName"] = name ?? "", ["LastName"] = "", ["Email"] = email ?? "", ["Phone"] = phone ?? "",
        ["Pswd"] = "", ["PostalCode"] = postCode ?? "", ["Address"] = "", ["SocialId"] = socialId, ["OnboardedBusinessId"] = null
    };
    Arr("Customers").Add(c);
    return c;
}
bool Has(JsonNode p, string field, string text) => !string.IsNullOrWhiteSpace(text) && ((string)p[field]).Contains(text.Trim(), StringComparison.OrdinalIgnoreCase);
IEnumerable<JsonNode> Search(string text) => Arr("Places").Where(p => Has(p, "name", text) || Has(p, "address", text) || Has(p, "postcode", text));
string Formatted(JsonNode p) => $"{p["address"]}, {p["city"]}, {p["state"]} {p["postcode"]}, India";
