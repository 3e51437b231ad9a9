/*
 * Stand-in for the web API's Workflow/* routes: the user's workflows, the gallery (public
 * workflows of other users plus seed.json), deployments recorded when a deployed workflow is
 * saved, audits ordered through the payment stand-in (they stay NotPaid; a paid one is moved on
 * by its auditor and scored by its customer) and the license
 * payment (VerifyPayment always answers false). A free user's workflow quota is enforced.
 */
using System.Text.Json.Nodes;
using Welrodex.App.Model;
using Welrodex.Model;
using static Welrodex.StandIn.Server.JsonExtensions;
using static Welrodex.StandIn.Server.ProfileRoutes;

namespace Welrodex.StandIn.Server;

/// <summary>
/// Answers the Workflow routes from one shared Store, reading and writing its workflows,
/// deployments, audits and pending audit requests under store.Lock. When a deployed workflow is
/// saved with a changed DeployedAt, a copy of it is also filed as a deployment under a new id,
/// which GetByUrl, DeploymentHistory and ItemHistory look up later. GetByUrl adds the island's
/// chain, kind and contract address to a copy, so the stored workflow stays as saved. An audit
/// takes three calls in order: PrepareAudit parks the request under a new session token, StartAudit
/// turns that session into one audit (a repeated call returns it again), and PushAuditUpdate
/// appends to its History and copies Stage and Score onto it.
/// </summary>
public static class WorkflowRoutes
{

    /// <summary>Published workflows (or ones marked IsPublic) show in other users' gallery.</summary>
    public static bool IsPublic(JsonObject doc) => doc.Bool("IsPublic") || doc.Bool("IsDeployed");

