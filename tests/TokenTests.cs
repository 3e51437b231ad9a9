using Bunit;
using Bunit.Rendering;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Pages;
using Welrodex.Client.Lib.Shared;
using Welrodex.Lib.Helpers;
using Welrodex.Model;
using Welrodex.Tests.Support;
using static Welrodex.Tests.Support.Ui;
using Xunit;

namespace Welrodex.Tests;

/// <summary>Jobs F1–F5: the token page /token, its right pane's transfer, and claiming at /transfertoken and /transfer.</summary>
public class TokenTests : IClassFixture<AppFixture>
{
    private readonly AppFixture _app;
    public TokenTests(AppFixture app) => _app = app;

    private static ServiceClient Client(BunitContext ctx) => ctx.Services.GetRequiredService<ServiceClient>();
    /// <summary>
    /// The signed-in user's id, the same owner id that GrantClaims matches and that stored tokens
    /// keep in their User field.
    /// </summary>
    private static async Task<string> UserId(BunitContext ctx) =>
        (await ctx.Services.GetRequiredService<AuthenticationStateProvider>().Authenticate()).UserId;

    /// <summary>A signed-in user with the claims (set by the test) and a connected wallet, and their saved token.</summary>
    private async Task<(BunitContext Ctx, FakeJsRuntime Js, TokenMetadata Token)> UserWithToken(string name, ProfileClaims claims,
        BlockchainKind kind = BlockchainKind.Testnet)
    {
        var (ctx, js) = await _app.NewContext(name);
        // Claims are written on the server after sign-in, because the client offers no way to
        // grant them.
        _app.GrantClaims(await UserId(ctx), claims);
        // The account is the name left-padded with zeros to 40 characters after 0x, so "f1invalid"
        // gives 31 zeros followed by the name.
        _app.ConnectWallet(js, "0x" + name.PadLeft(40, '0'));
        var token = new TokenMetadata { Object = "Gold Coin", Symbol = "GLD", InitialSupply = 1000, SelectedBlockchainKind = kind };
        // SaveToken answers null on success; the token's Id is the one the page opens.
        Assert.Null(await Client(ctx).SaveToken(token));
        return (ctx, js, token);
    }

