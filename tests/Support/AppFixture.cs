using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using AngleSharp.Dom;
using Bunit;
using Bunit.Rendering;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Welrodex.Client;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Helpers;
using Welrodex.StandIn.Server;
using Xunit;

namespace Welrodex.Tests.Support;

/// <summary>
/// The stand-in server in-process, and bUnit contexts wired with the program's own registrations whose
/// "WebAPI" and "ChainAPI" clients reach that server.
/// </summary>
public sealed class AppFixture : IDisposable
{
    public WebApplicationFactory<Program> Server { get; } = new();

    public const string Endpoint = "http://localhost/";

    /// <summary>A client context: the program's registrations, a fake browser, optionally a signed-in user.</summary>
    public async Task<(BunitContext Context, FakeJsRuntime Js)> NewContext(string? userName = null)
    {
        var ctx = new BunitContext();
        var js = new FakeJsRuntime();
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ServiceEndpoint"] = Endpoint,
            ["ChainServiceEndpoint"] = Endpoint + "chain/",
        }).Build();
        ctx.Services.AddSingleton<IConfiguration>(configuration);
        ctx.Services.AddWelrodexClient(configuration);
        foreach (var name in new[] { "WebAPI", "ChainAPI" })
            ctx.Services.AddHttpClient(name).ConfigurePrimaryHttpMessageHandler(() => Server.Server.CreateHandler());
        ctx.Services.AddSingleton<IJSRuntime>(js);
        // The program's own login provider answers for the signed-in user (bUnit's AddAuthorization would replace it).
        ctx.RenderTree.TryAdd<CascadingAuthenticationState>();
        ctx.Services.AddSingleton<IAuthorizationService, DefaultAuthorizationService>();
        if (userName != null) await SignIn(ctx, js, userName);
        return (ctx, js);
    }

    /// <summary>
    /// Signs a user in through the sign-in stand-in, as MyLib.LoginWeb3Auth would hand it over, then, for a new
    /// user, sets the e-mail (userName@example.com) by the same calls the Login page's e-mail form makes.
    /// </summary>
    public async Task SignIn(BunitContext ctx, FakeJsRuntime js, string userName)
    {
        var token = await IssueSignInToken(userName);
        js.Handle("MyLib.LoginWeb3Auth", _ => new LoginState
        {
            status = "connected", token = token, user = new LoginStateUser { name = userName, verifierId = userName }
        });
        var provider = ctx.Services.GetRequiredService<Web3AuthenticationStateProvider>();
        var result = await provider.Login(Welrodex.Model.LoginMethod.UsernamePassword, "/");
        if (!string.IsNullOrWhiteSpace(result.Error))
            throw new InvalidOperationException("Sign-in failed: " + result.Error);
        if (result.SetEmail)
        {
            var email = (userName.Contains('@') ? userName : userName + "@example.com").ToLower();
            var profile = await ctx.Services.GetRequiredService<ServiceClient>().UpdateNewsletter(email, false);
            var session = await provider.GetUserSession();
            session.Email = email;
            session.Token = profile.Profile.VerificationToken!;
            session.Expiration = profile.Profile.VerificationExpiry;
            await provider.UpdateAuthenticationState(session);
        }
    }

    public async Task<string> IssueSignInToken(string userName)
    {
        var answer = await Server.CreateClient().PostAsJsonAsync("standin/signin", new { Name = userName });
        return (await answer.Content.ReadFromJsonAsync<JsonObject>())!["token"]!.GetValue<string>();
    }

    public Store Store => Server.Services.GetRequiredService<Store>();

    public void Dispose() => Server.Dispose();
}

/// <summary>What the tests share (used with <c>using static</c>): the page steps, and the browser wallet with a contract.</summary>
public static class Ui
{
    public static string Unique(string name) => name + "-" + Guid.NewGuid().ToString("N")[..6];

    public static string Uri(BunitContext ctx) => ctx.Services.GetRequiredService<NavigationManager>().Uri;

    public static Task<WorkflowMetadata?> Load(BunitContext ctx, string url) =>
        ctx.Services.GetRequiredService<ServiceClient>().GetWorkflowByUrl(url);

    public static IEnumerable<string> Messages(FakeJsRuntime js) => js.CallsTo("MyLib.ShowMessage").Select(args => args[0]?.ToString() ?? "");

    public static IElement Button<T>(IRenderedComponent<T> cut, string text) where T : IComponent =>
        cut.FindAll(".likeAButton, button, a").First(e => e.TextContent.Trim() == text);

    /// <summary>Waits (10 s at most) for what no render announces: what the server keeps, a navigation, a call to the browser.</summary>
    public static async Task Eventually(Action assertion)
    {
        for (var i = 0; ; i++)
            try { assertion(); return; }
            catch when (i < 100) { await Task.Delay(100); }
    }

    /// <summary>Renders page <typeparamref name="T"/> and waits until it shows <paramref name="waitFor"/>.</summary>
    public static IRenderedComponent<IComponent> Open<T>(BunitContext ctx, string waitFor,
        Action<ComponentParameterCollectionBuilder<T>>? parameters = null) where T : IComponent
    {
        var cut = (IRenderedComponent<IComponent>)ctx.Render(parameters ?? (_ => { }));
        cut.WaitForAssertion(() => Assert.Contains(waitFor, cut.Markup), TimeSpan.FromSeconds(10));
        return cut;
    }

    /// <summary>The browser wallet and the contract: items as the chain answers them (car 1 available); "create" adds one, another method
    /// sets the item's status to 1, or all fail with <paramref name="runError"/>; runs are recorded.</summary>
    public static void FakeChain(FakeJsRuntime js, string? runError = null)
    {
        var items = new List<Dictionary<string, object>> { new() { ["id"] = 1, ["status"] = 0, ["owner"] = "0xa11ce" } };
        js.Handle("MyLib.ConnectWallet", _ => new { account = "0xa11ce" });
        js.Handle("MyLib.GetLatestEthereum", _ => new { items = JsonSerializer.Serialize(items) });
        js.Handle("MyLib.GetPageEthereum", args => new { items = JsonSerializer.Serialize(items.Where(x => (int)x["id"] >= int.Parse(args[3]!.ToString()!))) });
        js.Handle("MyLib.LoadEthereum", args => new { item = JsonSerializer.Serialize(items.First(x => x["id"].ToString() == args[3]!.ToString())) });
        js.Handle("MyLib.RunMethodEthereum", args =>
        {
            if (runError != null) return new { error = runError, item = (string?)null };
            if (args[3]!.ToString() == "count") return new { error = (string?)null, item = items.Count.ToString() };
            var item = args[3]!.ToString() == "create"
                ? new Dictionary<string, object> { ["id"] = items.Count + 1, ["status"] = 0, ["owner"] = "0xa11ce" }
                : items.First(x => x["id"].ToString() == args[6]!.ToString());
            if (args[3]!.ToString() == "create") items.Add(item);
            else item["status"] = 1;
            return new { error = (string?)null, item = JsonSerializer.Serialize(item) };
        });
    }

    public static async Task Retry(Func<Task> step)
    {
        for (var deadline = DateTime.UtcNow.AddSeconds(15); ; await Task.Delay(100))
        {
            try { await step(); return; }
            catch (Exception e) when (DateTime.UtcNow < deadline &&
                (e is UnknownEventHandlerIdException or ElementNotFoundException || e.InnerException is ArgumentException)) { }
        }
    }
}
