/*
 * Tests of the projects page List. Each test signs in a separate user through AsyncJsRuntime and
 * sets up workflows, groups or tokens through ServiceClient. It then renders the page, drives its
 * chips, modals and gallery, and checks three things: the markup, the current URI through
 * Uri(ctx), and what the recorded JS calls and session storage hold. The NewWorkflow, RenderList
 * and Generate helpers take care of setup, waiting for the page to load, and submitting the AI
 * prompt dialog.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Pages;
using Welrodex.Lib.Helpers;
using Welrodex.StandIn.Server;
using Welrodex.Tests.Support;
using static Welrodex.Tests.Support.Ui;
using Xunit;

namespace Welrodex.Tests;

/// <summary>Jobs B1–B4: the projects page "/" (Pages/List) and what it renders.</summary>
public class ProjectsTests : IClassFixture<AppFixture>
{
    private readonly AppFixture _app;
    public ProjectsTests(AppFixture app) => _app = app;

    /// <summary>
    /// The same prompt serves as the spec seed in NewWorkflow and as the dialog input in the
    /// generate tests, so the names "Car Rental" and "Rented" come from one source.
    /// </summary>
    private const string RentalPrompt = "A rental for cars with a price and a tenant";

    private static ServiceClient Client(BunitContext ctx) => ctx.Services.GetRequiredService<ServiceClient>();

    /// <summary>
    /// Builds a workflow from a generated spec under the given name. EditStep decides where its
    /// card links: a Basics workflow links to details/ and a Design workflow to edit/, as B1
    /// checks.
    /// </summary>
    private static async Task<WorkflowMetadata> NewWorkflow(BunitContext ctx, string name, WorkflowEditStep step)
    {
        var metadata = new WorkflowMetadata { EditStep = step };
        metadata.NewFromSpec(AiStandIn.Generate(RentalPrompt, null, name));
        // A null result from SaveWorkflow means the save succeeded; anything else fails setup
        // right away.
        Assert.Null(await Client(ctx).SaveWorkflow(metadata));
        return metadata;
    }

    private static IRenderedComponent<List> RenderList(BunitContext ctx)
    {
        // The list loads asynchronously, so callers get the component only after .tab-content
        // exists, waiting up to 10 seconds.
        var cut = ctx.Render<List>();
        cut.WaitForAssertion(() => Assert.NotNull(cut.Find(".tab-content")), TimeSpan.FromSeconds(10));
        return cut;
    }

    private static async Task Generate(IRenderedComponent<List> cut, string prompt)
    {
        // The prompt is typed inside Ui.Retry and submitted with the modal's primary button;
        // callers read the results from navigation and JS calls.
        await Ui.Retry(() => cut.Find("#generateModal textarea").ChangeAsync(prompt));
        await cut.Find("#generateModal .btn-primary").ClickAsync(new());
    }

    [Fact]
    public async Task B1_MyWorkflowsDappsAndTokensShowFilteredByTheChipsEachCardOpeningItsStep()
    {
        var (ctx, js) = await AsyncJsRuntime.NewContext(_app, "b1user");
        var basics = await NewWorkflow(ctx, "Basics Flow", WorkflowEditStep.Basics);
        var design = await NewWorkflow(ctx, "Design Flow", WorkflowEditStep.Design);
        // Authenticate supplies the UserId that the group needs as its owner.
        var auth = await ctx.Services.GetRequiredService<AuthenticationStateProvider>().Authenticate();
        // The group holds the design workflow's URL, so the list shows it as the dapp "My Dapp".
        await Client(ctx).SaveGroup(new WorkflowGroupMetadata { Name = "My Dapp", User = auth.UserId, Urls = { design.Url } });
        await Client(ctx).SaveToken(new TokenMetadata { Object = "My Coin", Symbol = "MYC" });

        var cut = RenderList(ctx);
        cut.WaitForAssertion(() =>
        {
            Assert.Contains("My Coin", cut.Markup);
            Assert.Contains("My Dapp", cut.Markup);
            Assert.NotNull(cut.Find($"a[href='details/{basics.Url}']"));
            Assert.NotNull(cut.Find($"a[href='edit/{design.Url}']"));
        });

        // The "Tokens" chip toggles tokens off, which hides "My Coin".
        await Ui.Retry(() => cut.FindAll(".filters .likeAButton").Single(x => x.TextContent == "Tokens").ClickAsync());
        Assert.DoesNotContain("My Coin", cut.Markup);
        // The filter is stored as JSON in session storage under the key nameof(IndexFilter), so
        // the chip choice outlives this render.
        Assert.Contains("\"ShowTokens\":false", js.SessionStorage[nameof(IndexFilter)]);
        // the chips are kept for the session: a new render of the page starts with tokens hidden
        Assert.DoesNotContain("My Coin", RenderList(ctx).Markup);
    }

    [Fact]
    public async Task B1_AUserWithOnlyTokensSeesThemNotNoProjectsYet()
    {
        var (ctx, _) = await AsyncJsRuntime.NewContext(_app, "b1tokens");
        await Client(ctx).SaveToken(new TokenMetadata { Object = "Lone Coin", Symbol = "LON" });
        var cut = RenderList(ctx);
        cut.WaitForAssertion(() => Assert.Contains("Lone Coin", cut.Markup));
        // Having tokens counts as having content, so the empty-state text is not shown.
        Assert.DoesNotContain("No projects yet!", cut.Markup);
    }

    [Fact]
    public async Task B2_AnAiPromptMakesAWorkflowThatOpensInItsEditorStep()
    {
        var (ctx, _) = await AsyncJsRuntime.NewContext(_app, "b2user");
        var cut = RenderList(ctx);
        await Generate(cut, RentalPrompt);
        // Generating from the rental prompt opens /details/ followed by a slug that begins
        // "car-rental-".
        Assert.Contains("/details/car-rental-", Uri(ctx));
        // This user is fresh, so Single checks that exactly one workflow was created.
        var saved = (await Client(ctx).GetList(await ctx.Services.GetRequiredService<AuthenticationStateProvider>().Authenticate())).Single();
        Assert.StartsWith("Car Rental ", saved.Project);
        Assert.Contains("Rented", saved.Spec);
    }

    [Fact]
    public async Task B2_AnEmptyPromptDoesNothingAndAnErrorAnswerIsShown()
    {
        var (ctx, js) = await AsyncJsRuntime.NewContext(_app, "b2errors");
        var cut = RenderList(ctx);
        await Generate(cut, "   ");
        // A prompt of only whitespace never starts the spinner, so no request is made.
        Assert.Empty(js.CallsTo("MyLib.ShowSpinner"));

        await Generate(cut, "!!! 123");
        // A prompt with no usable description produces one message starting "Error: Please
        // describe", and the page stays on "/".
        Assert.StartsWith("Error: Please describe", (string)js.CallsTo("MyLib.ShowMessage").Single()[0]!);
        Assert.EndsWith("/", Uri(ctx));
    }

    [Fact]
    public async Task B2_CreateTokenInsteadOpensTheTokenPage()
    {
        var (ctx, _) = await AsyncJsRuntime.NewContext(_app, "b2token");
        var cut = RenderList(ctx);
        await Ui.Retry(() => cut.FindAll("#generateModal a").Single(a => a.TextContent == "Create token instead").ClickAsync());
        Assert.EndsWith("/token", Uri(ctx));
    }

    [Fact]
    public async Task B2_PastTheWorkflowLimitTheSubscribePromptShowsAndTheUserStaysOnTheList()
    {
        var (ctx, js) = await AsyncJsRuntime.NewContext(_app, "b2limit");
        // Five saved workflows use up this user's allowance, so the sixth one, requested through
        // the prompt, is refused.
        for (var i = 0; i < 5; i++)
            await NewWorkflow(ctx, "Quota " + i, WorkflowEditStep.Basics);
        string? prompt = null;
        var closedBefore = 0;
        ctx.Services.GetRequiredService<SubscribeHandler>().OnSubscribeCalled += m =>
            (prompt, closedBefore) = (m, js.CallsTo("MyLib.CloseAllModals").Count());

        var cut = RenderList(ctx);
        await Generate(cut, RentalPrompt);
        Assert.Equal("Smart-contract limit exceeded. Please subscribe or upgrade to create more!", prompt);
        // the subscribe prompt is not closed with the generate dialog, and the list stays
        Assert.Equal(closedBefore, js.CallsTo("MyLib.CloseAllModals").Count());
        Assert.EndsWith("/", Uri(ctx));
    }

    [Fact]
    public async Task B3_APastedSpecImportsAndOpensAndGarbageShowsAnError()
    {
        var (ctx, js) = await AsyncJsRuntime.NewContext(_app, "b3user");
        var cut = RenderList(ctx);
        await Ui.Retry(() => cut.Find("#exampleModal textarea").ChangeAsync("this is not a spec {"));
        await Ui.Retry(() => cut.Find("#exampleModal .btn-primary").ClickAsync());
        // Text that is not a spec ends in exactly one HideSpinner call whose second argument is
        // false, and the user stays on "/".
        cut.WaitForAssertion(() => Assert.Equal(false, js.CallsTo("MyLib.HideSpinner").Single()[1]));
        Assert.EndsWith("/", Uri(ctx));

        // A spec generated under the name "Pasted Rental" imports and opens its details page.
        await Ui.Retry(() => cut.Find("#exampleModal textarea").ChangeAsync(AiStandIn.Generate(RentalPrompt, null, "Pasted Rental")));
        await Ui.Retry(() => cut.Find("#exampleModal .btn-primary").ClickAsync());
        cut.WaitForAssertion(() => Assert.Contains("/details/pasted-rental-", Uri(ctx)));
        var saved = (await Client(ctx).GetList(await ctx.Services.GetRequiredService<AuthenticationStateProvider>().Authenticate())).Single();
        Assert.StartsWith("Pasted Rental ", saved.Project);
    }

    [Fact]
    public async Task B4_TheGalleryListsAuditedAndExamplesFiltersByTagAndClonesAFreeTemplate()
    {
        var (ctx, _) = await AsyncJsRuntime.NewContext(_app, "b4user");
        var cut = RenderList(ctx);
        await Ui.Retry(() => cut.Find("#contact-tab").ClickAsync());
        // The gallery tab loads the #contact pane, which lists Art Marketplace; #profile lists Car
        // Rental but not Art Marketplace.
        cut.WaitForAssertion(() => Assert.Contains("Art Marketplace", cut.Find("#contact").TextContent));
        Assert.Contains("Car Rental", cut.Find("#profile").TextContent);
        Assert.DoesNotContain("Art Marketplace", cut.Find("#profile").TextContent);
        Assert.Contains("Clone $49.99", cut.Find("#contact").TextContent);

        // The "rental" tag chip in #contact hides Art Marketplace.
        await Ui.Retry(() => cut.FindAll("#contact .filters .likeAButton").Single(x => x.TextContent == "rental").ClickAsync());
        cut.WaitForAssertion(() => Assert.DoesNotContain("Art Marketplace", cut.Find("#contact").TextContent));

        // Only a free template shows a plain "Clone" button; priced ones read "Clone $49.99".
        await Ui.Retry(() => cut.FindAll("#contact button").Single(x => x.TextContent == "Clone").ClickAsync());
        cut.WaitForAssertion(() => Assert.Contains("/details/car-rental-", Uri(ctx)));
        var copy = (await Client(ctx).GetList(await ctx.Services.GetRequiredService<AuthenticationStateProvider>().Authenticate())).Single();
        // The clone belongs to the signed-in user and carries a fresh "Car Rental " project name.
        Assert.Equal((await ctx.Services.GetRequiredService<AuthenticationStateProvider>().Authenticate()).UserId, copy.User);
        Assert.StartsWith("Car Rental ", copy.Project);
    }
}
