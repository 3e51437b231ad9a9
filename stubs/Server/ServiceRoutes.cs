/*
 * Stand-in for the upload (IPFS) service: Upload stores the file and answers its content id,
 * ipfs/{cid} serves it back (the client's blob link setting points there). Also the target for
 * the dapps' web hook tasks: standin/webhook/... records every call, standin/webhooks lists them.
 */
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Welrodex.StandIn.Server;

public static class ServiceRoutes
{
    public static void MapServices(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        app.MapPost("Upload", async (HttpRequest request) =>
        {
            if (!request.HasFormContentType)
                return Results.Json(new { message = "No file sent", cid = (string)null });
            var form = await request.ReadFormAsync();
            var file = form.Files.GetFile("file") ?? form.Files.FirstOrDefault();
            if (file == null || file.Length == 0)
                return Results.Json(new { message = "No file sent", cid = (string)null });
            using var data = new MemoryStream();
            await file.CopyToAsync(data);
            var bytes = data.ToArray();
            // "bafy" plus 40 hex digits of the SHA-256, so equal files share an id; unlike a real
            // IPFS CID this is no base32 multihash, and no IPFS node could resolve it.
            var cid = "bafy" + Convert.ToHexString(SHA256.HashData(bytes))[..40].ToLowerInvariant();
            lock (store.Lock) store.Uploads[cid] = new Upload(cid, file.FileName, file.ContentType ?? "application/octet-stream", bytes);
            return Results.Json(new { message = (string)null, cid });
        });

        app.MapGet("ipfs/{cid}", (string cid) =>
        {
            // Unlike an IPFS gateway, which fetches any content id from the network, only this
            // server's uploads are served; others give 404.
            lock (store.Lock)
                return store.Uploads.TryGetValue(cid, out var upload) ? Results.File(upload.Data, upload.ContentType, upload.Name) : Results.NotFound();
        });

        app.MapGet("standin/webhook/{**path}", (HttpRequest request, string? path) =>
        {
            lock (store.Lock) store.Webhooks.Add(new WebhookCall(path ?? "", request.QueryString.Value ?? "", DateTimeOffset.UtcNow));
            return Results.Ok();
        });
        app.MapGet("standin/webhooks", () => { lock (store.Lock) return Results.Json(store.Webhooks.ToList()); });

        app.MapAi();
    }

    /// <summary>Loads the gallery's own examples; each example's spec is computed from its "Prompt" like the AI route does.</summary>
    public static void LoadSeed(this Store store, string path)
    {
        if (!File.Exists(path))
            return;
        foreach (var node in JsonNode.Parse(File.ReadAllText(path), JsonExtensions.CaseInsensitive) as JsonArray ?? new JsonArray())
        {
            if (node is not JsonObject doc)
                continue;
            if (doc.Str("Prompt") is { } prompt)
            {
                doc["Spec"] = AiStandIn.Generate(prompt, null, doc.Str("Project"));
                doc.Remove("Prompt");
            }
            if (doc.Bool("Audited"))
            {
                var report = System.Text.Encoding.UTF8.GetBytes($"Audit report (stand-in example) for {doc.Str("Project")}: no issues found.");
                var cid = "bafyexample" + doc.Str("Id");
                store.Uploads[cid] = new Upload(cid, "audit-report.txt", "text/plain", report);
                doc["AuditedSpec"] = doc.Str("Spec");
                doc["AuditReport"] = cid;
                doc.Remove("Audited");
            }
            store.Seed.Add(doc);
        }
    }
}
