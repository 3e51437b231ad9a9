/*
 * Drives the Deploy, Summary and Share pages through bUnit against the app held by the shared
 * AppFixture. Each test signs in its own user with NewContext and saves a workflow with Deployable
 * through the real ServiceClient. It then renders a page, clicks buttons found by their text, and
 * checks the markup, the JS calls recorded by FakeJsRuntime, the one-time prompts raised by
 * SubscribeHandler and the workflow reloaded with Load. Pay writes claims and an active
 * subscription straight into the fixture's store under its lock, so a test can turn a free user
 * into a paid one and then reopen the page. ChainState is queried for the chain id behind a
 * deployed address and for token balances.
 */
using Bunit;
using Flurl.Http.Testing;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Pages;
using Welrodex.Client.Lib.Services;
using Welrodex.Client.Lib.Shared;
using Welrodex.Lib.Helpers;
using Welrodex.Model;
using Welrodex.StandIn.Server;
using Welrodex.Tests.Support;
using static Welrodex.Tests.Support.Ui;
using Xunit;

namespace Welrodex.Tests;

/// <summary>Jobs D1–D6, D8, D10 and B5: /deploy and /publish, the code, the history, /summary, /share and the paid clone.</summary>
public class DeployTests : IClassFixture<AppFixture>
{
    /// <summary>
    /// Wallet account that _app.ConnectWallet hands to the fake browser wallet; D6 returns the same
    /// account from its own ConnectWallet handler.
    /// </summary>
    private const string Account = "0x00000000000000000000000000000000000000a1";
    /// <summary>
    /// Passed to every WaitForAssertion in this class, because loading, compiling and deploying all
    /// finish asynchronously before the markup settles.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
    /// <summary>
    /// xUnit builds one AppFixture for the whole class and passes it to each test instance, so the
    /// store is shared; distinct user names and project names keep the tests apart.
    /// </summary>
    private readonly AppFixture _app;
    public DeployTests(AppFixture app) => _app = app;

    /// <summary>A workflow at the deploy step on <paramref name="chain"/>: Parcel, Open (owned by Owner) → Done, a Price.</summary>
    private static async Task<WorkflowMetadata> Deployable(BunitContext ctx, Blockchain chain, Action<Workflow, WorkflowMetadata>? change = null)
    {
        // One AddressProperty instance is both a workflow property and the owner of Open, so the
        // state's owner is the same object that sits in the property list.
        var owner = new AddressProperty { Name = "Owner" };
        var open = new State { Id = 0, Name = "Open", Owner = owner };
        var done = new State { Id = 1, Name = "Done" };
        // Create has no FromState, which makes it the transition that creates new items; Close
        // moves an item from Open to Done.
        var workflow = new Workflow
        {
            Properties = { new IntegerProperty { Name = "Id" }, owner, new MoneyProperty { Name = "Price" } },
            States = { open, done },
            Transitions = { new Transition { Name = "Create", ToState = open }, new Transition { Name = "Close", FromState = open, ToState = done } }
        };
        // Six hex characters from a Guid keep project names, and so their URLs, distinct across
        // tests that share the store, for example "Parcel 3f9a1c".
        var project = "Parcel " + Guid.NewGuid().ToString("N")[..6];
        // EditStep Deploy saves the workflow as ready for the deploy page, and SelectedChain is
        // the chain that page shows selected.
        var meta = new WorkflowMetadata { Project = project, Url = project.GetUrl(), Object = "Parcel", EditStep = WorkflowEditStep.Deploy, SelectedChain = chain };
        // The hook runs before SyncToWorkflow, so changes to the workflow (D10 adds an interface)
        // and to the metadata (D5 and D6 mark it deployed) are both saved.
        change?.Invoke(workflow, meta);
        // The ref parameter lets the call replace the caller's workflow variable while it brings
        // the metadata and the workflow into line before the save.
        meta.SyncToWorkflow(ref workflow);
        // Only a null result from SaveWorkflow passes, so a failed save stops the test here rather
        // than on a later page.
        Assert.Null(await ctx.Services.GetRequiredService<ServiceClient>().SaveWorkflow(meta));
        return meta;
    }