    public static void MapWorkflows(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();
        var config = app.Configuration;

        app.MapGet("Workflow/List", (HttpRequest c) => WithUser(c, u =>
        {
            lock (store.Lock) return Results.Json(store.Workflows.Values.Where(x => x.Str("User") == u.OwnerId).ToList());
        }));

        app.MapGet("Workflow/Gallery", (HttpRequest c) =>
        {
            var me = store.CurrentUser(c)?.OwnerId;
            lock (store.Lock)
                return Results.Json(store.Seed.Concat(store.Workflows.Values.Where(x => IsPublic(x) && x.Str("User") != me)).ToList());
        });

        app.MapGet("Workflow/GetByUrl", (HttpRequest c, string? url, string? island, string? kind, string? deployment_id) =>
        {
            var me = store.CurrentUser(c)?.OwnerId;
            lock (store.Lock)
            {
                if (!string.IsNullOrEmpty(deployment_id))
                    return store.Deployments.TryGetValue(deployment_id, out var deployment) ? Results.Json(deployment) : EmptyAnswer;
                var matches = store.AllWorkflows().Where(x => Same(x.Str("Url"), url)).ToList();
                var doc = matches.FirstOrDefault(x => x.Str("User") == me) ?? matches.FirstOrDefault();
                if (doc != null && ChainState.Networks.GetNetwork(island ?? "") is { } network)
                {
                    // The workflow on the chosen island: its latest contract there, none when it was never deployed to it.
                    var there = store.Deployments.Values.Where(x => x.Str("WorkflowId") == doc.Str("Id")).OrderByDescending(x => x.Str("DeployedAt")).Prepend(doc)
                        .Select(x => ChainContractOf(x, network.Kind.ToString(), island)).FirstOrDefault(x => x != null);
                    doc = doc.Copy();
                    (doc["SelectedChain"], doc["SelectedBlockchainKind"]) = ((int)network.Chain, (int)network.Kind);
                    doc["Addresses"] = new JsonObject { [network.Kind.ToString()] = there?.Address };
                }
                return doc == null ? EmptyAnswer : Results.Json(doc);
            }
        });

        app.MapPost("Workflow/Upsert", (HttpRequest c) => WithUser(c, async u =>
        {
            if (await c.ReadJson() is not JsonObject doc || string.IsNullOrWhiteSpace(doc.Str("Id")))
                return Results.Text("No workflow", statusCode: 400);
            var id = doc.Str("Id");
            lock (store.Lock)
            {
                if (store.Seed.Any(x => x.Str("Id") == id))
                    return Results.Text("Examples can't be changed; clone them", statusCode: 403);
                var existing = store.Workflows.GetValueOrDefault(id);
                if (string.IsNullOrWhiteSpace(doc.Str("User")))
                    doc["User"] = u.OwnerId;
                // Another user's workflow is saved only as its claim (Transfer): claimable, and the new owner is the caller.
                if (existing != null && existing.Str("User") != u.OwnerId && !(existing.Bool("IsClaimable") && doc.Str("User") == u.OwnerId))
                    return Results.Text("Not the owner of this workflow", statusCode: 403);
                if (existing == null && doc.Str("User") != u.OwnerId)
                    return Results.Text("Not the owner of this workflow", statusCode: 403);
                if (!string.IsNullOrWhiteSpace(doc.Str("Url")) && store.AllWorkflows().Any(x => x.Str("Id") != id && Same(x.Str("Url"), doc.Str("Url"))))
                    return Results.Text($"The url {doc.Str("Url")} is taken by another workflow", statusCode: 409);
                if (existing == null && (u.Claims & (int)ProfileClaims.Subscription) == 0
                    && store.Workflows.Values.Count(x => x.Str("User") == u.OwnerId) >= u.Profile.Int("WorkflowQuota"))
                    return Results.Text("Workflow limit exceeded", statusCode: 400);

                if (doc.Bool("IsDeployed") && doc.Str("DeployedAt") != null && doc.Str("DeployedAt") != existing?.Str("DeployedAt"))
                {
                    var deployment = doc.Copy();
                    deployment["Id"] = Guid.NewGuid().ToString();
                    deployment["WorkflowId"] = id;
                    store.Deployments[deployment.Str("Id")] = deployment;
                }
                store.Workflows[id] = doc;
            }
            return Results.Ok();
        }));

        app.MapPost("Workflow/Delete", (HttpRequest c, string id) => WithUser(c, u =>
        {
            lock (store.Lock)
            {
                // A workflow never saved has nothing to delete.
                if (!store.Workflows.TryGetValue(id, out var doc))
                    return Results.Ok();
                if (doc.Str("User") != u.OwnerId)
                    return Results.Text("Not the owner of this workflow", statusCode: 403);
                store.Workflows.Remove(id);
                return Results.Ok();
            }
        }));

        app.MapGet("Workflow/GetTags", (HttpRequest c) =>
        {
            var me = store.CurrentUser(c)?.OwnerId;
            lock (store.Lock)
                return Results.Text(string.Join(",", store.Workflows.Values.Where(x => x.Str("User") == me || IsPublic(x)).Concat(store.Seed)
                    .SelectMany(x => x.Strings("Tags")).Select(x => x.Trim()).Distinct(StringComparer.OrdinalIgnoreCase)));
        });

        app.MapGet("Workflow/GetRefs", (string? urls) =>
        {
            var wanted = (urls ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
            lock (store.Lock)
                return Results.Json(store.AllWorkflows().Where(x => wanted.Any(w => Same(w, x.Str("Url"))))
                    .Select(x => new JsonObject { ["Id"] = x.Str("Id"), ["Url"] = x.Str("Url"), ["Project"] = x.Str("Project"), ["User"] = x.Str("User") }).ToList());
        });

        app.MapGet("Workflow/DeploymentHistory", (HttpRequest c, string Id) => WithUser(c, u =>
        {
            lock (store.Lock)
                return Results.Json(store.Deployments.Values.Where(x => x.Str("WorkflowId") == Id)
                    .OrderByDescending(x => x.Str("DeployedAt")).ToList());
        }));

        // The item's changes as the chain stand-in keeps them, on the contract of the workflow (or of the deployment) in the kind and on the island asked.
        app.MapGet("Workflow/ItemHistory", (string? url, string? id, string? island, string? kind, string? deployment_id) =>
        {
            JsonObject? doc;
            lock (store.Lock)
                doc = !string.IsNullOrEmpty(deployment_id) ? store.Deployments.GetValueOrDefault(deployment_id)
                    : store.AllWorkflows().FirstOrDefault(x => Same(x.Str("Url"), url));
            var contract = ChainContractOf(doc, kind, island);
            return Results.Json(contract == null ? new List<JsonObject>() : ChainState.GetItemHistory(contract.Address, id ?? "")
                .Select(h => new JsonObject
                {
                    ["TxHash"] = h.TxHash, ["Block"] = h.Block, ["Time"] = h.Time, ["From"] = h.From, ["Method"] = h.Method,
                    ["ItemId"] = h.ItemId, ["Item"] = h.Item?.DeepClone(), ["Value"] = h.Value
                }).ToList());
        });

        // License payment: the payment page takes nothing, so the session never verifies.
        app.MapGet("Workflow/GetPaymentUrl", (string Id, string? ReturnUrl) =>
            Results.Text(PaymentPage(config, "License for workflow " + Id, ReturnUrl, Store.NewToken())));
        app.MapGet("Workflow/VerifyPayment", (string? SessionId) => Results.Text("false"));

        MapAudits(app, store, config);
    }

    /// <summary>The chain stand-in's contract at the document's address of a network kind (by default its selected one), if it is on the island's chain (by default its selected chain in that kind).</summary>
    public static ChainContract? ChainContractOf(JsonObject? doc, string? kind = null, string? island = null)
    {
        var kindName = Enum.TryParse<BlockchainKind>(kind ?? doc?.Str("SelectedBlockchainKind"), out var parsed) ? parsed.ToString() : "";
        var contract = ChainState.Find((doc?["Addresses"] as JsonObject)?.Str(kindName));
        island ??= (Enum.TryParse<Blockchain>(doc?.Str("SelectedChain"), out var chain) ? chain.ToString() : "") + kindName;
        return contract != null && Same(ChainState.Networks.GetNetworkById(contract.ChainId)?.Island, island) ? contract : null;
    }

    static JsonObject? AuditorOf(Store store, string auditorId) =>
        store.Users.Values.FirstOrDefault(x => x.OwnerId == auditorId && x.Auditor != null)?.Auditor;

    /// <summary>An auditor's offer for a workflow (AuditAndAuditor): a not yet ordered audit with the auditor's add-ons.</summary>
    static JsonObject Offer(string workflowId, JsonArray scope, JsonObject auditor) => new()
    {
        ["Audit"] = new JsonObject { ["WorkflowId"] = workflowId, ["Stage"] = (int)AuditStage.NotPaid, ["Scope"] = scope.DeepClone(), ["AddOns"] = auditor["AddOns"]?.DeepClone() ?? new JsonArray() },
        ["Auditor"] = auditor.Copy()
    };

    /// <summary>The standard items an audit of the workflow is priced on: $10 a line of its code, and a share of that for each payment and custom operation.</summary>
    static JsonArray AuditScope(Store store, string? workflowId)
    {
        var (lines, payments, custom) = store.Workflows.TryGetValue(workflowId ?? "", out var workflow) ? SourcePrinter.AuditCounts(workflow) : default;
        JsonNode Item(string name, int quantity, string price, decimal value) =>
            new JsonObject { ["IsStandard"] = true, ["IsLoc"] = price == "Cost", ["Name"] = name, ["Quantity"] = quantity, [price] = value };
        return [Item("Lines of code", lines, "Cost", 10), Item("Nr of payments", payments, "LocPercentage", 1.5m), Item("Nr of custom operations", custom, "LocPercentage", 0.5m)];
    }

    static JsonObject AuditAndAuditor(Store store, JsonObject audit) =>
        new() { ["Audit"] = audit.Copy(), ["Auditor"] = AuditorOf(store, audit.Str("AuditorId"))?.Copy() };

    static void MapAudits(WebApplication app, Store store, IConfiguration config)
    {
        // The auditors are the users with the Auditor role who saved an auditor profile.
        app.MapGet("Workflow/Auditors", (HttpRequest c, string Id) => WithUser(c, u =>
        {
            lock (store.Lock)
            {
                var audit = store.Audits.Values.FirstOrDefault(x => x.Str("WorkflowId") == Id && x.Str("User") == u.OwnerId);
                var scope = AuditScope(store, Id);
                var auditors = store.Users.Values.Where(x => x.Auditor != null && (x.Claims & (int)ProfileClaims.Auditor) != 0)
                    .Select(x => (JsonNode)Offer(Id, scope, x.Auditor)).ToArray();
                return Results.Json(new JsonObject { ["Audit"] = audit?.Copy(), ["Auditors"] = new JsonArray(auditors) });
            }
        }));

        app.MapPost("Workflow/PrepareAudit", (HttpRequest c) => WithUser(c, async u =>
        {
            var request = await c.ReadJson() as JsonObject;
            lock (store.Lock)
            {
                if (request == null || AuditorOf(store, request.Str("AuditorId")) == null)
                    return Results.Text("Auditor not found", statusCode: 400);
                if (!store.Workflows.ContainsKey(request.Str("WorkflowId") ?? ""))
                    return Results.Text("Workflow not found", statusCode: 400);
                var session = Store.NewToken();
                request["User"] = u.OwnerId;
                store.PendingAudits[session] = request;
                return Results.Json(new JsonObject
                {
                    ["Url"] = PaymentPage(config, "Audit", request.Str("ReturnUrl"), session), ["SessionId"] = session
                });
            }
        }));

        // Records the ordered audit; it stays NotPaid since the payment stand-in takes nothing.
        app.MapGet("Workflow/StartAudit", (HttpRequest c, string SessionId) => WithUser(c, u =>
        {
            lock (store.Lock)
            {
                var started = store.Audits.Values.FirstOrDefault(x => x.Str("SessionId") == SessionId);
                if (started == null)
                {
                    if (!store.PendingAudits.TryGetValue(SessionId, out var request) || request.Str("User") != u.OwnerId)
                        return Results.Text("Unknown payment session", statusCode: 404);
                    started = new JsonObject
                    {
                        ["Id"] = Guid.NewGuid().ToString(), ["SessionId"] = SessionId, ["WorkflowId"] = request.Str("WorkflowId"),
                        ["User"] = u.OwnerId, ["AuditorId"] = request.Str("AuditorId"), ["Stage"] = (int)AuditStage.NotPaid,
                        ["Scope"] = AuditScope(store, request.Str("WorkflowId")), ["AddOns"] = request["AddOns"]?.DeepClone() ?? new JsonArray(), ["History"] = new JsonArray()
                    };
                    store.Audits[started.Str("Id")] = started;
                }
                return Results.Json(AuditAndAuditor(store, started));
            }
        }));

        app.MapGet("Workflow/UpdateAudit", (HttpRequest c, string Id) => WithUser(c, u =>
        {
            lock (store.Lock)
            {
                if (!store.Audits.TryGetValue(Id, out var audit))
                    return EmptyAnswer;
                var auditor = AuditorOf(store, audit.Str("AuditorId"));
                return Results.Json(new JsonObject
                {
                    ["Audit"] = audit.Copy(), ["Auditors"] = new JsonArray(auditor == null ? [] : [Offer(audit.Str("WorkflowId"), AuditScope(store, audit.Str("WorkflowId")), auditor)])
                });
            }
        }));

        app.MapGet("Workflow/GetAudits", (HttpRequest c) => WithUser(c, u =>
        {
            lock (store.Lock)
                return Results.Json(store.Audits.Values.Where(x => x.Str("User") == u.OwnerId || x.Str("AuditorId") == u.OwnerId)
                    .Select(x => AuditAndAuditor(store, x)).ToList());
        }));

        app.MapPost("Workflow/PushAuditUpdate", (HttpRequest c) => WithUser(c, async u =>
        {
            var history = await c.ReadJson() as JsonObject;
            lock (store.Lock)
            {
                if (history == null || !store.Audits.TryGetValue(history.Str("AuditId") ?? "", out var audit))
                    return Results.Text("Audit not found", statusCode: 404);
                if (audit.Str("User") != u.OwnerId && audit.Str("AuditorId") != u.OwnerId)
                    return Results.Text("Not a party of this audit", statusCode: 403);
                // Only a payment makes an audit paid; after it the auditor moves its stages and the customer scores it.
                var staged = history["Stage"] != null;
                var stage = AuditStage.NotPaid;
                if (staged && !(Enum.TryParse(history.Str("Stage"), true, out stage) && Enum.IsDefined(stage)))
                    return Results.Text("Unknown audit stage", statusCode: 400);
                if (staged)
                    history["Stage"] = (int)stage;
                if ((staged || history["Score"] != null) && audit.Int("Stage") == (int)AuditStage.NotPaid
                    || staged && (stage <= AuditStage.Paid || audit.Str("AuditorId") != u.OwnerId)
                    || history["Score"] != null && audit.Str("User") != u.OwnerId)
                    return Results.Text("Not allowed to make this change to the audit", statusCode: 403);
                // Completing or returning an audit hands over a report.
                if (staged && stage >= AuditStage.PaidReturnedSuccess
                    && string.IsNullOrWhiteSpace(history.Str("Report")))
                    return Results.Text("A report id is needed", statusCode: 400);
                if (history.Str("Time") == null || history.Str("Time").StartsWith("0001"))
                    history["Time"] = DateTimeOffset.UtcNow;
                ((audit["History"] as JsonArray) ?? (JsonArray)(audit["History"] = new JsonArray())).Add(history.Copy());
                if (history["Stage"] != null)
                    audit["Stage"] = history["Stage"]!.DeepClone();
                if (history["Score"] != null)
                    audit["Score"] = history["Score"]!.DeepClone();
                // A successful audit with its report marks the workflow audited.
                if (staged && stage == AuditStage.PaidReturnedSuccess
                    && !string.IsNullOrWhiteSpace(history.Str("Report"))
                    && store.Workflows.TryGetValue(audit.Str("WorkflowId") ?? "", out var workflow))
                {
                    workflow["AuditReport"] = history.Str("Report");
                    workflow["AuditedSpec"] = workflow.Str("Spec");
                }
                return Results.Json(audit.Copy());
            }
        }));
    }
}
