using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Bunit;
using Bunit.Rendering;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Welrodex.Client;
using Welrodex.Client.Lib.Helpers;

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

    public void Dispose() => Server.Dispose();
}

/// <summary>Runs a step against a rendered page again while the page is still re-rendering under it.</summary>
public static class Ui
{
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
