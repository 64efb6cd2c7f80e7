// Stand-in for the company's server: the sync API the app's SyncViewModel calls under a base path
// (GET tables, POST Settings / inventoryTrx / Transactions), the sign-in token endpoint
// (POST /{tenant}/oauth2/token) and the admin utility endpoint (GET .../utility).
// Data comes from seed.json beside the program (or --seed <file>); uploads are kept as files in
// the uploads folder (or --uploads <dir>) and served back at GET /uploads/{name}. Every request is
// recorded and listed at GET /requests.
// Run: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5000
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

string seedPath = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
string uploadsDir = builder.Configuration["uploads"] ?? Path.Combine(AppContext.BaseDirectory, "uploads");
Directory.CreateDirectory(uploadsDir);
var seed = JsonNode.Parse(File.ReadAllText(seedPath)).AsObject();

// The client ids and secrets that the app's Sync page and admin sign-in send.
var clients = new Dictionary<string, string> { ["YOUR_CLIENT_ID"] = "YOUR_CLIENT_SECRET", ["<client-id>"] = "<client-secret>" };
var requests = new ConcurrentQueue<JsonObject>();
var uploadCount = 0;

JsonNode Seed(string name)
{
    foreach (var pair in seed)
    {
        if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
        {
            return pair.Value;
        }
    }
    return null;
}

app.Use(async (context, next) =>
{
    var entry = new JsonObject
    {
        ["method"] = context.Request.Method,
        ["path"] = context.Request.Path.Value,
    };
    var headers = new JsonObject();
    foreach (var header in context.Request.Headers)
    {
        headers[header.Key.ToLowerInvariant()] = header.Value.ToString();
    }
    entry["headers"] = headers;
    requests.Enqueue(entry);
    await next();
});

app.MapGet("/requests", () => Results.Text(new JsonArray(requests.Select(r => (JsonNode)r.DeepClone()).ToArray()).ToJsonString(), "application/json"));

app.MapGet("/uploads/{name}", (string name) =>
{
    // Every body posted to that endpoint, oldest first, as raw text.
    var files = Directory.GetFiles(uploadsDir)
        .Where(f => Path.GetFileName(f).Split('-')[1].Equals(name, StringComparison.OrdinalIgnoreCase))
        .OrderBy(f => f)
        .Select(f => (JsonNode)JsonValue.Create(File.ReadAllText(f)))
        .ToArray();
    return Results.Text(new JsonArray(files).ToJsonString(), "application/json");
});

app.MapPost("/{tenant}/oauth2/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["grant_type"] != "client_credentials" || !clients.TryGetValue(form["client_id"].ToString(), out var secret) || form["client_secret"] != secret)
    {
        return Results.Json(new { error = "invalid_client", error_description = "Unknown client id or secret." }, statusCode: 401);
    }
    var token = Guid.NewGuid().ToString("N");
    var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    return Results.Json(new
    {
        token_type = "Bearer",
        expires_in = "3599",
        ext_expires_in = "3599",
        expires_on = (now + 3599).ToString(),
        not_before = now.ToString(),
        resource = "00000002-0000-0000-c000-000000000000",
        access_token = token,
    });
});

app.MapGet("/{**path}", (string path) =>
{
    var name = path.TrimEnd('/').Split('/').Last();
    if (name.Equals("utility", StringComparison.OrdinalIgnoreCase))
    {
        return Results.Json(new { utilityCode = Seed("utilityCode")?.GetValue<string>() });
    }
    var data = Seed(name);
    if (data == null)
    {
        return Results.NotFound();
    }
    return Results.Text(data.ToJsonString(), "application/json");
});

app.MapPost("/{**path}", async (string path, HttpRequest request) =>
{
    var name = path.TrimEnd('/').Split('/').Last();
    if (!new[] { "Settings", "inventoryTrx", "Transactions" }.Contains(name, StringComparer.OrdinalIgnoreCase))
    {
        return Results.NotFound();
    }
    // Kept as sent: the app builds the Settings body by hand and it need not be valid JSON.
    using var reader = new StreamReader(request.Body);
    var body = await reader.ReadToEndAsync();
    var number = Interlocked.Increment(ref uploadCount);
    File.WriteAllText(Path.Combine(uploadsDir, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}{number:D4}-{name.ToLowerInvariant()}-.json"), body);
    return Results.Ok();
});

app.Run();
