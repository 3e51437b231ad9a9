using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Welrodex.Client;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Pages;
using Welrodex.Client.Lib.Shared;
using Welrodex.Lib.Helpers;
using Welrodex.Lib.Services;
using Welrodex.StandIn.Server;
using Welrodex.Tests.Support;
using static Welrodex.Tests.Support.Ui;
using Xunit;

namespace Welrodex.Tests;

/// <summary>Jobs A1–A6: start, sign-in and the profile steps, e-mail confirmation, restart/log out, the account menu.</summary>
public class StartTests : IClassFixture<AppFixture>
{
    private readonly AppFixture _app;
    public StartTests(AppFixture app) => _app = app;

    /// <summary>
    /// The server's Store, reached through the fixture; every read of its collections in this class
    /// takes Store.Lock first.
    /// </summary>
    private Store Store => _app.Store;
    private static NavigationManager Nav(BunitContext ctx) => ctx.Services.GetRequiredService<NavigationManager>();
    private static Web3AuthenticationStateProvider Provider(BunitContext ctx) => ctx.Services.GetRequiredService<Web3AuthenticationStateProvider>();
    /// <summary>
    /// Server users are keyed "standin|" plus the sign-in name; the indexer throws when that name
    /// never signed in, which fails the test.
    /// </summary>
    private StandInUser User(string name) { lock (Store.Lock) return Store.Users["standin|" + name]; }

    /// <summary>The sign-in stand-in hands over a token for name, as MyLib.LoginWeb3Auth does after its prompt.</summary>
    private async Task SignInAnswers(FakeJsRuntime js, string name, string? token = null)
    {
        token ??= await _app.IssueSignInToken(name);
        // Handle replaces any earlier handler for this identifier, so every later login call
        // answers with this same connected state and id token.
        js.Handle("MyLib.LoginWeb3Auth", _ => new LoginState
        {
            status = "connected", token = token, address = "0x1", user = new LoginStateUser { name = name, oAuthIdToken = token }
        });
    }

    /// <summary>Login page of a new user who chose Username/password, now at the e-mail form.</summary>
    private async Task<(BunitContext, IRenderedComponent<IComponent>)> AtEmailForm(string name)
    {
        var (ctx, js) = await _app.NewContext();
        await SignInAnswers(js, name);
        Nav(ctx).NavigateTo("/login?returnUrl=http%3A%2F%2Flocalhost%2Fprofile");
        var login = Open<Login>(ctx, "Choose your desired login method");
        await Button(login, "Username/password").ClickAsync(new());
        // The click's login runs asynchronously, so waiting for the details step lets it finish
        // before the caller touches the form.
        login.WaitForAssertion(() => Assert.Contains("Set up additional details", login.Markup));
        return (ctx, login);
    }

    [Fact]
    public async Task A1_SignedOutUserIsSentToTheLoginPageWithTheReturnUrl()
    {
        var (ctx, _) = await _app.NewContext();
        // While signed out, rendering the whole App at /profile must redirect to /login, keeping
        // the absolute profile address, URL-encoded, as returnUrl.
        Nav(ctx).NavigateTo("/profile");
        Open<Welrodex.Client.App>(ctx, "Choose your desired login method");
        Assert.Equal("http://localhost/login?returnUrl=http%3A%2F%2Flocalhost%2Fprofile", Nav(ctx).Uri);
    }

    [Fact]
    public async Task A2_NewUserSignsInAndIsAskedForTheEmail()
    {
        var name = Unique("newbie");
        var (ctx, js) = await _app.NewContext();
        var wallet = ctx.Render<Welrodex.Lib.Shared.TinyWallet>(); // open before the sign-in, it follows the state the sign-in announces
        await SignInAnswers(js, name);
        var login = Open<Login>(ctx, "Choose your desired login method");
        await Button(login, "Username/password").ClickAsync(new());
        login.WaitForAssertion(() => Assert.Contains("Set up additional details", login.Markup));
        // The widget gains a .tinywallet-name element only after the sign-in state reaches it, so
        // the check waits instead of asserting at once.
        wallet.WaitForAssertion(() => Assert.NotEmpty(wallet.FindAll(".tinywallet-name")));
        var auth = await ctx.Services.GetRequiredService<AuthenticationStateProvider>().Authenticate();
        Assert.True(auth.IsAuthenticated);
        // The user id has the same "standin|" plus name form that User uses to read the server
        // record.
        Assert.Equal("standin|" + name, auth.UserId);
        Assert.Equal(0, User(name).Claims); // a new user is free
    }

