/*
 * Stand-in for the web API's WorkflowGroup/* (dapps) and Token/* routes. Token balances come from
 * the chain stand-in (Chain.cs).
 */
using System.Text.Json.Nodes;
using static Welrodex.StandIn.Server.JsonExtensions;
using static Welrodex.StandIn.Server.ProfileRoutes;

namespace Welrodex.StandIn.Server;

public static class GroupAndTokenRoutes
{

    public static void MapGroupsAndTokens(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();

        // Own dapps plus the published ones of other users (the client splits them by owner and IsPublic).
        app.MapGet("WorkflowGroup/List", (HttpRequest c) => WithUser(c, u =>
        {
            lock (store.Lock)
                return Results.Json(store.Groups.Values.Where(x => x.Str("User") == u.OwnerId || WorkflowRoutes.IsPublic(x)).ToList());
        }));

        app.MapGet("WorkflowGroup/GetByUrl", (string url) =>
        {
            lock (store.Lock)
            {
                var doc = store.Groups.Values.FirstOrDefault(x => Same(x.Str("Url"), url));
                return doc == null ? EmptyAnswer : Results.Json(doc);
            }
        });

        MapUpsertDelete(app, store, "WorkflowGroup", store.Groups, "dapp", checkUrl: true);
        MapUpsertDelete(app, store, "Token", store.Tokens, "token", checkUrl: false);

        app.MapGet("Token/List", (HttpRequest c) => WithUser(c, u =>
        {
            lock (store.Lock) return Results.Json(store.Tokens.Values.Where(x => x.Str("User") == u.OwnerId).ToList());
        }));

        app.MapGet("Token/GetById", (string id, string? island) =>
        {
            lock (store.Lock) return store.Tokens.TryGetValue(id, out var doc) ? Results.Json(doc) : EmptyAnswer;
        });

        // Balances held on the chain stand-in's contract of the token (or of an ERC404 workflow), as TokenBalance {Address, Amount}.
        app.MapGet("Token/History", (string id) =>
        {
            JsonObject? doc;
            lock (store.Lock) doc = store.Tokens.GetValueOrDefault(id) ?? store.Workflows.GetValueOrDefault(id);
            var contract = WorkflowRoutes.ChainContractOf(doc);
            return Results.Json(contract == null ? new List<JsonObject>()
                : ChainState.GetBalances(contract.Address).Select(b => new JsonObject { ["Address"] = b.Address, ["Amount"] = b.Amount }).ToList());
        });
    }

    /// <summary>
    /// Upsert saves the caller's own document, or takes over a claimable one of another user when the
    /// body names the caller as owner (TransferToken); Delete removes the caller's own.
    /// </summary>
    static void MapUpsertDelete(WebApplication app, Store store, string prefix, Dictionary<string, JsonObject> docs, string what, bool checkUrl)
    {
        app.MapPost(prefix + "/Upsert", (HttpRequest c) => WithUser(c, async u =>
        {
            if (await c.ReadJson() is not JsonObject doc || string.IsNullOrWhiteSpace(doc.Str("Id")))
                return Results.Text("No " + what, statusCode: 400);
            var id = doc.Str("Id");
            lock (store.Lock)
            {
                var existing = docs.GetValueOrDefault(id);
                if (string.IsNullOrWhiteSpace(doc.Str("User")))
                    doc["User"] = u.OwnerId;
                if (doc.Str("User") != u.OwnerId || existing != null && existing.Str("User") != u.OwnerId && !existing.Bool("IsClaimable"))
                    return Results.Text($"Not the owner of this {what}", statusCode: 403);
                if (checkUrl && docs.Values.Any(x => x.Str("Id") != id && Same(x.Str("Url"), doc.Str("Url"))))
                    return Results.Text($"The url {doc.Str("Url")} is taken by another {what}", statusCode: 409);
                docs[id] = doc;
            }
            return Results.Ok();
        }));

        app.MapPost(prefix + "/Delete", (HttpRequest c, string id) => WithUser(c, u =>
        {
            lock (store.Lock)
            {
                if (!docs.TryGetValue(id, out var doc))
                    return Results.Text(what + " not found", statusCode: 404);
                if (doc.Str("User") != u.OwnerId)
                    return Results.Text($"Not the owner of this {what}", statusCode: 403);
                docs.Remove(id);
                return Results.Ok();
            }
        }));
    }
}
