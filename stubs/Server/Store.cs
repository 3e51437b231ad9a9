/*
 * Stand-in state: everything the stand-in server keeps, in memory, for the life of the process.
 * Documents (workflows, dapps, tokens, audits, auditors, profiles) are kept as the JSON objects
 * the client sends (PascalCase keys), so the server needs none of the client's model types.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Welrodex.StandIn.Server;

/// <summary>A signed-in user of the stand-in: the profile sent to the client plus what only the server sees.</summary>
public class StandInUser
{
    public JsonObject Profile { get; set; } = new();
    public List<string> ApiKeys { get; } = new();
    public string AaWallet { get; set; }
    public JsonObject Auditor { get; set; }
    /// <summary>The e-mail confirmation token issued for Profile["Email"].</summary>
    public string ConfirmToken { get; set; }

    public string Id => Profile.Str("Id");
    /// <summary>The owner id the client compares with WorkflowMetadata.User (UserSession.UserName).</summary>
    public string OwnerId => Profile.Str("MasterUserId") ?? Id;
    public int Claims => Profile.Int("Claims");
}

public record SignInIdentity(string Name, string Email);
public record SentEmail(string To, string Token, string Link, DateTimeOffset Time);
public record Upload(string Cid, string Name, string ContentType, byte[] Data);
public record WebhookCall(string Path, string Query, DateTimeOffset Time);

public class Store
{
    public readonly object Lock = new();
    public Dictionary<string, StandInUser> Users { get; } = new();            // by profile Id
    public Dictionary<string, SignInIdentity> SignInTokens { get; } = new();   // issued by standin/signin
    public Dictionary<string, (string UserId, DateTimeOffset Expiry)> Sessions { get; } = new(); // VerificationToken -> user
    public Dictionary<string, JsonObject> Workflows { get; } = new();          // by Id
    public Dictionary<string, JsonObject> Deployments { get; } = new();        // WorkflowDeployment records by Id
    public Dictionary<string, JsonObject> Groups { get; } = new();
    public Dictionary<string, JsonObject> Tokens { get; } = new();
    public Dictionary<string, JsonObject> Audits { get; } = new();
    public Dictionary<string, JsonObject> PendingAudits { get; } = new();      // payment session -> AuditRequest + user
    public Dictionary<string, Upload> Uploads { get; } = new();
    public List<SentEmail> Emails { get; } = new();
    public List<WebhookCall> Webhooks { get; } = new();
    /// <summary>The gallery's own examples (seed.json), owned by no user.</summary>
    public List<JsonObject> Seed { get; } = new();

    public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

    /// <summary>The user of the request's bearer token (the VerificationToken issued at Profile/Verify), or null.</summary>
    public StandInUser? CurrentUser(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : null;
        lock (Lock)
        {
            if (token == null || !Sessions.TryGetValue(token, out var session) || session.Expiry < DateTimeOffset.UtcNow)
                return null;
            return Users.GetValueOrDefault(session.UserId);
        }
    }

    public IEnumerable<JsonObject> AllWorkflows() => Workflows.Values.Concat(Seed);

    /// <summary>A workflow (or deployment, or token) by its Id, as JSON; what the compiler stand-in prints from.</summary>
    public string? FindMetadataJson(string id)
    {
        lock (Lock)
            return (AllWorkflows().FirstOrDefault(x => x.Str("Id") == id) ?? Deployments.GetValueOrDefault(id) ?? Tokens.GetValueOrDefault(id))?.ToJsonString();
    }
}

/// <summary>Reads of JSON documents that tolerate missing keys and either value kind.</summary>
public static class JsonExtensions
{
    public static bool Same(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    public static readonly JsonNodeOptions CaseInsensitive = new() { PropertyNameCaseInsensitive = true };

    public static string? Str(this JsonObject o, string key) =>
        o?[key] switch
        {
            null => null,
            JsonValue v when v.TryGetValue<string>(out var s) => s,
            var n => n.ToJsonString()
        };

    public static bool Bool(this JsonObject o, string key) =>
        o?[key] is JsonValue v && (v.TryGetValue<bool>(out var b) ? b : v.TryGetValue<string>(out var s) && bool.TryParse(s, out b) && b);

    public static int Int(this JsonObject o, string key) =>
        o?[key] is JsonValue v && (v.TryGetValue<int>(out var i) || v.TryGetValue<string>(out var s) && int.TryParse(s, out i)) ? i : 0;

    public static JsonObject Copy(this JsonObject o) => (JsonObject)JsonNode.Parse(o.ToJsonString(), CaseInsensitive)!;

    public static IEnumerable<string> Strings(this JsonObject o, string key) =>
        (o?[key] as JsonArray)?.Select(x => x?.ToString()).Where(x => !string.IsNullOrWhiteSpace(x))! ?? Enumerable.Empty<string>();

    /// <summary>The request body as JSON; a body that is not JSON is taken as a string value.</summary>
    public static async Task<JsonNode?> ReadJson(this HttpRequest request)
    {
        var text = await new StreamReader(request.Body).ReadToEndAsync();
        if (string.IsNullOrWhiteSpace(text))
            return null;
        try { return JsonNode.Parse(text, CaseInsensitive); }
        catch (JsonException) { return JsonValue.Create(text); }
    }

    public static string? AsString(this JsonNode? node) =>
        node is JsonValue v && v.TryGetValue<string>(out var s) ? s : node?.ToJsonString();
}
