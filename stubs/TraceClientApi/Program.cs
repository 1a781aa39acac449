// Stand-in for the Trace Client API: the https server that PixCert reaches through
// Trace.Common.Clients.ApiBridge (API version 1). Its web layer is not in this code and its data
// lives in SQL Server, so this replacement serves the calls PixCert makes from its own files:
// users (id, pass phrase, profile) from UsersFile, and under DataDir a tracking-number counter, the
// uploaded files and each user's coversheet notes. Header tokens and bodies use 001's AES256 scheme.
// Every user is answered IsLicensed=false: the licence check stays in force.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using LandaRen.Core.Utilities;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var config = builder.Configuration;
var dataDir = Path.GetFullPath(config["DataDir"], AppContext.BaseDirectory);
Directory.CreateDirectory(Path.Combine(dataDir, "uploads"));
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = LocalhostCertificate(dataDir)));
var app = builder.Build();

var users = JsonNode.Parse(File.ReadAllText(Path.GetFullPath(config["UsersFile"], AppContext.BaseDirectory))).AsObject();
var notesFile = Path.Combine(dataDir, "coversheetnotes.json");
var counterFile = Path.Combine(dataDir, "trackingnumber.txt");
var gate = new object();

// Every call carries the client's security id, encrypted.
app.Use(async (context, next) =>
{
    if (Decrypt(context.Request.Headers["X-Trace-ClientID-Token"]) != config["ClientSecurityID"])
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next();
});

// The production server for a user is this one.
app.MapGet("/api/location/{userId}", (string userId, HttpRequest request) =>
    users.ContainsKey(userId) ? Results.Text(AesEncryption.Encrypt256($"{request.Scheme}://{request.Host}/")) : Results.NotFound());

app.MapGet("/api/login/{applicationType}", (HttpRequest request) =>
{
    var token = UserToken(request);
    var user = users[(string)token["UserID"] ?? string.Empty];
    return user != null && (string)user["PassPhrase"] == (string)token["PassPhrase"]
        ? Results.Text(Profile((string)token["UserID"])) : Results.Unauthorized();
});

app.MapGet("/api/user/{applicationType}", (HttpRequest request) =>
{
    var userId = (string)UserToken(request)["UserID"] ?? string.Empty;
    return users.ContainsKey(userId) ? Results.Text(Profile(userId)) : Results.NotFound();
});

// Numbers come from one counter, written before they are handed out, so none is given twice.
app.MapGet("/api/trackingnumber/{userId}/{count:int}", (string userId, int count) =>
{
    if (!users.ContainsKey(userId)) return Results.NotFound();
    count = Math.Max(count, 0);
    lock (gate)
    {
        var last = File.Exists(counterFile) ? int.Parse(File.ReadAllText(counterFile)) : 0;
        File.WriteAllText(counterFile, (last + count).ToString());
        return Results.Text(AesEncryption.Encrypt256(JsonSerializer.Serialize(Enumerable.Range(last + 1, count))));
    }
});

app.MapPost("/api/fileupload/{documentId:guid}", async (Guid documentId, HttpRequest request) =>
{
    var file = (await request.ReadFormAsync()).Files["file"];
    if (file == null) return Results.BadRequest();
    var fileName = Path.GetFileName(file.FileName);
    using (var target = File.Create(Path.Combine(dataDir, "uploads", fileName)))
        await file.CopyToAsync(target);
    return Results.Text(JsonSerializer.Serialize(new { UploadException = (string)null, FileName = fileName, DocumentId = documentId }), "application/json");
});