    /// <summary>A signed-in user's context whose browser also lists its local storage keys (Blazored's KeysAsync).</summary>
    private async Task<(BunitContext, FakeJsRuntime)> NewContext(string user)
    {
        var (ctx, js) = await _app.NewContext(user);
        // Only the eval that reads the localStorage keys gets an answer, the fake storage's
        // current keys; any other eval script gets null.
        js.Handle("eval", args => args[0] as string == "Object.keys(localStorage)" ? js.LocalStorage.Keys.ToArray() : null);
        return (ctx, js);
    }

    /// <summary>
    /// Navigates first so the URI carries the step ("deploy" or "publish", which D3 shows switches
    /// the page to mainnet), then renders Deploy. It returns once the heading reads "Parcel
    /// workflow", which comes from the saved Object name, so the workflow has loaded.
    /// </summary>
    private static IRenderedComponent<Deploy> Open(BunitContext ctx, WorkflowMetadata meta, string step = "deploy")
    {
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo($"{step}/{meta.Url}");
        var cut = ctx.Render<Deploy>(p => p.Add(x => x.Name, meta.Url));
        cut.WaitForAssertion(() => Assert.Equal("Parcel workflow", cut.Find("h1").TextContent), Wait);
        return cut;
    }

    /// <summary>
    /// Call this before the action under test: the handler stays attached for the context's
    /// lifetime, and the list collects every later one-time prompt in order.
    /// </summary>
    private static List<string> Prompts(BunitContext ctx)
    {
        var prompts = new List<string>();
        ctx.Services.GetRequiredService<SubscribeHandler>().OneTimeCalled += prompts.Add;
        return prompts;
    }

    /// <summary>
    /// Yields the signed-in user's id, which Pay uses to find the profile and D6 uses to check who
    /// owns a clone.
    /// </summary>
    private async Task<string> UserId(BunitContext ctx) =>
        (await ctx.Services.GetRequiredService<AuthenticationStateProvider>().Authenticate()).UserId;

    /// <summary>Makes the user paid, as only a test may: an active subscription and the claims.</summary>
    private async Task Pay(BunitContext ctx, ProfileClaims claims)
    {
        var id = await UserId(ctx);
        var store = _app.Store;
        // The store is shared with the in-process server, so the profile is edited under the
        // store's lock.
        lock (store.Lock)
        {
            // Single throws if the user has no entry in the store, or more than one.
            var profile = store.Users.Values.Single(u => u.OwnerId == id).Profile;
            // Profile fields are written as the enums' integer values; setting the claims and the
            // active subscription together is what D4 needs to unlock View code.
            profile["Claims"] = (int)claims;
            profile["SubscriptionStatus"] = (int)SubscriptionStatus.Active;
        }
    }

