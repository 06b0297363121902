// Replacement server for the cloud service the app calls (CloudService in MobileDiagnosticApp.Core): fault texts, maintenance records,
// engine serial verification, dealer info, update check and the licence calls, all under /api/v1/.
// Binds 127.0.0.1 only; the port is taken from --urls (default http://127.0.0.1:5080).
// Settings (--Name=value on the command line, or environment variables):
//   DataDir    folder of maintenance.json, the stored maintenance records (default: data/ beside the program)
//   FaultsFile the fault table (default: faults.json beside the program)
//   DataFile   accounts, API key, known engine serials, dealers, app versions (default: cloud-data.json beside the program)
// Token: a request is signed in when it carries "Authorization: Bearer local:<account>" and <account> is one of the
// data file's Accounts (case-insensitive); the sign-in stand-in forms the same token from the account it signs in.
// Otherwise the answer is 401. License/DealerInfo instead needs X-Mda-ApiKey equal to the data file's ApiKey.
// No licence key passes: Register answers the refused status InvalidLicenseKey and Release answers false.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
var port = new Uri((config["urls"] ?? "http://127.0.0.1:5080").Split(';')[0]).Port;
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
// PascalCase, as the app's Newtonsoft serializer writes and reads it.
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);

string Beside(string key, string name) => config[key] ?? Path.Combine(AppContext.BaseDirectory, name);
var read = new JsonSerializerOptions(JsonSerializerDefaults.Web);
var faults = JsonSerializer.Deserialize<FaultTable>(File.ReadAllText(Beside("FaultsFile", "faults.json")), read);
var data = JsonSerializer.Deserialize<CloudData>(File.ReadAllText(Beside("DataFile", "cloud-data.json")), read);
var dataDir = config["DataDir"] ?? Path.Combine(AppContext.BaseDirectory, "data");
Directory.CreateDirectory(dataDir);
var storeFile = Path.Combine(dataDir, "maintenance.json");
// Maintenance entries are kept as the JSON objects the app sends, so every field it has survives.
var records = File.Exists(storeFile) ? JsonSerializer.Deserialize<List<JsonObject>>(File.ReadAllText(storeFile)) : new List<JsonObject>();