    [Fact]
    public async Task A3_EmailFormRefusesEmptyAndMalformedAddressesThenSavesTheEmail()
    {
        var name = Unique("form");
        var (ctx, login) = await AtEmailForm(name);
        await Ui.Retry(() => login.Find("form").SubmitAsync()); // the form may still be re-rendering
        // An empty submit must show the required-field message.
        login.WaitForAssertion(() => Assert.Contains("The Email field is required.", login.Markup));
        // Retry repeats the change while a re-render has replaced the input or its handler.
        await Ui.Retry(() => login.Find("form input[type=text]").ChangeAsync("not-an-address"));
        await login.Find("form").SubmitAsync(new());
        // Asserted without waiting, so the submit's own render must already show the message.
        Assert.Contains("The Email field is not a valid e-mail address.", login.Markup);
        // A malformed address is not saved: the server profile still has no Email.
        Assert.Null(User(name).Profile.Str("Email"));

        await Ui.Retry(() => login.Find("form input[type=text]").ChangeAsync("Form@Example.com"));
        await login.Find("form").SubmitAsync(new());
        login.WaitForAssertion(() => Assert.Equal("http://localhost/profile", Nav(ctx).Uri));
        Assert.Equal("form@example.com", User(name).Profile.Str("Email"));
        Assert.Equal("form@example.com", (await Provider(ctx).GetUserSession()).Email);
    }

