/*
 * Stand-in for the web API's Profile/* routes, the sign-in service's token check
 * (standin/signin issues the token Profile/Verify accepts), the e-mail sender (confirmation
 * links are logged and listed at standin/emails) and the payment service's URLs and pricing page (they lead to
 * standin/pay, which takes no payment). New users are free; Auditor and Admin roles come only
 * from this server's settings (StandIn:Auditors, StandIn:Admins).
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Nodes;
using Welrodex.Model;

namespace Welrodex.StandIn.Server;

public static class ProfileRoutes
{
    /// <summary>An empty answer, which the client reads as null.</summary>
    public static readonly IResult EmptyAnswer = Results.Content("", "application/json");

    /// <summary>Answers 401 when the request carries no valid VerificationToken.</summary>
    public static async Task<IResult> WithUser(HttpRequest request, Func<StandInUser, Task<IResult>> action)
    {
        var user = request.HttpContext.RequestServices.GetRequiredService<Store>().CurrentUser(request);
        return user == null ? Results.Text("Not authenticated", statusCode: 401) : await action(user);
    }

    public static IResult WithUser(HttpRequest request, Func<StandInUser, IResult> action) =>
        WithUser(request, u => Task.FromResult(action(u))).Result;

    public static string PublicUrl(this IConfiguration config) => config["StandIn:PublicUrl"]?.TrimEnd('/') ?? "http://127.0.0.1:5080";

    /// <summary>A page of the payment stand-in that links back to returnUrl (with the session id when one is given).</summary>
    public static string PaymentPage(IConfiguration config, string what, string returnUrl, string sessionId = null) =>
        $"{config.PublicUrl()}/standin/pay?what={Uri.EscapeDataString(what ?? "")}&returnUrl={Uri.EscapeDataString(returnUrl ?? "")}" +
        (sessionId == null ? "" : $"&sessionId={sessionId}");

    public static void MapProfile(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();
        var config = app.Configuration;

        // The sign-in stand-in (stubs/js/signin.js) trades a user name or e-mail for a sign-in token.
        app.MapPost("standin/signin", async (HttpRequest request) =>
        {
            var body = await request.ReadJson() as JsonObject;
            var name = (body?.Str("Name") ?? "").Trim().ToLowerInvariant();
            if (name.Length == 0)
                return Results.Text("A user name or e-mail is needed", statusCode: 400);
            var token = Store.NewToken();
            var email = name.Contains('@') ? name : null;
            lock (store.Lock) store.SignInTokens[token] = new SignInIdentity(name, email);
            return Results.Json(new { token, name, email });
        });

        app.MapPost("Profile/Verify", async (HttpRequest request) =>
        {
            var body = await request.ReadJson() as JsonObject;
            var token = body?.Str("Token") ?? "";
            if (token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                token = token[7..].Trim();
            lock (store.Lock)
            {
                if (!store.SignInTokens.TryGetValue(token, out var identity))
                    return Results.Json(new JsonObject { ["IsSuccessful"] = false, ["Error"] = "Token validation failed" });

                var id = "standin|" + identity.Name;
                if (!store.Users.TryGetValue(id, out var user))
                {
                    user = new StandInUser
                    {
                        Profile = new JsonObject
                        {
                            ["Id"] = id, ["Email"] = identity.Email, ["EmailVerified"] = false, ["Newsletter"] = null,
                            ["AaDisabled"] = false, ["Claims"] = 0, ["SubscriptionStatus"] = 0, ["PlanName"] = "Free",
                            ["AiCredits"] = config.GetValue("StandIn:FreeAiCredits", 10),
                            ["WorkflowQuota"] = config.GetValue("StandIn:FreeWorkflowQuota", 5)
                        }
                    };
                    store.Users[id] = user;
                    if (identity.Email != null)
                        SendConfirmation(store, config, user);
                }

                // The profile signed in before (a method switch) becomes this one's master user.
                var master = body.Str("MasterUserId");
                if (!string.IsNullOrWhiteSpace(master) && master != id && store.Users.ContainsKey(master))
                    user.Profile["MasterUserId"] = master;

                var claims = 0;
                if (InList(config, "StandIn:Auditors", identity)) claims |= (int)ProfileClaims.Auditor;
                if (InList(config, "StandIn:Admins", identity)) claims |= (int)ProfileClaims.Admin;
                user.Profile["Claims"] = claims | (user.Claims & ~((int)ProfileClaims.Auditor | (int)ProfileClaims.Admin));

                var session = Store.NewToken();
                var expiry = DateTimeOffset.UtcNow.AddHours(config.GetValue("StandIn:SessionHours", 24));
                store.Sessions[session] = (id, expiry);
                user.Profile["VerificationToken"] = session;
                user.Profile["VerificationExpiry"] = expiry;
                return Results.Json(new JsonObject { ["IsSuccessful"] = true, ["Profile"] = user.Profile.Copy() });
            }
        });

        app.MapGet("Profile/Metadata", (HttpRequest c) => WithUser(c, u => { lock (store.Lock) return Results.Json(u.Profile.Copy()); }));

        app.MapPost("Profile/SetEmail", (HttpRequest c) => WithUser(c, async u =>
        {
            var body = await c.ReadJson() as JsonObject;
            // The Login page's own check (Required, EmailAddress): nothing it accepts is refused here.
            var email = body?.Str("Email")?.ToLowerInvariant();
            if (string.IsNullOrWhiteSpace(email) || !new EmailAddressAttribute().IsValid(email))
                return Results.Text("Invalid e-mail address", statusCode: 400);
            lock (store.Lock)
            {
                if (u.Profile.Str("Email") != email || !u.Profile.Bool("EmailVerified"))
                {
                    u.Profile["Email"] = email;
                    u.Profile["EmailVerified"] = false;
                    SendConfirmation(store, config, u);
                }
                u.Profile["Newsletter"] = body.Bool("SignUp");
                return Results.Json(new JsonObject { ["IsSuccessful"] = true, ["Profile"] = u.Profile.Copy() });
            }
        }));

        foreach (var (route, key) in new[] { ("Profile/UpdateNewsletter", "Newsletter"), ("Profile/UpdateGaslessDisabled", "AaDisabled") })
            app.MapPost(route, (HttpRequest c) => WithUser(c, async u =>
            {
                var value = await c.ReadJson();
                lock (store.Lock) u.Profile[key] = value.AsString() == "true";
                return Results.Ok();
            }));

        // Accepts only the token issued for the user's current e-mail; the bearer is not needed.
        app.MapPost("Profile/ConfirmEmail", async (HttpRequest request) =>
        {
            var token = (await request.ReadJson()).AsString();
            lock (store.Lock)
            {
                var user = store.Users.Values.FirstOrDefault(x => x.ConfirmToken != null && x.ConfirmToken == token);
                if (user == null)
                    return Results.Text("Token validation failed", statusCode: 400);
                user.Profile["EmailVerified"] = true;
                user.ConfirmToken = null;
                return Results.Ok();
            }
        });

        app.MapGet("standin/emails", () => { lock (store.Lock) return Results.Json(store.Emails.ToList()); });

        app.MapPost("Profile/RegisterAaWallet", (HttpRequest c) => WithUser(c, async u =>
        {
            var wallet = (await c.ReadJson()).AsString();
            lock (store.Lock) u.AaWallet = wallet;
            return Results.Ok();
        }));

        // The answer is a random string behind a fixed prefix, not a key issued by Alchemy, so
        // Alchemy's API would refuse any call made with it.
        app.MapGet("Profile/AlchemyTempKey", (string? island) => Results.Json("standin-temp-key-" + Store.NewToken()[..16]));

        app.MapGet("Profile/CreditStatus", (HttpRequest c) => WithUser(c, u => Results.Json(new JsonObject
        {
            ["OneTimeCredits"] = 0, ["SubscriptionCredits"] = 0, ["UsedCredits"] = 0, ["LeaseTime"] = "00:00:00", ["Status"] = 0
        })));

        // A key is shown in full only when generated: the list holds their first characters, which RevokeKey takes.
        app.MapGet("Profile/GetKeys", (HttpRequest c) => WithUser(c, u => { lock (store.Lock) return Results.Json(u.ApiKeys.Select(k => k[..10]).ToArray()); }));
        app.MapGet("Profile/GenerateKey", (HttpRequest c) => WithUser(c, u =>
        {
            var key = "wk_" + Store.NewToken();
            lock (store.Lock) u.ApiKeys.Add(key);
            return Results.Text(key);
        }));
        app.MapGet("Profile/RevokeKey", (HttpRequest c, string apiKey) => WithUser(c, u =>
        {
            lock (store.Lock) return Results.Json(new JsonObject { ["Success"] = apiKey.Length >= 10 && u.ApiKeys.RemoveAll(k => k.StartsWith(apiKey)) > 0 });
        }));

        // Payment service stand-ins: each URL opens the page that takes no payment.
        app.MapGet("Profile/GetSubscribeUrl", (HttpRequest c, string? returnUrl, string? tier) =>
            WithUser(c, u => Results.Text(PaymentPage(config, "Subscription " + tier, returnUrl))));
        app.MapGet("Profile/GetBuyUrl", (HttpRequest c, string? returnUrl) =>
            WithUser(c, u => Results.Text(PaymentPage(config, "Credits", returnUrl))));
        app.MapGet("Profile/PrepareStripePayment", (HttpRequest c, string? returnUrl) =>
            WithUser(c, u => Results.Text(PaymentPage(config, "Lifetime unlock", returnUrl))));
        app.MapGet("Profile/PreparePayment", (HttpRequest c) => WithUser(c, u => Results.Text("standin-" + Store.NewToken()[..12])));

        app.MapGet("standin/pay", (string? what, string? returnUrl, string? sessionId) =>
        {
            var back = returnUrl;
            if (!string.IsNullOrEmpty(sessionId) && !string.IsNullOrEmpty(back))
                back += (back.Contains('?') ? "&" : "?") + "sessionId=" + sessionId;
            Func<string, string> enc = System.Net.WebUtility.HtmlEncode;
            return Results.Content($"<!DOCTYPE html><html><head><title>Payment stand-in</title></head><body>" +
                $"<h1>Payment stand-in</h1><p>{enc(what)}</p><p>This stand-in takes no payment; nothing is charged and nothing is unlocked.</p>" +
                (string.IsNullOrEmpty(back) ? "" : $"<p><a id=\"back\" href=\"{enc(back)}\">Back to the app</a></p>") +
                "</body></html>", "text/html");
        });

        // The pricing page the subscribe modal embeds (FiatSubscriptionPopUp, setting PricingUrl): its plans lead to standin/pay.
        app.MapGet("standin/pricingembed", (string? baseUrl) => Results.Content(
            "<!DOCTYPE html><html><head><title>Pricing stand-in</title></head><body><h3>Pricing stand-in</h3>" +
            $"<p><a target=\"_top\" href=\"{System.Net.WebUtility.HtmlEncode(PaymentPage(config, "Subscription", baseUrl))}\">Subscribe</a></p>" +
            "<p>This stand-in takes no payment; nothing is charged and nothing is unlocked.</p></body></html>", "text/html"));
        // The account menu's Request demo embeds standin/CustomSolution?embed=true/pricingembed?baseUrl=…: the same page.
        app.MapGet("standin/CustomSolution", () => Results.Redirect("pricingembed"));

        // The checkout (Pages/Subscribe, setting CheckoutUrl), the crypto payment page the unlock modal embeds (PaymentDappUrl)
        // and the billing portal (Profile, BillingPortalUrl): each opens standin/pay, back to the app's page.
        app.MapGet("standin/checkout/{plan}", (string plan, string? success_url) =>
            Results.Redirect(PaymentPage(config, "Subscription " + plan, success_url)));
        app.MapGet("standin/paymentdapp", (string? contract_maker_payment__name) =>
            Results.Redirect(PaymentPage(config, "Lifetime unlock (crypto) " + contract_maker_payment__name, null)));
        app.MapGet("standin/billing", (HttpRequest request) =>
            Results.Redirect(PaymentPage(config, "Billing portal", new Uri(new Uri(request.Headers.Referer.FirstOrDefault()
                ?? config["StandIn:ClientUrl"] ?? "http://127.0.0.1:5000"), "/profile").AbsoluteUri)));

        app.MapGet("Profile/Auditor/Get", (HttpRequest c) => WithUser(c, u =>
        {
            lock (store.Lock) return Results.Json(u.Auditor?.Copy() ?? new JsonObject { ["Id"] = u.OwnerId });
        }));

        app.MapPost("Profile/Auditor/Save", (HttpRequest c) => WithUser(c, async u =>
        {
            if ((u.Claims & (int)ProfileClaims.Auditor) == 0)
                return Results.Text("Only auditors can save an auditor profile", statusCode: 403);
            if (await c.ReadJson() is not JsonObject auditor)
                return Results.Text("No auditor", statusCode: 400);
            lock (store.Lock)
            {
                auditor["Id"] = u.OwnerId;
                u.Auditor = auditor;
            }
            return Results.Ok();
        }));
    }

    static bool InList(IConfiguration config, string key, SignInIdentity identity) =>
        config.GetSection(key).Get<string[]>()?.Any(x => string.Equals(x, identity.Name, StringComparison.OrdinalIgnoreCase)
                                                         || string.Equals(x, identity.Email, StringComparison.OrdinalIgnoreCase)) == true;

    /// <summary>Issues the confirmation token for the user's e-mail and "sends" the link: logged and kept for standin/emails.</summary>
    static void SendConfirmation(Store store, IConfiguration config, StandInUser user)
    {
        user.ConfirmToken = Store.NewToken();
        var link = $"{config["StandIn:ClientUrl"]?.TrimEnd('/') ?? "http://127.0.0.1:5000"}/confirmemail?token={user.ConfirmToken}";
        store.Emails.Add(new SentEmail(user.Profile.Str("Email"), user.ConfirmToken, link, DateTimeOffset.UtcNow));
        Console.WriteLine($"[stand-in e-mail] to {user.Profile.Str("Email")}: confirm at {link}");
    }
}