    [Fact]
    public async Task D1_DeployTargetListsChainsAndCurrencyAndTheGateWaitsForTheWallet()
    {
        var (ctx, js) = await NewContext("deploy-d1");
        // The wallet call returns an error object, so the gate's tooltip shows that error while
        // the chain list is already rendered.
        js.Handle("MyLib.ConnectWallet", _ => new { error = "No browser wallet found. Please install MetaMask." });
        var cut = Open(ctx, await Deployable(ctx, Blockchain.Redbelly));

        cut.WaitForAssertion(() => Assert.Contains("No browser wallet found", cut.Find(".hovertooltip").TextContent), Wait);
        Assert.Contains("Polygon Amoy (gasless deployment)", cut.Find("select").TextContent);

        // Once the fixture's wallet handler is installed, Connect wallet succeeds, the tooltip
        // disappears and the currency list shows the selected chain's coin.
        _app.ConnectWallet(js, Account);
        await Button(cut, "Connect wallet").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".hovertooltip")), Wait);
        Assert.Contains("Test Redbelly Native Coin (RBNT)", cut.Find("select[name=currency]").TextContent);
        Assert.Contains("Standards:", cut.Markup);
    }

    [Fact]
    public async Task D1_AnUnsupportedChainBlocksTheDeployAndHasNoFlow()
    {
        var (ctx, js) = await NewContext("deploy-d1-chain");
        // Paid and with a wallet connected, so the chosen chain is the only thing that can block
        // the deploy.
        await Pay(ctx, ProfileClaims.Subscription);
        _app.ConnectWallet(js, Account);
        var meta = await Deployable(ctx, Blockchain.Redbelly);
        var cut = Open(ctx, meta);

        await Ui.Retry(() => cut.Find("select").ChangeAsync("Moonbase"));
        cut.WaitForAssertion(() => Assert.Equal("No selected blockchain", cut.Find(".hovertooltip").TextContent), Wait);
        // The unsupported chain choice is still saved with the workflow.
        Assert.Equal(Blockchain.Moonbase, (await Load(ctx, meta.Url))!.SelectedChain);
        // GetFlow has no flow for Moonbase and throws, which matches the "No selected blockchain"
        // tooltip.
        Assert.Throws<ArgumentOutOfRangeException>(() => ctx.Services.GetFlow(new WorkflowMetadata { SelectedChain = Blockchain.Moonbase }));
    }

    [Fact]
    public async Task D2_AFreeUserDeploysToTheRedbellyTestnetAndOtherChainsShowTheBuyPrompt()
    {
        var (ctx, js) = await NewContext("deploy-d2");
        var prompts = Prompts(ctx);
        _app.ConnectWallet(js, Account);
        // Stored on Polygon, where a free user may not deploy, so the deploy button carries the
        // lock and raises the buy prompt instead of deploying.
        var meta = await Deployable(ctx, Blockchain.Polygon);
        var cut = Open(ctx, meta);

        cut.WaitForAssertion(() => Button(cut, "Generate UI & Deploy 🔒").Click(), Wait);
        // Exactly one prompt is expected, so the locked click must neither repeat the prompt nor
        // start a deploy.
        await Eventually(() => Assert.Equal(["Unlock deployments on a paid plan."], prompts));

        // Switching to Redbelly unlocks the plain Deploy button for the same free user.
        await Ui.Retry(() => cut.Find("select").ChangeAsync("Redbelly"));
        cut.WaitForAssertion(() => Button(cut, "Deploy").Click(), Wait);
        // "(latest)" marks the newest history entry and appears once the deploy has completed.
        cut.WaitForAssertion(() => Assert.Contains("(latest)", cut.Markup), Wait);
        Assert.Contains(Messages(js), m => m.StartsWith("Workflow deployed!"));
        var saved = (await Load(ctx, meta.Url))!;
        Assert.True(saved.IsDeployed);
        Assert.Contains("\"count\"", saved.Abi);
        // The testnet address must resolve in ChainState to a contract on the chain id asserted
        // here, which differs from the mainnet id in D3.
        Assert.Equal("0x99", ChainState.Find(saved.GetAddress(BlockchainKind.Testnet))!.ChainId);
    }

    [Fact]
    public async Task D2_CompileErrorsAreShownAndNothingIsDeployed()
    {
        var (ctx, js) = await NewContext("deploy-d2-compile");
        _app.ConnectWallet(js, Account);
        var meta = await Deployable(ctx, Blockchain.Redbelly);
        // HttpTest intercepts Flurl calls while it is alive, so the compiler request gets the
        // canned error below; it is disposed at the end of the test.
        using var compiler = new HttpTest();
        // The page alerts "Error! " followed by the formattedMessage, as the assertion below
        // checks.
        compiler.RespondWithJson(new { data = new { errors = new[] { new { formattedMessage = "ParserError: Expected ';'" } } } });
        var cut = Open(ctx, meta);

        cut.WaitForAssertion(() => Button(cut, "Deploy").Click(), Wait);
        cut.WaitForAssertion(() => Assert.Contains(js.CallsTo("alert"), a => a[0]!.ToString() == "Error! ParserError: Expected ';'"), Wait);
        // No EthereumDeploy call and IsDeployed still false: a compile error ends the flow before
        // the wallet is asked to deploy.
        Assert.Empty(js.CallsTo("MyLib.EthereumDeploy"));
        Assert.False((await Load(ctx, meta.Url))!.IsDeployed);
    }

    [Fact]
    public async Task D3_PublishOnRedbellyDeploysToMainnetAfterTheDisclaimer()
    {
        var (ctx, js) = await NewContext("deploy-d3");
        _app.ConnectWallet(js, Account);
        var meta = await Deployable(ctx, Blockchain.Redbelly);
        // Opening on the publish step turns the page to mainnet, as the "Blockchain (Mainnet)"
        // label shows.
        var cut = Open(ctx, meta, "publish");

        Assert.Contains("Blockchain (Mainnet)", cut.Markup);
        // On mainnet the deploy button opens the #deployMainnet disclaimer, and only Agree starts
        // the deploy.
        cut.WaitForAssertion(() => Assert.Contains("data-bs-target=\"#deployMainnet\"", cut.Markup), Wait);
        await Button(cut, "Agree").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("(latest)", cut.Markup), Wait);
        var saved = (await Load(ctx, meta.Url))!;
        Assert.Equal(BlockchainKind.Mainnet, saved.SelectedBlockchainKind);
        // The chain id for the mainnet deploy differs from D2's testnet one.
        Assert.Equal("0x97", ChainState.Find(saved.GetAddress(BlockchainKind.Mainnet))!.ChainId);
    }

    [Fact]
    public async Task D3_MainnetWithoutTheCompilerClaimShowsTheBuyPrompt()
    {
        var (ctx, js) = await NewContext("deploy-d3-claim");
        // Only the Subscription claim is granted, so mainnet deployment stays locked even for a
        // paid user.
        await Pay(ctx, ProfileClaims.Subscription);
        var prompts = Prompts(ctx);
        _app.ConnectWallet(js, Account);
        // Stored as a testnet workflow: the page's kind (Mainnet) decides.
        var cut = Open(ctx, await Deployable(ctx, Blockchain.Polygon), "publish");

        cut.WaitForAssertion(() => Assert.Contains("data-bs-target=\"#deployMainnet\"", cut.Markup), Wait);
        await Button(cut, "Agree").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Equal(["Current subscription does not allow to deploy to production/live."], prompts), Wait);
        // The prompt replaces the deploy: the wallet is never asked to deploy.
        Assert.Empty(js.CallsTo("MyLib.EthereumDeploy"));
    }

    [Fact]
    public async Task D4_ViewCodeNeedsASubscriptionAndShowsTheGeneratedContract()
    {
        var (ctx, js) = await NewContext("deploy-d4");
        var prompts = Prompts(ctx);
        var meta = await Deployable(ctx, Blockchain.Redbelly);
        var cut = Open(ctx, meta);
        // The lock symbol in the label marks View code as locked for a user without a
        // subscription.
        cut.WaitForAssertion(() => Button(cut, "View code 🔒").Click(), Wait);
        cut.WaitForAssertion(() => Assert.Contains("Active subscription needed to extract code.", prompts), Wait);

        await Pay(ctx, ProfileClaims.Subscription);
        // A freshly rendered Deploy reads the new subscription; the earlier component is left
        // behind.
        cut = Open(ctx, meta);
        cut.WaitForAssertion(() => Button(cut, "View code").Click(), Wait);
        // ShowCode receives the generated source as its first argument, and Single also proves it
        // was called only once.
        cut.WaitForAssertion(() => Assert.Contains("contract ParcelWorkflow", js.CallsTo("MyLib.ShowCode").Single()[0]!.ToString()), Wait);
        Assert.Contains("Refresh code", cut.Markup);
    }

    [Fact]
    public async Task D5_HistoryOfThePagesKindWithSpecAndRunAndTheStepButtons()
    {
        var (ctx, js) = await NewContext("deploy-d5");
        _app.ConnectWallet(js, Account);
        // The workflow counts as deployed on mainnet only, at a fixed address.
        var meta = await Deployable(ctx, Blockchain.Redbelly, (_, m) =>
        {
            m.IsDeployed = true;
            m.DeployedAt = DateTimeOffset.Now;
            m.SetAddress(BlockchainKind.Mainnet, "0x00000000000000000000000000000000000000d5");
            m.SelectedBlockchainKind = BlockchainKind.Mainnet;
        });
        // The deploy step shows no history for this workflow, even though publish lists its
        // mainnet deployment.
        Assert.DoesNotContain("Deployment history", Open(ctx, meta).Markup);

        var cut = Open(ctx, meta, "publish");
        cut.WaitForAssertion(() => Assert.Contains("(latest)", cut.Markup), Wait);
        // The Run link opens the flow page with a DeploymentId query for the listed deployment.
        Assert.Contains($"http://localhost/flow/{meta.Url}?DeploymentId=", Button(cut, "Run").GetAttribute("href"));
        Assert.Contains("explorer/RedbellyMainnet/address/0x00000000000000000000000000000000000000d5", Button(cut, "Show in explorer").GetAttribute("href"));
        await Button(cut, "Spec").ClickAsync(new());
        Assert.Contains(meta.Project, Messages(js).Last());

        // Back returns to the editor and saves the workflow's step as Design, as the reload shows.
        await Button(cut, "Back").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.EndsWith($"edit/{meta.Url}", ctx.Services.GetRequiredService<NavigationManager>().Uri), Wait);
        Assert.Equal(WorkflowEditStep.Design, (await Load(ctx, meta.Url))!.EditStep);
    }

    [Fact]
    public async Task D6_SummaryShowsTheItemCountOnceAWalletConnectsAndTheAbi()
    {
        var (ctx, js) = await NewContext("deploy-d6");
        // This test installs its own wallet handlers: the account, and a JSON string with two
        // items from which the summary counts "Parcel count: 2".
        js.Handle("MyLib.ConnectWallet", _ => new { account = Account });
        js.Handle("MyLib.GetLatestEthereum", _ => new { items = "[{\"id\":\"2\"},{\"id\":\"1\"}]" });
        var meta = await Deployable(ctx, Blockchain.Redbelly, (_, m) =>
        {
            m.IsDeployed = true;
            m.Abi = "[{\"name\":\"count\"}]";
            m.SetAddress(BlockchainKind.Testnet, "0x00000000000000000000000000000000000000d6");
        });
        // Summary is rendered without navigating, by the workflow's URL alone.
        var cut = ctx.Render<Summary>(p => p.Add(x => x.Name, meta.Url));

        cut.WaitForAssertion(() => Assert.Contains("Parcel count: 2", cut.Markup), Wait);
        Assert.Contains("Price", cut.Find(".propertyList").TextContent);
        await Button(cut, "ABI").ClickAsync(new());
        // The ABI button shows the stored ABI string unchanged.
        Assert.Equal(meta.Abi, Messages(js).Last());
        await Button(cut, "Edit").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.EndsWith($"edit/{meta.Url}", ctx.Services.GetRequiredService<NavigationManager>().Uri), Wait);
        Assert.Equal(WorkflowEditStep.Design, (await Load(ctx, meta.Url))!.EditStep);
    }

    [Fact]
    public async Task D6_CloneAsNewCopiesTheWorkflowForTheUser()
    {
        var (ctx, _) = await NewContext("deploy-d6-clone");
        // car-rental is loaded by URL; this test never saves it.
        var cut = ctx.Render<Summary>(p => p.Add(x => x.Name, "car-rental"));
        cut.WaitForAssertion(() => Button(cut, "Clone as New").Click(), Wait);

        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        // The clone's URL is the source URL plus a dash and eight hex characters, for example
        // "car-rental-0a1b2c3d".
        cut.WaitForAssertion(() => Assert.Matches("details/car-rental-[0-9a-f]{8}$", nav.Uri), Wait);
        var clone = (await Load(ctx, nav.Uri.Split('/').Last()))!;
        // The clone belongs to the user who cloned it and carries an audit report.
        Assert.Equal(await UserId(ctx), clone.User);
        Assert.NotNull(clone.AuditReport);
    }

    [Fact]
    public async Task B5_APaidTemplateNeedsTheAgreementAndTheUnpaidPaymentFails()
    {
        var (ctx, js) = await NewContext("deploy-b5");
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        var cut = ctx.Render<Summary>(p => p.Add(x => x.Name, "art-marketplace"));
        cut.WaitForAssertion(() => Button(cut, "Clone as New").Click(), Wait);
        // Cloning art-marketplace opens the license dialog once instead of copying at once.
        cut.WaitForAssertion(() => Assert.Single(js.CallsTo("MyLib.ShowLicense")), Wait);

        // Without the checkbox ticked, the paid clone button only asks for the agreement.
        await Button(cut, "Clone $49.99").ClickAsync(new());
        Assert.Equal("Please confirm licensing agreement", Messages(js).Last());
        await Ui.Retry(() => cut.Find("#license input[type=checkbox]").ChangeAsync(true));
        await Button(cut, "Clone $49.99").ClickAsync(new());
        // With the agreement given, the page moves to the payment URL, which carries a sessionId.
        cut.WaitForAssertion(() => Assert.Contains("standin/pay", nav.Uri), Wait);

        // Returning to the summary with that sessionId, without paying, makes the newly rendered
        // Summary report a failed payment.
        nav.NavigateTo("summary/art-marketplace?sessionId=" + nav.Uri.Split("sessionId=")[1]);
        var back = ctx.Render<Summary>(p => p.Add(x => x.Name, "art-marketplace"));
        back.WaitForAssertion(() => Assert.Equal("Payment failed, please contact support", Messages(js).Last()), Wait);
    }

    [Fact]
    public async Task D8_ShareShowsTheRunAddress()
    {
        var (ctx, _) = await NewContext("deploy-d8");
        var meta = await Deployable(ctx, Blockchain.Redbelly);
        var cut = ctx.Render<Share>(p => p.Add(x => x.Name, meta.Url));

        cut.WaitForAssertion(() => Assert.Contains("Contract successfully deployed!", cut.Markup), Wait);
        // The run address ends in a bare "?", with no DeploymentId after it as D5's Run link has.
        Assert.Equal($"http://localhost/flow/{meta.Url}?", cut.Find("input").GetAttribute("value"));
    }

    [Fact]
    public async Task D10_AnErc404DeploymentMintsAndTransfersFromTheRightPane()
    {
        var (ctx, js) = await NewContext("deploy-d10");
        _app.ConnectWallet(js, Account);
        // Adding ERC404 to the workflow's interfaces makes the deploy hand a token context to the
        // right pane.
        var meta = await Deployable(ctx, Blockchain.Redbelly, (w, _) => w.Interfaces.Add("ERC404"));
        var cut = Open(ctx, meta);
        cut.WaitForAssertion(() => Button(cut, "Deploy").Click(), Wait);
        var pane = ctx.Services.GetRequiredService<RightPaneState>();
        // Polls until the right pane's context has become a TokenRightPaneEditContext after the
        // deploy.
        cut.WaitForAssertion(() => Assert.IsType<TokenRightPaneEditContext>(pane.Context), Wait);

        var token = (TokenRightPaneEditContext)pane.Context;
        const string to = "0x00000000000000000000000000000000000000b2";
        // The pane mints whole tokens and transfers in the token's 18 decimals.
        Assert.True(await cut.InvokeAsync(() => token.Mint!(new MoneyProperty { Name = "NewSupply", Value = "1000" })));
        Assert.True(await cut.InvokeAsync(() => token.ExecuteTransfer(new MoneyProperty { Name = "Value", DecimalValue = "400" }, new AddressProperty { Name = "To", Value = to })));
        var balances = ChainState.GetBalances(token.Token.GetAddress(BlockchainKind.Testnet));
        // Two balances after minting 1000 and sending 400, one of them the recipient holding 400.
        Assert.Equal(2, balances.Count);
        Assert.Contains(balances, b => b.Address == to && b.Amount == 400);

        // 5000 exceeds the 1000 minted, so the transfer returns false and the last message starts
        // with "Error: ".
        Assert.False(await cut.InvokeAsync(() => token.ExecuteTransfer(new MoneyProperty { Name = "Value", DecimalValue = "5000" }, new AddressProperty { Name = "To", Value = to })));
        Assert.StartsWith("Error: ", Messages(js).Last());
    }
}