    [Fact]
    public async Task A3_EmailUserAnswersTheNewsletterQuestionThenSeesTheVerificationReminder()
    {
        // A sign-in name that is already an e-mail address leads to the newsletter question
        // instead of the e-mail form.
        var email = Unique("news") + "@example.com";
        var (ctx, js) = await _app.NewContext();
        await SignInAnswers(js, email);
        // With no returnUrl, the flow ends at the site root.
        Nav(ctx).NavigateTo("/login");
        var login = Open<Login>(ctx, "Choose your desired login method");
        await Button(login, "Username/password").ClickAsync(new());
        login.WaitForAssertion(() => Assert.Contains("Subscribe to newsletter", login.Markup));
        await Button(login, "Yes, sign me up!").ClickAsync(new());
        login.WaitForAssertion(() => Assert.Equal("http://localhost/", Nav(ctx).Uri));
        // Answering yes stores Newsletter as true on the server profile.
        Assert.True(User(email).Profile.Bool("Newsletter"));

        // Signed in again with the stored session: the e-mail is still unconfirmed.
        Nav(ctx).NavigateTo("/login");
        // The stored session still holds the unconfirmed address, so visiting /login again shows
        // the reminder, whose first paragraph names that address.
        var again = Open<Login>(ctx, "Please check your inbox");
        Assert.Contains(email, again.Find("p").TextContent);
        await Button(again, "Continue").ClickAsync(new());
        again.WaitForAssertion(() => Assert.Equal("http://localhost/", Nav(ctx).Uri));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)] // signed out, as when the link is opened from a mail client
    public async Task A4_TheIssuedTokenConfirmsTheEmailAndAnotherTokenFails(bool signedIn)
    {
        var name = Unique("confirm");
        var (ctx, _) = await _app.NewContext(name);
        // In the signed-out case, the signed-in context is swapped for a fresh one, while the user
        // and the mail stay on the server.
        if (!signedIn) (ctx, _) = await _app.NewContext();
        Nav(ctx).NavigateTo("/confirmemail?token=not-the-token");
        var bad = Open<ConfirmEmail>(ctx, "Token validation failed");
        // A wrong token leaves EmailVerified false.
        Assert.False(User(name).Profile.Bool("EmailVerified"));

        string token;
        // The latest mail to the user's address carries the issued token; Last throws if no such
        // mail was recorded.
        lock (Store.Lock) token = Store.Emails.Last(e => e.To == name + "@example.com").Token;
        Nav(ctx).NavigateTo("/confirmemail?token=" + token);
        // A new ConfirmEmail render reads the new query; the wait on the first component only
        // checks the shared URI, allowing 5 seconds for the server round trip.
        ctx.Render<ConfirmEmail>();
        bad.WaitForAssertion(() => Assert.Equal("http://localhost/", Nav(ctx).Uri), TimeSpan.FromSeconds(5));
        Assert.True(User(name).Profile.Bool("EmailVerified"));
    }

    [Fact]
    public async Task A5_RestartLoginClearsTheSessionAndGoesBackToTheReturnUrl()
    {
        var (ctx, login) = await AtEmailForm(Unique("restart"));
        // The fixture registered this FakeJsRuntime as the IJSRuntime, so the cast returns the
        // instance that recorded the calls.
        var js = (FakeJsRuntime)ctx.Services.GetRequiredService<IJSRuntime>();
        await Button(login, "Log-out").ClickAsync(new());
        // Log-out on the e-mail form ends the session, calls the browser logout once, drops the
        // CachedAdapter key and returns to /profile.
        login.WaitForAssertion(() => Assert.Equal("http://localhost/profile", Nav(ctx).Uri));
        Assert.Null(await Provider(ctx).GetUserSession());
        Assert.Single(js.CallsTo("MyLib.LogoutWeb3Auth"));
        Assert.False(js.LocalStorage.ContainsKey("CachedAdapter"));
    }

    [Fact]
    public async Task A5_A6_AccountMenuShowsTheUserSetsUpTheWalletAndLogsOut()
    {
        var name = Unique("menu");
        var (ctx, js) = await _app.NewContext(name);
        var display = Open<LoginDisplay>(ctx, "Log out", p => p.Add(x => x.Branded, true));
        Assert.Equal(name + "@example.com", display.Find(".menu .username").TextContent);

        // The background setup: MyLib.ConfigureAA, then its callbacks as the script makes them.
        display.WaitForAssertion(() => Assert.Single(js.CallsTo("MyLib.ConfigureAA")));
        var configure = js.CallsTo("MyLib.ConfigureAA").Single();
        // The first argument is the component reference; configure[1..5] takes the four that
        // follow it: two callback names, then two flags.
        Assert.Equal(new object?[] { "ChainUpdated", "GetAaJwt", true, false }, configure[1..5]);
        // The test unwraps the reference to the live component, so it can call the callbacks the
        // way the script would.
        var component = ((DotNetObjectReference<LoginDisplay>)configure[0]!).Value;
        Assert.StartsWith("standin-temp-key-", await component.GetAaJwt("polygon"));
        // ChainUpdated must run on the renderer's dispatcher, so it goes through InvokeAsync, here
        // with chain 0x89 and wallet 0xaa.
        await display.InvokeAsync(() => component.ChainUpdated("0x89", "0xaa"));
        Assert.Equal("0xaa", ctx.Services.GetRequiredService<WalletUpdateHandler>().AaWallet);
        // The wallet handler takes the address at once, but the server receives it later, so that
        // check polls.
        await Eventually(() => Assert.Equal("0xaa", User(name).AaWallet));

        // Clicking the widget opens the menu that holds Log out; Retry covers a re-render in
        // between.
        await Ui.Retry(() => display.Find(".loginwidget").ClickAsync());
        await Button(display, "Log out").ClickAsync(new());
        // Logging out from the menu leaves the app for an external address instead of one of its
        // own pages.
        display.WaitForAssertion(() => Assert.Equal("https://www.vendor.example", Nav(ctx).Uri));
        Assert.Null(await Provider(ctx).GetUserSession());
        Assert.Single(js.CallsTo("MyLib.LogoutWeb3Auth"));
    }

    [Fact]
    public async Task A2_FailedVerificationRestartsLoginAndAProviderErrorIsShown()
    {
        var (ctx, js) = await _app.NewContext();
        // The server never issued this token, so verifying it fails.
        await SignInAnswers(js, "forged", token: "not-issued");
        Nav(ctx).NavigateTo("/login?returnUrl=http%3A%2F%2Flocalhost%2Fprofile");
        var login = Open<Login>(ctx, "Choose your desired login method");
        await Button(login, "Username/password").ClickAsync(new());
        // A failed verification restarts login: no session is kept and the page goes to the
        // returnUrl.
        login.WaitForAssertion(() => Assert.Equal("http://localhost/profile", Nav(ctx).Uri));
        Assert.Null(await Provider(ctx).GetUserSession());

        // A closed popup, and a cancelled prompt of the sign-in stand-in, fail the JavaScript login; Restart login shows the methods again.
        js.Handle("MyLib.LoginWeb3Auth", _ => throw new JSException("The popup was closed"));
        // With method in the query, the login starts without a click, so the thrown message
        // appears on the error page.
        Nav(ctx).NavigateTo("/login?method=Google");
        var failed = Open<Login>(ctx, "Login error");
        Assert.Contains("The popup was closed", failed.Markup);
        await Button(failed, "Restart login").ClickAsync(new());
        // Restart login goes to the root rather than to /login, so the test opens /login itself to
        // see the methods again.
        failed.WaitForAssertion(() => Assert.Equal("http://localhost/", Nav(ctx).Uri));
        Nav(ctx).NavigateTo("/login");
        Open<Login>(ctx, "Choose your desired login method");
    }
}