// Saves (adds or replaces by NoteID) the posted notes as the user's own; a new note gets its id here.
app.MapPost("/api/coversheetnotes/{userId}", (string userId, HttpRequest request) =>
{
    if (!users.ContainsKey(userId)) return Results.NotFound();
    var posted = JsonSerializer.Deserialize<List<Note>>(Decrypt(request.Headers["X-Trace-CSNotes-Token"]));
    lock (gate)
    {
        var notes = LoadNotes();
        var userNotes = notes[userId] = notes.GetValueOrDefault(userId) ?? new List<Note>();
        foreach (var note in posted)
        {
            if (note.NoteID == Guid.Empty) note.NoteID = Guid.NewGuid();
            note.UserID = userId;
            note.Subject ??= string.Empty;
            note.Body ??= string.Empty;
            var index = userNotes.FindIndex(n => n.NoteID == note.NoteID);
            if (index < 0) userNotes.Add(note); else userNotes[index] = note;
        }
        File.WriteAllText(notesFile, JsonSerializer.Serialize(notes));
    }
    return Results.Ok();
});

app.MapDelete("/api/coversheetnotes", (HttpRequest request) =>
{
    var noteId = Guid.Parse(Decrypt(request.Headers["X-Trace-CSNotes-Token"]) ?? string.Empty);
    lock (gate)
    {
        var notes = LoadNotes();
        if (notes.Values.Sum(userNotes => userNotes.RemoveAll(n => n.NoteID == noteId)) == 0) return Results.NotFound();
        File.WriteAllText(notesFile, JsonSerializer.Serialize(notes));
    }
    return Results.Ok();
});

app.Run();

static string Decrypt(string text)
{
    try { return AesEncryption.Decrypt256(text); }
    catch { return null; }
}

static JsonNode UserToken(HttpRequest request) => JsonNode.Parse(Decrypt(request.Headers["X-Trace-User-Token"]) ?? "{}");

Dictionary<string, List<Note>> LoadNotes() => File.Exists(notesFile)
    ? JsonSerializer.Deserialize<Dictionary<string, List<Note>>>(File.ReadAllText(notesFile)) : new Dictionary<string, List<Note>>();

// The user's profile as 004's User class reads it, encrypted; FaxSettings and its lists are never null.
string Profile(string userId)
{
    var profile = users[userId]["Profile"].DeepClone().AsObject();
    profile["UserID"] = userId;
    profile["IsLicensed"] = false;
    if (profile["FaxSettings"] is not JsonObject fax) profile["FaxSettings"] = fax = new JsonObject();
    foreach (var list in new[] { "FaxRecipients", "FaxFavorites", "FaxDestinations", "BlacklistNumbers" }) fax[list] ??= new JsonArray();
    lock (gate) fax["CoversheetNotes"] = JsonSerializer.SerializeToNode(LoadNotes().GetValueOrDefault(userId) ?? new List<Note>());
    return AesEncryption.Encrypt256(profile.ToJsonString());
}

// At first start: a CA (its certificate in ca.pem, for clients to trust; its name is its own, as
// Mono's store files CAs by name) and a certificate for DNS:localhost signed by it; later starts
// load the saved certificate.
static X509Certificate2 LocalhostCertificate(string dataDir)
{
    var pfxPath = Path.Combine(dataDir, "localhost.pfx");
    if (!File.Exists(pfxPath))
    {
        var notBefore = DateTimeOffset.UtcNow.AddDays(-1);
        using var caKey = RSA.Create(2048);
        var caRequest = new CertificateRequest($"CN=TraceClientApi stand-in CA {Guid.NewGuid():N}", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        using var ca = caRequest.CreateSelfSigned(notBefore, notBefore.AddYears(10));
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        using var leaf = request.Create(ca, notBefore, notBefore.AddYears(2), RandomNumberGenerator.GetBytes(8));
        File.WriteAllText(Path.Combine(dataDir, "ca.pem"), ca.ExportCertificatePem());
        File.WriteAllBytes(pfxPath, leaf.CopyWithPrivateKey(key).Export(X509ContentType.Pfx));
    }
    return X509CertificateLoader.LoadPkcs12FromFile(pfxPath, null);
}

// A coversheet note as 004's Trace.Common.Transactions.Faxes.Notes.Note is written by Newtonsoft.
class Note
{
    public Guid NoteID { get; set; }
    public int NoteTypeID { get; set; }
    public int NoteSource { get; set; }
    public string UserID { get; set; }
    public string Subject { get; set; }
    public string Body { get; set; }
}