string Str(JsonObject o, string name) => o.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value?.ToString();
DateTimeOffset Modified(JsonObject o) => DateTimeOffset.TryParse(Str(o, "LastModifiedDate"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d) ? d : DateTimeOffset.MinValue;
List<JsonObject> BySerials(ICollection<string> serials) => records.Where(r => serials.Contains(Str(r, "EngineSerial"), StringComparer.OrdinalIgnoreCase)).ToList();

// A known fault gets Code 200 and every id and text; an unknown one Code 2000, which the app shows as "no detailed info".
object Decode(FaultEntry f, int faultType, string lang, string country)
{
    if (f == null)
        return new { Code = 2000 };
    string Text(string table, int id) => new[] { $"{lang}-{country}", lang ?? "", "en" }
        .Select(l => faults.Texts.GetValueOrDefault(l)?.GetValueOrDefault(table)?.GetValueOrDefault(id.ToString())).FirstOrDefault(t => t != null);
    return new DecodeFaultResponse(200, faultType, Text("FaultType", faultType), f.FailureTypeId, Text("FailureType", f.FailureTypeId),
        f.ActionId, Text("Action", f.ActionId), f.ShortId, Text("Short", f.ShortId), f.LongId, Text("Long", f.LongId));
}

var app = builder.Build();
app.UseRouting();

var api = app.MapGroup("/api/v1");
var signedIn = api.MapGroup("").AddEndpointFilter(async (ctx, next) =>
{
    var auth = ctx.HttpContext.Request.Headers.Authorization.ToString();
    return auth.StartsWith("Bearer local:") && data.Accounts.Contains(auth.Substring(13), StringComparer.OrdinalIgnoreCase) ? await next(ctx) : Results.Unauthorized();
});

signedIn.MapGet("Faults/Universal", (HttpRequest r) =>
{
    int Q(string n) => int.TryParse(r.Query[n], out var v) ? v : 0;
    return Decode(faults.Universal.FirstOrDefault(f => f.FaultId == Q("faultId") && f.FailureTypeId == Q("type") && f.ActionId == Q("actionId")
        && f.ShortId == Q("short") && f.LongId == Q("long")), 1, r.Query["language"], r.Query["country"]);
});
// A legacy entry without Software fits every software version; one naming the version comes first.
signedIn.MapGet("Faults/Legacy", (HttpRequest r) => Decode(faults.Legacy
    .Where(f => f.FaultId.ToString() == r.Query["faultId"] && (f.Software == null || string.Equals(f.Software, r.Query["software"], StringComparison.OrdinalIgnoreCase)))
    .OrderBy(f => f.Software == null).FirstOrDefault(), 2, r.Query["language"], r.Query["country"]));

signedIn.MapGet("Maintenance/GetByEngineSerialNumber", (string engineSerialNumber = null) => { lock (records) return BySerials(new[] { engineSerialNumber }); });
signedIn.MapGet("Maintenance/ValidateEngineSerialNumber", (string engineSerialNumber = null) => data.EngineSerials.Contains(engineSerialNumber, StringComparer.OrdinalIgnoreCase));
// The request (MaintenanceSyncRequest) carries a list of engine serials and a list of entries; the newest
// LastModifiedDate wins, and the server's entries for those serials are returned after the sync.
signedIn.MapPost("Maintenance/Sync", (JsonObject request) =>
{
    var items = request.Select(p => p.Value as JsonArray).Where(a => a != null).SelectMany(a => a).ToList();
    var serials = items.OfType<JsonValue>().Select(v => v.ToString()).ToList();
    var entries = items.OfType<JsonObject>().Select(e => e.DeepClone().AsObject()).ToList();
    lock (records)
    {
        foreach (var e in entries)
        {
            if (string.IsNullOrEmpty(Str(e, "Id")))
                e["Id"] = Guid.NewGuid().ToString();
            var i = records.FindIndex(r => Str(r, "Id") == Str(e, "Id"));
            if (i < 0)
                records.Add(e);
            else if (Modified(e) > Modified(records[i]))
                records[i] = e;
        }
        File.WriteAllText(storeFile, JsonSerializer.Serialize(records));
        return BySerials(serials.Count > 0 ? serials : entries.Select(e => Str(e, "EngineSerial")).ToList());
    }
});

api.MapGet("License/DealerInfo", (HttpRequest r, string dealerNumber = null) => r.Headers["X-Mda-ApiKey"] != data.ApiKey ? Results.Unauthorized()
    : data.Dealers.FirstOrDefault(d => d.DealerNumber == dealerNumber) is Dealer d ? Results.Ok(d) : Results.NotFound());
signedIn.MapPost("License/Register", () => new { Status = "InvalidLicenseKey" });
signedIn.MapPost("License/Release", () => false);
api.MapGet("UpdateService/v1/Updates/{version:int}", (int version) =>
    new UpdateCheckResponse(version < data.Updates.LatestVersion, version < data.Updates.MinimumVersion));

app.Run();

record FaultEntry(int FaultId, string Software, int FailureTypeId, int ActionId, int ShortId, int LongId);
record FaultTable(Dictionary<string, Dictionary<string, Dictionary<string, string>>> Texts, List<FaultEntry> Universal, List<FaultEntry> Legacy);
record DecodeFaultResponse(int Code, int FaultTypeId, string FaultTypeDescription, int FailureTypeId, string FailureTypeDescription, int ActionId,
    string ActionDescription, int ShortDescriptionId, string ShortDescription, int LongDescriptionId, string LongDescription);
record Dealer(string DealerNumber, string DealerName, string Address1, string City, string State, string Zip);
record Versions(int LatestVersion, int MinimumVersion);
record CloudData(string ApiKey, List<string> Accounts, List<string> EngineSerials, List<Dealer> Dealers, Versions Updates);
record UpdateCheckResponse(bool IsUpdateAvailable, bool IsMandatory);
