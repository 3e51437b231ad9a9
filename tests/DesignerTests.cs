/*
 * Covers designing a workflow on the Details and Edit pages: basics and object, states,
 * transitions, the AI assistant, tips, Test, the spec, documentation and deletion. Save builds a
 * two-state workflow and writes it through ServiceClient at a chosen step. SignIn gives a
 * signed-in context from the shared AppFixture, and OpenEditor renders Edit and waits for the Open
 * state cell. Tests drive the UI through CSS selectors and visible texts, then check the fake JS
 * runtime's messages, the navigation URI and the workflow reloaded with Load and parsed by
 * WorkflowSerializer. Unique keeps project names from colliding in the store that every test of
 * the class shares.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Pages;
using Welrodex.Client.Lib.Services;
using Welrodex.Client.Lib.Shared;
using Welrodex.Tests.Support;
using static Welrodex.Tests.Support.Ui;
using Xunit;

namespace Welrodex.Tests;

/// <summary>Jobs C1–C10: designing a workflow on /details and /edit.</summary>
public class DesignerTests : IClassFixture<AppFixture>
{
    /// <summary>
    /// xUnit builds one AppFixture for the class and hands it to each test instance.
    /// </summary>
    private readonly AppFixture _app;
    public DesignerTests(AppFixture app)
    {
        _app = app;
        // DefaultWaitTimeout is static, so the 10 s applies to every bUnit wait in the process
        // that takes no explicit timeout, not only to this class.
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10); // the first test also waits for the in-process server
    }

    /// <summary>A workflow saved at the editor step: states Open and Done, Create (new item) and Close, Owner and Price.</summary>
    private static async Task<WorkflowMetadata> Save(BunitContext ctx, string project, Action<Workflow>? change = null,
        WorkflowEditStep step = WorkflowEditStep.Design)
    {
        var open = new State { Id = 0, Name = "Open" };
        var done = new State { Id = 1, Name = "Done" };
        // One MoneyProperty instance is both a workflow property and Create's parameter, so Create
        // takes Price as its input.
        var price = new MoneyProperty { Name = "Price" };
        // Create has no FromState, which makes it the item-creating transition; C7 removes it to
        // make the workflow invalid.
        var workflow = new Workflow
        {
            Properties = { new IntegerProperty { Name = "Id" }, new AddressProperty { Name = "Buyer" }, price },
            States = { open, done },
            Transitions = { new Transition { Name = "Create", ToState = open, Properties = { price } }, new Transition { Name = "Close", FromState = open, ToState = done } }
        };
        change?.Invoke(workflow);
        // Unlike the deploy tests, no chain is set; step decides which page the saved workflow
        // belongs to.
        var meta = new WorkflowMetadata { Project = project, Url = project.GetUrl(), Object = "Parcel", EditStep = step };
        meta.SyncToWorkflow(ref workflow);
        Assert.Null(await ctx.Services.GetRequiredService<ServiceClient>().SaveWorkflow(meta));
        return meta;
    }

    private async Task<(BunitContext Context, FakeJsRuntime Js)> SignIn(string user)
    {
        // Every eval call is answered with the local storage keys, whatever script it carries.
        var (ctx, js) = await _app.NewContext(user);
        js.Handle("eval", _ => js.LocalStorage.Keys.ToArray()); // localStorage keys, as Blazored.LocalStorage asks for them
        return (ctx, js);
    }

    private static IRenderedComponent<Edit> OpenEditor(BunitContext ctx, WorkflowMetadata meta)
    {
        // Edit is rendered without navigating, so the URI stays wherever the test last set it; C10
        // sets it explicitly before deleting.
        var cut = ctx.Render<Edit>(p => p.Add(x => x.Name, meta.Url));
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(".stateCell"), x => x.TextContent.Contains("Open"))); // loaded
        return cut;
    }

    [Fact]
    public async Task C1_BasicsNeedANameAndNextSavesAndMovesOnToTheObject()
    {
        var (ctx, js) = await SignIn("designer-c1");
        var cut = ctx.Render<Details>();
        cut.WaitForAssertion(() => cut.Find("input[type=text]"));
        // div.createnew-textbtn3 is the Next button; with the name still empty it only reports
        // that a name is required.
        await Ui.Retry(() => cut.Find("div.createnew-textbtn3").ClickAsync());
        cut.WaitForAssertion(() => Assert.Contains(Messages(js), m => m.Contains("Name is required")));

        var project = Unique("Parcel Delivery");
        await Ui.Retry(() => cut.Find("input[type=text]").ChangeAsync(project));
        await Ui.Retry(() => cut.Find("textarea").ChangeAsync("Delivers *parcels*"));
        await Ui.Retry(() => cut.Find("div.createnew-textbtn3").ClickAsync());
        // A placeholder starting with "Package" shows that the object step is on screen.
        cut.WaitForAssertion(() => cut.Find("input[placeholder^='Package']"));
        // GetUrl derives from the project name the same URL the page saved under.
        var saved = await Load(ctx, project.GetUrl());
        Assert.Equal(WorkflowEditStep.Object, saved!.EditStep);
        Assert.Equal("Delivers *parcels*", saved.Description);
    }

    [Fact]
    public async Task C1_AUrlTakenByAnotherWorkflowIsRefused()
    {
        // Both C1 tests sign in as the same user.
        var (ctx, js) = await SignIn("designer-c1");
        var taken = await Save(ctx, Unique("Taken Flow"));
        var cut = ctx.Render<Details>();
        cut.WaitForAssertion(() => cut.Find("input[type=text]"));
        // Typing the taken project's name yields the same URL, so Next is refused and the object
        // step never appears.
        await Ui.Retry(() => cut.Find("input[type=text]").ChangeAsync(taken.Project));
        await Ui.Retry(() => cut.Find("div.createnew-textbtn3").ClickAsync());
        cut.WaitForAssertion(() => Assert.Contains("Url needs to be unique", Messages(js)));
        Assert.Empty(cut.FindAll("input[placeholder^='Package']"));
    }

    [Fact]
    public async Task C2_TheObjectTakesCustomAttributesButNotEmptyReservedOrTakenNamesAndOpensTheEditor()
    {
        var (ctx, js) = await SignIn("designer-c2");
        // Saved at the Object step, so Details opens on that step.
        var meta = await Save(ctx, Unique("Object Flow"), step: WorkflowEditStep.Object);
        var cut = ctx.Render<Details>(p => p.Add(x => x.Name, meta.Url));
        cut.WaitForAssertion(() => cut.Find("div.createnew-textbtn1")); // Back: on the object step
        await Ui.Retry(() => cut.Find("div.createnew-textbtn1").ClickAsync());
        await Ui.Retry(() => cut.Find("div.createnew-textbtn3").ClickAsync()); // Next again from the basics
        // The attribute Name field shows once the object step has rendered again.
        cut.WaitForAssertion(() => cut.Find("input[placeholder='Name']"));

        // Types a name and clicks the one "Add attribute" button; Single throws if the step shows
        // none or several.
        async Task AddAttribute(string name)
        {
            await Ui.Retry(() => cut.Find("input[placeholder='Name']").ChangeAsync(name));
            await Ui.Retry(() => cut.FindAll("div.btnSecondary").Single(x => x.TextContent.Contains("Add attribute")).ClickAsync());
        }
        // Rejected in turn: an empty name, the reserved "owner", then a duplicate of Price; only
        // Weight is added.
        await AddAttribute("");
        cut.WaitForAssertion(() => Assert.Contains(Messages(js), m => m.Contains("required")));
        await AddAttribute("owner");
        cut.WaitForAssertion(() => Assert.Contains(Messages(js), m => m.Contains("'owner' is a reserved keyword")));
        await AddAttribute("Price"); // the standard Price is on: a second one would be listed nowhere
        cut.WaitForAssertion(() => Assert.Contains("Attribute Price already exists.", Messages(js)));
        await AddAttribute("Weight");
        await Ui.Retry(() => cut.Find("input[placeholder^='Package']").ChangeAsync("Parcel"));
        // Next saves the object and moves on to the editor.
        await Ui.Retry(() => cut.Find("div.createnew-textbtn3").ClickAsync());
        cut.WaitForAssertion(() => Assert.EndsWith("edit/" + meta.Url, ctx.Services.GetRequiredService<NavigationManager>().Uri));
        var saved = await Load(ctx, meta.Url);
        Assert.Equal(WorkflowEditStep.Design, saved!.EditStep);
        // The saved spec includes the added Weight attribute.
        Assert.Contains("Weight", saved.Spec);
    }

    /// <summary>
    /// Finds the element with the given help id, climbs to its enclosing .row and returns the first
    /// link there; a missing row or link throws.
    /// </summary>
    private static AngleSharp.Dom.IElement Link(IRenderedComponent<Edit> cut, string helpId) =>
        cut.Find("#" + helpId).Closest(".row")!.QuerySelector("a")!;

    [Fact]
    public async Task C3_StatesAreAddedRenamedOwnedMovedAndRemoved()
    {
        var (ctx, _) = await SignIn("designer-c3");
        var meta = await Save(ctx, Unique("States Flow"));
        var cut = OpenEditor(ctx, meta);
        // Adds a state, names it Shipped and makes Buyer its owner.
        await Ui.Retry(() => cut.Find("#workflowEditorAddState").ClickAsync());
        await Ui.Retry(() => cut.Find("#stateName").InputAsync("Shipped"));
        await Ui.Retry(() => cut.Find("#stateSection select").ChangeAsync("Buyer"));
        await cut.FindAll("#stateSection div.btnSecondary")[0].ClickAsync(new()); // Move left: before Done
        // Selects Done by its likeAButton cell so the next Remove applies to it.
        await Ui.Retry(() => cut.FindAll("div").First(x => x.ClassList.Contains("likeAButton") && x.TextContent == "Done").ClickAsync());
        await cut.FindAll("#stateSection div.btnSecondary")[2].ClickAsync(new()); // Remove status: Done and Close go
        // Back saves the edits and returns to the details page, as the reload shows.
        await Ui.Retry(() => cut.FindAll("div.createnew-textbtn1").Single(x => x.TextContent.Contains("Back")).ClickAsync());

        cut.WaitForAssertion(() => Assert.EndsWith("details/" + meta.Url, ctx.Services.GetRequiredService<NavigationManager>().Uri));
        var saved = await Load(ctx, meta.Url);
        // The spec is parsed together with the saved Features.
        var workflow = new WorkflowSerializer().Deserialize(saved!.Spec, saved.Features);
        Assert.Equal(new[] { "Open", "Shipped" }, workflow.States.Select(x => x.Name));
        Assert.Equal("Buyer", ((Property)workflow.States[1].Owner).Name);
        // Removing Done also removed Close, which led into it, leaving only Create.
        Assert.Equal(new[] { "Create" }, workflow.Transitions.Select(x => x.Name));
    }

    [Fact]
    public async Task C4_TheTransitionEditorTakesAParameterAConditionAndAPayment()
    {
        var (ctx, _) = await SignIn("designer-c4");
        var meta = await Save(ctx, Unique("Transition Flow"));
        var cut = OpenEditor(ctx, meta);
        await Ui.Retry(() => cut.FindAll("span").First(x => x.TextContent == "Close").ClickAsync());
        // The narrow select picks Price as Close's parameter, as the last assertions check.
        await Ui.Retry(() => cut.Find("#transitionSection select[style*='width: 100px']").ChangeAsync("Price"));
        await Link(cut, "validationHelp").ClickAsync(new());
        // The Description text becomes the validation's property name, as the assertions below
        // show.
        await Ui.Retry(() => cut.Find("#transitionSection input[placeholder='Description']").ChangeAsync("Not free"));
        var formula = cut.Find("#transitionSection input[placeholder^='Calculation']");
        await formula.InputAsync("Price > 10");
        // Enter commits the typed condition "Price > 10".
        formula.KeyDown("Enter");
        await Link(cut, "paymentHelp").ClickAsync(new());
        // Selects whose first option is the "--address--" or "--money--" placeholder; the second
        // to last is the one that takes Buyer as the payment's address.
        var payment = cut.FindAll("#transitionSection select").Where(x => x.QuerySelector("option")?.TextContent is "--address--" or "--money--").ToList();
        await payment[^2].ChangeAsync("Buyer");
        // The last "--money--" select sets Price as the payment's value.
        await Ui.Retry(() => cut.FindAll("#transitionSection select").Last(x => x.QuerySelector("option")?.TextContent == "--money--").ChangeAsync("Price"));
        // Test saves the workflow and moves on to the deploy page.
        await Ui.Retry(() => cut.FindAll("div.createnew-textbtn3").Single(x => x.TextContent.Contains("Test")).ClickAsync());

        cut.WaitForAssertion(() => Assert.EndsWith("deploy/" + meta.Url, ctx.Services.GetRequiredService<NavigationManager>().Uri));
        var saved = await Load(ctx, meta.Url);
        var close = new WorkflowSerializer().Deserialize(saved!.Spec, saved.Features).Transitions.Single(x => x.Name == "Close");
        Assert.Equal("Price", close.Properties.Single().Name);
        Assert.Equal("Not free", close.Validations.Single().Property.Name);
        Assert.Contains("Price", close.Validations.Single().Condition);
        Assert.Contains(">", close.Validations.Single().Condition);
        var paid = close.Payment.Single();
        Assert.Equal(("Buyer", "Price"), (((Property)paid.AddressProperty).Name, ((Property)paid.ValueProperty).Name));
    }

    [Fact]
    public async Task C4_ACallToAFlowFoundInTheEditorPassesTestAtOnce()
    {
        var (ctx, js) = await SignIn("designer-c4b");
        var meta = await Save(ctx, Unique("Offer"));
        var cut = OpenEditor(ctx, meta);
        await Ui.Retry(() => cut.FindAll("span").First(x => x.TextContent == "Close").ClickAsync());
        // Opens the call section of the Close transition.
        await Link(cut, "callHelp").ClickAsync(new());
        await Ui.Retry(() => cut.Find("#transitionSection input[placeholder='Workflow name']").ChangeAsync("car-rental"));
        // The search button, found by its bi-search icon, looks up car-rental.
        await Ui.Retry(() => cut.FindAll("#transitionSection div.likeAButton").Single(x => x.QuerySelector("svg.bi-search") != null).ClickAsync());
        await Ui.Retry(() => cut.FindAll("#transitionSection select").Single(x => x.QuerySelector("option")?.TextContent == "--transition--").ChangeAsync("Rent"));
        // Maps the option ":Id" as the call's parameter, which the assertion reads back as Id.
        await Ui.Retry(() => cut.FindAll("#transitionSection select").Single(x => x.QuerySelector("option[value=':Id']") != null).ChangeAsync(":Id"));
        await Ui.Retry(() => cut.FindAll("div.createnew-textbtn3").Single(x => x.TextContent.Contains("Test")).ClickAsync());

        cut.WaitForAssertion(() => Assert.EndsWith("deploy/" + meta.Url, ctx.Services.GetRequiredService<NavigationManager>().Uri));
        // No "cannot be found" message: the workflow found by the search passes Test at once.
        Assert.DoesNotContain(Messages(js), m => m.Contains("cannot be found"));
        // Features come from the metadata saved at setup, not from the reloaded one.
        var call = new WorkflowSerializer().Deserialize((await Load(ctx, meta.Url))!.Spec, meta.Features).Transitions.Single(x => x.Name == "Close").Rpc.Single();
        Assert.Equal(("car-rental", "Rent", "Id"), (call.ExternalWorkflow.Url, call.ExternalTransition.Name, call.Parameters.Single().Property.Name));
    }

    [Fact]
    public async Task C5_TheAiAssistantChangesTheWorkflowFromThePrompt()
    {
        var (ctx, _) = await SignIn("designer-c5");
        var cut = OpenEditor(ctx, await Save(ctx, Unique("Ai Flow")));
        await Ui.Retry(() => cut.FindAll("div.likeAButton").Single(x => x.TextContent == "Open AI Assistant").ClickAsync());
        // WaitForElement waits for the assistant's textarea to render before the prompt is typed.
        await cut.WaitForElement("#aiSection textarea").ChangeAsync("add state Shipped");
        await Ui.Retry(() => cut.Find("#aiSection button").ClickAsync());
        // The editor shows Shipped as a state cell once the assistant's change is applied.
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(".stateCell"), x => x.TextContent.Contains("Shipped")));
    }

    [Fact]
    public async Task C6_TipsShowOneAfterAnotherUntilSkipped()
    {
        var (ctx, js) = await SignIn("designer-c6");
        var cut = OpenEditor(ctx, await Save(ctx, Unique("Tips Flow")));
        // The first tip points its popover at the item cell.
        cut.WaitForAssertion(() => Assert.Contains(js.CallsTo("MyLib.ShowPopOver"), a => (string?)a[0] == "#workflowEditorItemCell"));
        Assert.Contains("Click here to update properties of Parcel.", cut.Find("#helpRelayPopover").TextContent);
        await Ui.Retry(() => cut.FindAll("#helpRelayPopover button").Single(x => x.TextContent == "Next tip").ClickAsync());
        // Next tip moves the popover on to the add-state button.
        Assert.Contains(js.CallsTo("MyLib.ShowPopOver"), a => (string?)a[0] == "#workflowEditorAddState");
        await Ui.Retry(() => cut.FindAll("#helpRelayPopover button").Single(x => x.TextContent == "Skip tips").ClickAsync());
        // Skipping stores the string "True" under the tips key in local storage.
        Assert.Equal("True", js.LocalStorage["TipsShown_WorkflowEditor"]);
    }

    [Fact]
    public async Task C7_TestListsTheErrorsOfAnInvalidWorkflowAndSavesNothing()
    {
        var (ctx, js) = await SignIn("designer-c7");
        // RemoveAt(0) drops Create, so the workflow has no transition creating new items.
        var meta = await Save(ctx, Unique("Invalid Flow"), w => w.Transitions.RemoveAt(0));
        var cut = OpenEditor(ctx, meta);
        await Ui.Retry(() => cut.FindAll("div.createnew-textbtn3").Single(x => x.TextContent.Contains("Test")).ClickAsync());
        cut.WaitForAssertion(() => Assert.Contains(Messages(js), m => m.Contains("Add a transition creating new items")));
        Assert.Contains("Add a transition creating new items", cut.Find(".hovertooltip").TextContent);
        // The step is still Design, so the failed Test did not save the workflow at a later step.
        Assert.Equal(WorkflowEditStep.Design, (await Load(ctx, meta.Url))!.EditStep);
    }

    [Fact]
    public async Task C7_TestSavesAValidWorkflowAtTheAuditStep()
    {
        var (ctx, _) = await SignIn("designer-c7b");
        var meta = await Save(ctx, Unique("Valid Flow"));
        var cut = OpenEditor(ctx, meta);
        await Ui.Retry(() => cut.FindAll("div.createnew-textbtn3").Single(x => x.TextContent.Contains("Test")).ClickAsync());
        cut.WaitForAssertion(() => Assert.EndsWith("deploy/" + meta.Url, ctx.Services.GetRequiredService<NavigationManager>().Uri));
        // Test stores the Audit step, while the browser ends on the deploy page.
        Assert.Equal(WorkflowEditStep.Audit, (await Load(ctx, meta.Url))!.EditStep);
        // GetWorkflowUrl maps a workflow at the Audit step to its "audit/" address.
        Assert.Equal("audit/" + meta.Url, ctx.Services.GetRequiredService<NavigationManager>().GetWorkflowUrl((await Load(ctx, meta.Url))!));
    }

    [Fact]
    public async Task C8_ViewSpecShowsTheSerializedWorkflow()
    {
        var (ctx, js) = await SignIn("designer-c8");
        var meta = await Save(ctx, Unique("Spec Flow"));
        var cut = OpenEditor(ctx, meta);
        await Ui.Retry(() => cut.FindAll("a").Single(x => x.TextContent == "View spec").ClickAsync());
        // The last ShowMessage call carries the spec as its first argument and true as its second.
        var shown = js.CallsTo("MyLib.ShowMessage").Last();
        Assert.Equal(meta.Spec, shown[0]);
        Assert.Equal(true, shown[1]);
    }

    [Fact]
    public async Task C9_AFreeUserSeesTheFirst800CharactersOfTheDocumentationAndASubscribePrompt()
    {
        var (ctx, _) = await SignIn("designer-c9");
        var meta = await Save(ctx, Unique("Docs Flow"), w =>
        {
            // Forty string attributes, Attribute00 to Attribute39 via the "00" format (i = 1 gives
            // "Attribute01"), make the documentation longer than the part a free user sees.
            for (var i = 0; i < 40; i++) w.Properties.Add(new StringProperty { Name = $"Attribute{i:00}" });
        });
        // AutoDocumenter is rendered on its own and fed from the right pane's context rather than
        // waiting for the editor to pass it on.
        var docs = ctx.Render<AutoDocumenter>();
        OpenEditor(ctx, meta);
        // What the right pane hands on, 1 s after the editor's render, on the renderer's thread.
        var context = (WorkflowRightPaneEditContext)ctx.Services.GetRequiredService<RightPaneState>().Context;
        // TryUpdate runs on the renderer's dispatcher through InvokeAsync.
        await docs.InvokeAsync(() => docs.Instance.TryUpdate(context.Workflow, context.RelatedFlows, context.Transition));
        var pane = docs;
        Assert.Contains("Subscribe to view the full auto-generated documentation.", pane.Markup);
        // An early attribute is shown while the last one and the Transitions section are cut off
        // along with the rest after the free part.
        Assert.Contains("Attribute01", pane.Markup);
        Assert.DoesNotContain("Attribute39", pane.Markup);
        Assert.DoesNotContain("Transitions", pane.Markup);
    }

    [Fact]
    public async Task C10_DeleteFromTheMoreMenuRemovesTheWorkflow()
    {
        var (ctx, js) = await SignIn("designer-c10");
        var meta = await Save(ctx, Unique("Doomed Flow"));
        var cut = OpenEditor(ctx, meta);
        var navigation = ctx.Services.GetRequiredService<NavigationManager>();
        // OpenEditor does not navigate, so the edit URI is set here before deleting.
        navigation.NavigateTo("edit/" + meta.Url);
        // The browser confirm is answered yes, so the delete goes ahead.
        js.Handle("confirm", _ => true);
        await Ui.Retry(() => cut.FindAll("a").Single(x => x.TextContent == "Delete workflow").ClickAsync());
        cut.WaitForAssertion(() => Assert.Equal("http://localhost/", navigation.Uri));
        // After the delete, Load finds no workflow at the URL.
        Assert.Null(await Load(ctx, meta.Url));
    }

    [Fact]
    public async Task C10_DeletingAWorkflowNeverSavedGoesHome()
    {
        var (ctx, js) = await SignIn("designer-c10");
        var navigation = ctx.Services.GetRequiredService<NavigationManager>();
        // On details with no saved workflow, so delete has nothing stored to remove.
        navigation.NavigateTo("details");
        var cut = ctx.Render<Details>();
        js.Handle("confirm", _ => true);
        // div.createnew-textbtn2 is the delete action on the basics step; after confirming, the
        // page goes home.
        await Ui.Retry(() => cut.Find("div.createnew-textbtn2").ClickAsync());
        cut.WaitForAssertion(() => Assert.Equal("http://localhost/", navigation.Uri));
    }

    [Fact]
    public async Task AMissingRelatedFlowIsReportedWhenTheEditorOpens()
    {
        var (ctx, js) = await SignIn("designer-related");
        // The foreign key points at "no-such-flow", a URL no saved workflow uses.
        var meta = await Save(ctx, Unique("Linked Flow"), w => w.Properties.Add(new ForeignKeyProperty { Name = "Supplier", FlowUrl = "no-such-flow" }));
        var cut = OpenEditor(ctx, meta);
        // Opening the editor reports the missing related flow by its URL.
        cut.WaitForAssertion(() => Assert.Contains("Please reconfigure related flow. Cannot find no-such-flow", Messages(js)));
    }
}