    private static IRenderedComponent<Token> RenderToken(BunitContext ctx, string? id, string button = "Deploy")
    {
        var cut = ctx.Render<Token>(p => p.Add(x => x.Id, id));
        // The match is on text that starts with the button label, so "Deploy" also waits for
        // "Deploy 🔒"; the 10 seconds cover the page's load through the server.
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(".likeAButton span"), x => x.TextContent.StartsWith(button)), TimeSpan.FromSeconds(10));
        return cut;
    }

    /// <summary>Runs a user's action; the wallet's connection may re-render the page meanwhile, so it finds its element anew.</summary>
    private static async Task Act(Func<Task> action)
    {
        // At most ten retries, and only for UnknownEventHandlerIdException; the eleventh failure
        // propagates, and each attempt finds its element again inside action.
        for (var i = 0; ; i++)
            try { await action(); return; }
            catch (UnknownEventHandlerIdException) when (i < 10) { }
    }

    /// <summary>
    /// field indexes the input.deployInput elements in page order; these tests use 0 for the name,
    /// 1 for the symbol and 2 for the supply.
    /// </summary>
    private static Task Change(IRenderedComponent<Token> cut, int field, string value) =>
        Act(() => cut.FindAll("input.deployInput")[field].ChangeAsync(new ChangeEventArgs { Value = value }));

    /// <summary>
    /// Clicks the first match whose trimmed text starts with text, so "Deploy" matches the locked
    /// "Deploy 🔒" as well.
    /// </summary>
    private static Task Click(IRenderedComponent<Token> cut, string text, string selector = ".likeAButton") =>
        Act(() => cut.FindAll(selector).First(x => x.TextContent.Trim().StartsWith(text)).ClickAsync(new MouseEventArgs()));

    private static List<string> Prompts(BunitContext ctx)
    {
        var prompts = new List<string>();
        // Subscribing before any click collects every prompt message in order; the list stays
        // subscribed for the lifetime of the context.
        ctx.Services.GetRequiredService<SubscribeHandler>().OnSubscribeCalled += prompts.Add;
        return prompts;
    }

    [Fact]
    public async Task F1_ANewTokenGetsItsIdInTheRouteAutosavesEachEditAndIsListed()
    {
        var (ctx, js) = await _app.NewContext("f1user");
        // Rendered without an Id, the page creates a token and puts its id in the route, so the id
        // is read from the URI after /token/.
        var cut = ctx.Render<Token>();
        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll("input.deployInput").Count), TimeSpan.FromSeconds(10));
        var id = Uri(ctx).Split("/token/")[1];

        await Change(cut, 0, "Silver Coin");
        await Eventually(() => Assert.Equal("Silver Coin", _app.StoredToken(id)?["Object"]?.ToString()));
        await Change(cut, 1, "SLV"); // each edit saves unawaited, so the test types as a user does, one save at a time
        await Eventually(() => Assert.Equal("SLV", _app.StoredToken(id)?["Symbol"]?.ToString()));
        // The symbol's save must not overwrite the name saved before it.
        Assert.Equal("Silver Coin", _app.StoredToken(id)!["Object"]!.ToString());
        js.Handle("eval", _ => js.LocalStorage.Keys.ToArray()); // Object.keys(localStorage), which the list also reads
        var listed = await Client(ctx).GetTokenList(await ctx.Services.GetRequiredService<AuthenticationStateProvider>().Authenticate());
        Assert.Equal("Silver Coin", listed.Single(x => x.Id == id).Object);
    }

    [Fact]
    public async Task F1_ANameUnder3CharactersASymbolOutside3To5OrASupplyNotANumberIsTheDeployTooltipsReason()
    {
        var (ctx, _, token) = await UserWithToken("f1invalid", ProfileClaims.None);
        var cut = RenderToken(ctx, token.Id);

        // "Go" has 2 characters, one fewer than the minimum of 3.
        await Change(cut, 0, "Go");
        cut.WaitForAssertion(() => Assert.Equal("Token name needs at least 3 characters", cut.Find(".hovertooltip").TextContent));
        await Change(cut, 0, "Gold");
        // "GL" has 2 characters and "GOLDEN" has 6, both outside 3-5.
        foreach (var symbol in new[] { "GL", "GOLDEN" })
        {
            await Change(cut, 1, symbol);
            cut.WaitForAssertion(() => Assert.Equal("Symbol needs 3-5 characters", cut.Find(".hovertooltip").TextContent));
        }
        await Change(cut, 1, "GOLD");
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".hovertooltip")));
        // A non-numeric supply gets no message yet; the tooltip reflects it only after the next
        // edit.
        await Change(cut, 2, "lots");
        await Change(cut, 0, "Golden"); // the next edit validates again
        cut.WaitForAssertion(() => Assert.Contains("must be a number", cut.Find(".hovertooltip").TextContent));
    }

    [Fact]
    public async Task F2_F3_WithoutTheDeveloperClaimDeployAndViewCodeShowTheSubscriptionPrompt()
    {
        // With no claims, the Deploy button shows locked and each action raises a prompt instead
        // of acting.
        var (ctx, js, token) = await UserWithToken("f2free", ProfileClaims.None);
        var prompts = Prompts(ctx);
        var cut = RenderToken(ctx, token.Id, "Deploy 🔒");

        await Click(cut, "Deploy");
        await Click(cut, "View code");
        // Each click adds one prompt, in click order.
        Assert.Equal(new[]
        {
            "Active subscription needed to deploy contract and to auto-generate an interactive dashboard to operate it.",
            "Active subscription needed to extract code."
        }, prompts);
        // Neither action reached the browser's deploy or code view.
        Assert.Empty(js.CallsTo("MyLib.EthereumDeploy"));
        Assert.Empty(js.CallsTo("MyLib.ShowCode"));
    }

    [Fact]
    public async Task F2_LiveDeployWithoutTheSubscriptionClaimShowsThePromptAfterTheDisclaimer()
    {
        // The user has the Developer claim but targets Mainnet, which needs a subscription claim
        // as well.
        var (ctx, js, token) = await UserWithToken("f2live", ProfileClaims.Developer, BlockchainKind.Mainnet);
        var prompts = Prompts(ctx);
        var cut = RenderToken(ctx, token.Id);
        // A mainnet deploy first opens the #deployMainnet disclaimer dialog.
        Assert.NotNull(cut.Find("[data-bs-target='#deployMainnet']"));

        // Agreeing inside the dialog continues, and the missing subscription claim then stops the
        // deploy with exactly one prompt.
        await Click(cut, "Agree", "#deployMainnet button");
        await Eventually(() => Assert.Equal("Current subscription does not allow to deploy to production/live.", Assert.Single(prompts)));
        Assert.Empty(js.CallsTo("MyLib.EthereumDeploy"));
        // The stored token stays undeployed on the server.
        Assert.False(_app.StoredToken(token.Id)!["IsDeployed"]!.GetValue<bool>());
    }

    private async Task<(BunitContext Ctx, TokenMetadata Token, IRenderedComponent<Token> Cut)> DeployedToken(string name)
    {
        var (ctx, _, token) = await UserWithToken(name, ProfileClaims.Developer);
        var cut = RenderToken(ctx, token.Id);
        await Click(cut, "Deploy");
        await Eventually(() => Assert.True(_app.StoredToken(token.Id)!["IsDeployed"]!.GetValue<bool>()));
        return (ctx, token, cut);
    }

    [Fact]
    public async Task F2_ADeveloperDeploysToTestnetThroughTheChainAndGetsTheExplorerLink()
    {
        var (_, token, cut) = await DeployedToken("f2dev");
        // The testnet contract address is stored under Addresses.Testnet.
        var address = _app.StoredToken(token.Id)!["Addresses"]!["Testnet"]!.ToString();
        Assert.StartsWith("0x", address);
        // The explorer link is the "Open" anchor, whose href ends with that address.
        cut.WaitForAssertion(() => Assert.EndsWith(address, cut.FindAll("a.likeAButton").Single(x => x.TextContent == "Open").GetAttribute("href")));
    }

    [Fact]
    public async Task F3_ViewCodeShowsTheTokensSourceAndDeleteRemovesIt()
    {
        var (ctx, js, token) = await UserWithToken("f3dev", ProfileClaims.Developer);
        // Answering the confirm prompt with true lets Delete proceed.
        js.Handle("confirm", _ => true);
        var cut = RenderToken(ctx, token.Id);

        await Click(cut, "View code");
        // After the code is shown, the button reads Refresh code.
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(".likeAButton span"), x => x.TextContent == "Refresh code"));
        // The source handed to ShowCode declares the token's GLD symbol.
        Assert.Contains("string public constant symbol = \"GLD\"", (string)js.CallsTo("MyLib.ShowCode").Single()[0]!);

        await Click(cut, "Delete");
        await Eventually(() => Assert.Equal("/", ctx.Services.GetRequiredService<BunitNavigationManager>().History.FirstOrDefault()?.Uri));
        // Deleting removes the token from the server, navigates to the root and hides the code
        // once.
        Assert.Null(_app.StoredToken(token.Id));
        Assert.Single(js.CallsTo("MyLib.HideCode"));
    }

    [Fact]
    public async Task F4_ATransferFromTheRightPaneMovesTokensAndTheBalancesShowIt()
    {
        var (ctx, token, cut) = await DeployedToken("f4dev");
        // The right pane's context, set when the token page rendered, holds the transfer for this
        // token.
        var pane = (TokenRightPaneEditContext)ctx.Services.GetRequiredService<RightPaneState>().Context;
        // An amount of 250 in a GLD currency with 18 decimals.
        var amount = new MoneyProperty(new Welrodex.Model.Currency("Gold Coin", "GLD", null, 18), null) { Name = "Value", DecimalValue = "250" };
        var to = new AddressProperty { Name = "To", Value = "0x00000000000000000000000000000000000000b0" };

        // ExecuteTransfer runs on the renderer's dispatcher and answers true on success.
        Assert.True(await cut.InvokeAsync(() => pane.ExecuteTransfer(amount, to)));
        var balances = await Client(ctx).GetTokenBalances((await Client(ctx).GetTokenMetadata(token.Id))!);
        // From an initial supply of 1000, sending 250 leaves the deployer 750, so sorted
        // descending the balances read 750, then 250.
        Assert.Equal(new[] { 750m, 250m }, balances!.OrderByDescending(x => x.Amount).Select(x => x.Amount));
        Assert.Equal(to.Value, balances!.Single(x => x.Amount == 250).Address);
    }

    [Fact]
    public async Task F5_AClaimableTokenBecomesTheClaimersAndOpensAndAnUnclaimableOneIsRefused()
    {
        var (owner, _, claimable) = await UserWithToken("f5owner", ProfileClaims.None);
        claimable.IsClaimable = true;
        // Saving again stores the token as claimable.
        await Client(owner).SaveToken(claimable);
        // A second token saved without IsClaimable, which the claimer must be refused.
        var kept = new TokenMetadata { Object = "Kept Coin", Symbol = "KPT" };
        await Client(owner).SaveToken(kept);
        var (ctx, _) = await _app.NewContext("f5claimer");

        var cut = ctx.Render<TransferToken>(p => p.Add(x => x.Name, claimable.Id));
        // Claiming navigates to the claimed token's page.
        await Eventually(() => Assert.EndsWith("/token/" + claimable.Id, Uri(ctx)));
        Assert.Equal(await UserId(ctx), _app.StoredToken(claimable.Id)!["User"]!.ToString());
        // The token now belongs to the claimer and is no longer claimable.
        Assert.False(_app.StoredToken(claimable.Id)!["IsClaimable"]!.GetValue<bool>());
        var opened = ctx.Render<Token>(p => p.Add(x => x.Id, claimable.Id));
        // The claimer can open it, and its first input shows the name Gold Coin.
        opened.WaitForAssertion(() => Assert.Equal("Gold Coin", opened.Find("input.deployInput").GetAttribute("value")), TimeSpan.FromSeconds(10));

        var refused = ctx.Render<TransferToken>(p => p.Add(x => x.Name, kept.Id));
        refused.WaitForAssertion(() => Assert.Contains("Token not claimable", refused.Markup));
        // The refused token still belongs to its owner.
        Assert.Equal(await UserId(owner), _app.StoredToken(kept.Id)!["User"]!.ToString());
    }

    [Fact]
    public async Task F5_AClaimableWorkflowIsClaimedAtTransferAndAnUnclaimableOneIsRefused()
    {
        var (owner, _) = await _app.NewContext("f5wfowner");
        async Task<WorkflowMetadata> Save(string name, bool claimable)
        {
            // Each workflow is built from the car-rental seed's spec; adding the id's first 8
            // characters keeps the two project names distinct.
            var seed = await Client(owner).GetWorkflowByUrl("car-rental");
            var metadata = new WorkflowMetadata { IsClaimable = claimable };
            var workflow = new WorkflowSerializer().Deserialize(seed!.Spec, metadata.Features);
            workflow.ProjectName = name + " " + metadata.Id[..8];
            // The metadata is synced from the renamed workflow before it is saved.
            metadata.SyncFromWorkflow(ref workflow);
            Assert.Null(await Client(owner).SaveWorkflow(metadata));
            return metadata;
        }
        var claimable = await Save("Handed", true);
        var kept = await Save("Kept", false);
        var (ctx, _) = await _app.NewContext("f5wfclaimer");

        var cut = ctx.Render<Transfer>(p => p.Add(x => x.Name, claimable.Url));
        // Claiming navigates to the editor at /edit/ followed by the workflow's url.
        await Eventually(() => Assert.EndsWith("/edit/" + claimable.Url, Uri(ctx)));
        var claimed = await Client(ctx).GetWorkflowByUrl(claimable.Url);
        Assert.Equal(await UserId(ctx), claimed!.User);
        // ClaimedFromUser keeps the previous owner's id.
        Assert.Equal(await UserId(owner), claimed.ClaimedFromUser);
        Assert.False(claimed.IsClaimable);

        var refused = ctx.Render<Transfer>(p => p.Add(x => x.Name, kept.Url));
        // The unclaimable workflow is refused with a message; the wait allows 10 seconds.
        refused.WaitForAssertion(() => Assert.Contains("Workflow not claimable", refused.Markup), TimeSpan.FromSeconds(10));
    }
}
